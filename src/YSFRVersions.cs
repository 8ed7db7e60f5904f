/*
 * Discovers installed builds by walking the install root three folder levels deep, one level per
 * version part, and caches them in a static list on the first call. A leaf folder counts only if
 * its names pass the shape checks, it has a Bin subfolder and its Revit year has an installed
 * executable. GetByIndex maps a position in that list back to a version.
 */
using System.Collections.Generic;
using System.IO;

namespace ClientRevitLaunch
{
    static class YSFRVersions
    {
        public static List<YSFRVersion> Get()
        {
            // Scans only while the cache is empty, so an empty result is rescanned on the next
            // call.
            if (mVersions.Count == 0 && Directory.Exists(NORRATRO_SSDS_ST.Path))
            {
                string[] k1s = Directory.GetDirectories(NORRATRO_SSDS_ST.Path);
                foreach (string k1p in k1s)
                {
                    string k1 = k1p.Substring(NORRATRO_SSDS_ST.Path.Length, k1p.Length - NORRATRO_SSDS_ST.Path.Length);
                    if (YSFRVersionUtil.IsValidK1(k1))
                    {
                        string[] k2s = Directory.GetDirectories(k1p);
                        foreach (string k2p in k2s)
                        {
                            // Child paths are the parent plus a backslash plus the name, hence the
                            // extra 1.
                            string k2 = k2p.Substring(k1p.Length + 1, k2p.Length - k1p.Length - 1);
                            if (YSFRVersionUtil.IsValidK2(k2))
                            {
                                string[] k3s = Directory.GetDirectories(k2p);
                                foreach (string k3p in k3s)
                                {
                                    string k3 = k3p.Substring(k2p.Length + 1, k3p.Length - k2p.Length - 1);
                                    if (YSFRVersionUtil.IsValidK3(k3) && Directory.Exists(k3p + @"\Bin\") && RevitVersions.Contains(k3))
                                    {
                                        YSFRVersion v = new YSFRVersion();
                                        if (v.FromString(k1, k2, k3))
                                        {
                                            mVersions.Add(v);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return mVersions;
        }

        public static void GetByIndex(int index, ref YSFRVersion ysfr_version)
        {
            // An index beyond the list leaves the caller's reference unchanged.
            if (index < mVersions.Count)
            {
                ysfr_version = mVersions[index];
            }
        }

        /// <summary>
        /// List order follows directory enumeration and is the order Login uses for its combo box
        /// items.
        /// </summary>
        private static List<YSFRVersion> mVersions = new List<YSFRVersion>();
    }
}
