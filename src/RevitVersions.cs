/*
 * Finds installed Revit executables by release year from the machine registry and caches
 * year-to-path pairs in a static dictionary on first use. GetPath fills the cache once, then looks
 * a year up. Contains parses a name such as Revit2016 into its year and asks GetPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace ClientRevitLaunch
{
    static class RevitVersions
    {
        public static string GetPath(uint year)
        {
            // The scan runs only while the cache is empty, so when no install is found it repeats,
            // and shows its warning, on every call.
            if (mVersions.Count == 0)
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey software = localMachine.OpenSubKey("SOFTWARE");
                if (software != null)
                {
                    RegistryKey autodesk = software.OpenSubKey("Autodesk");
                    if (autodesk != null)
                    {
                        RegistryKey revit = autodesk.OpenSubKey("Revit");
                        if (revit != null)
                        {
                            // Years 2015 through 2050 are probed, the same span YSFRVersion3
                            // accepts; a year is cached only if its executable exists on disk.
                            for (uint y = 2015; y < 2051; y++)
                            {
                                RegistryKey year_ = revit.OpenSubKey(y.ToString());
                                if (year_ != null)
                                {
                                    RegistryKey revit_05_0804 = year_.OpenSubKey("REVIT-05:0804");
                                    if (revit_05_0804 != null)
                                    {
                                        object installLocation = revit_05_0804.GetValue("InstallationLocation");
                                        if (installLocation != null)
                                        {
                                            // Plain concatenation, so the stored location must end
                                            // in a path separator.
                                            string filepath = installLocation.ToString() + "Revit.exe";
                                            if (File.Exists(filepath))
                                            {
                                                mVersions.Add(y, filepath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (mVersions.Count > 0)
            {
                if (mVersions.ContainsKey(year))
                {
                    return mVersions[year];
                }
            }
            else if (mVersions.Count == 0)
            {
                MessageBox.Show("未发现任一版本的Revit程序！", "警告");
            }
            // An empty string means the year has no cached entry; this includes year 0 from an
            // invalid version.
            return string.Empty;
        }

        public static bool Contains(string revit_version)
        {
            YSFRVersion3 v = new YSFRVersion3();
            v.FromString(revit_version);
            // An unparsable name gives year 0, which is never a cached key, so the result is
            // false.
            return GetPath(v.ToUint()) != string.Empty;
        }

        /// <summary>
        /// Keyed by release year, for example 2016 mapped to the Revit.exe path under that year's
        /// install location.
        /// </summary>
        private static Dictionary<uint, string> mVersions = new Dictionary<uint, string>();
    }
}
