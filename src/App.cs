/*
 * Entry point: shows the login window modally, and the process ends when it closes.
 */
using System;
using System.Windows;

namespace ClientRevitLaunch
{
    class App : Application
    {
        [STAThread]
        static void Main()
        {
            new Login().ShowDialog();
        }
    }
}
