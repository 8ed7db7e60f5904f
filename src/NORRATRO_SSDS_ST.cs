/*
 * Install root scanned for builds; the trailing backslash lets callers append folder names
 * directly.
 */
namespace ClientRevitLaunch
{
    static class NORRATRO_SSDS_ST
    {
        public static readonly string Path = @"C:\Program Files\NORRATRO\SSDS\ST\";
    }
}
