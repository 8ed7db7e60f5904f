/*
 * Adds an allow rule for the Everyone group to a file's access list and reports whether it could
 * be saved; Execute calls it before deleting old add-in manifests and after writing the new one.
 */
using System.IO;
using System.Security.AccessControl;
using System.Windows;

namespace ClientRevitLaunch
{
    static class FileAttrib
    {
        public static bool ModifyFree(string strFilePath, FileSystemRights rights = FileSystemRights.FullControl)
        {
            FileInfo fileInfo = new FileInfo(strFilePath);
            FileSecurity fileSecurity = fileInfo.GetAccessControl();
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", rights, AccessControlType.Allow));
            try
            {
                // A failure to save the rule is caught here, shows a warning asking for
                // administrator rights and returns false, which makes Execute stop.
                fileInfo.SetAccessControl(fileSecurity);
            }
            catch
            {
                MessageBox.Show("请使用管理员权限打开程序！", "警告");
                return false;
            }
            return true;
        }
    }
}
