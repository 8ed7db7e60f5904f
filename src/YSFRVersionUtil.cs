/*
 * Shape checks for the three version parts, applied before parsing saved text or folder names.
 * They test only the text pattern; numeric ranges are left to the YSFRVersion1-3 parsers.
 */
using System.Text.RegularExpressions;

namespace ClientRevitLaunch
{
    static class YSFRVersionUtil
    {
        public static bool IsValidK1(string version)
        {
            if (version != null) // 数字.数字.数字.数字
            {
                string[] ss = version.Split('.');
                if (ss.Length == 4)
                {
                    foreach (string s in ss)
                    {
                        // Empty parts or a leading sign still pass this pattern.
                        if (!Regex.IsMatch(s, @"^[+-]?\d*$"))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public static bool IsValidK2(string version)
        {
            return version != null && Regex.IsMatch(version, @"^[+-]?\d*$"); // 数字
        }

        public static bool IsValidK3(string version)
        {
            // Same shape rule as YSFRVersion3.FromString, without its year range.
            return version != null && version.Length == 9 && version.Substring(0, 5) == "Revit" && Regex.IsMatch(version.Substring(5, 4), @"^[+-]?\d*$"); // RevitXXXX
        }
    }
}
