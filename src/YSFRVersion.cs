/*
 * Models an installed build as three parts: a four-number build, a single number and a Revit year
 * name, each with its own parser, validity check and text form. YSFRVersion combines them and
 * compares instances by their combined text. From the parts it derives the build's Bin folder, the
 * Revit executable and the add-in folder. A selection is saved and loaded as a small XML document,
 * either in a hidden file next to the assembly or in a machine registry value. Execute replaces
 * the add-in manifest for the year and starts Revit.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace ClientRevitLaunch
{
    class YSFRVersion1
    {
        // 23.30.11.32

        private uint m1 = 0; // 23
        private uint m2 = 0; // 30
        private uint m3 = 0; // 11
        private uint m4 = 0; // 32

        public bool IsValid()
        {
            return (0 < m1 && m1 < 128) || (0 < m2 && m2 < 512) || (0 < m3 && m3 < 1024) || (0 < m4 && m4 < 2048);
        }

        public override string ToString()
        {
            if (!IsValid())
            {
                return string.Empty;
            }
            return m1 + "." + m2 + "." + m3 + "." + m4 ;
        }

        public bool FromString(string version)
        {
            if (version != null) // 数字.数字.数字.数字
            {
                string[] ss = version.Split('.');
                if (ss != null && ss.Length == 4)
                {
                    // The pattern also accepts an empty part or a leading sign. uint.TryParse then
                    // rejects empty text and values that do not fit an unsigned integer.
                    if (Regex.IsMatch(ss[0], @"^[+-]?\d*$") && Regex.IsMatch(ss[1], @"^[+-]?\d*$")
                        && Regex.IsMatch(ss[2], @"^[+-]?\d*$") && Regex.IsMatch(ss[3], @"^[+-]?\d*$"))
                    {
                        // Parsing stops at the first failure. Fields before it keep their new
                        // values, the failing field becomes 0 and later fields keep their old
                        // values.
                        return uint.TryParse(ss[0], out m1) && uint.TryParse(ss[1], out m2)
                            && uint.TryParse(ss[2], out m3) && uint.TryParse(ss[3], out m4) && IsValid();
                    }
                }
            }
            return false;
        }
    }

    class YSFRVersion2
    {
        // 1或2（不能有0）

        private uint m = 0;

        public bool IsValid()
        {
            // Accepts 1 through 99.
            return 0 < m && m < 100;
        }

        public override string ToString()
        {
            if (!IsValid())
            {
                return string.Empty;
            }
            return m.ToString();
        }

        public bool FromString(string v)
        {
            if (v != null && Regex.IsMatch(v, @"^[+-]?\d*$")) // 数字
            {
                // For example "01" parses to 1 and prints back as "1".
                return uint.TryParse(v, out m) && IsValid();
            }
            return false;
        }
    }

    class YSFRVersion3
    {
        // Revit2016

        private uint m = 0;

        public bool IsValid()
        {
            // Accepts years 2015 through 2050, the same span RevitVersions scans.
            return 2014 < m && m < 2051;
        }

        public override string ToString()
        {
            if (!IsValid())
            {
                return string.Empty;
            }
            return "Revit" + m;
        }

        public bool FromString(string v)
        {
            // Requires exactly nine characters: the literal prefix plus four characters that pass
            // the digit pattern. "Revit+201" passes the pattern, but it parses to 201 and fails
            // the range check.
            if (v != null && v.Length == 9 && v.Substring(0, 5) == "Revit" && Regex.IsMatch(v.Substring(5, 4), @"^[+-]?\d*$")) // RevitXXXX
            {
                return uint.TryParse(v.Substring(5, 4), out m) && IsValid();
            }
            return false;
        }

        public uint ToUint()
        {
            // 0 marks an invalid year; RevitVersions never stores that key.
            if (!IsValid())
            {
                return 0;
            }
            return m;
        }
    }

    class YSFRVersion
    {
        /// <summary>
        /// Holds the element names for the saved XML and the save location: the executing
        /// assembly's path with ".login" appended, which is also used as the registry value name.
        /// </summary>
        static class ConfigUtil
        {
            public static readonly string KeyMain = "NORRATRO_SSDS_ForRevit";
            public static readonly string KeySub1 = "K1";
            public static readonly string KeySub2 = "K2";
            public static readonly string KeySub3 = "K3";
            public static readonly string XmlPath = typeof(Login).Assembly.Location + ".login";
        }

        private YSFRVersion1 mV1 = new YSFRVersion1(); // 23.30.11.32
        private YSFRVersion2 mV2 = new YSFRVersion2(); // 1或2（不能有0）
        private YSFRVersion3 mV3 = new YSFRVersion3(); // Revit2016

        /// <summary>
        /// Compares the combined text with obj.ToString(), so an instance equals any object whose
        /// text matches. Login relies on this for List.Contains between a loaded selection and the
        /// scanned ones.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            // The hash is taken from the same text, so it stays consistent with Equals.
            return ToString().GetHashCode();
        }

        public bool IsValid()
        {
            // All three parts must be valid. Otherwise ToXmlString returns empty, and ToFile,
            // ToRegistry and Execute do nothing.
            return mV1.IsValid() && mV2.IsValid() && mV3.IsValid();
        }

        public override string ToString()
        {
            return mV1 + "  " + mV2 + "\n" + mV3;
        }

        public bool FromString(string v1, string v2, string v3)
        {
            // Parses in order and stops at the first failure, so a false result can leave earlier
            // parts updated.
            return mV1.FromString(v1) && mV2.FromString(v2) && mV3.FromString(v3);
        }

        // @"C:\Program Files\NORRATRO\SSDS\ST\23.30.11.32\1\Revit2016\Bin"

        public string GetYSFRPath()
        {
            // Each part contributes its ToString text, so an invalid part gives an empty folder
            // segment; YSFRVersions only keeps builds whose Bin subfolder exists.
            return NORRATRO_SSDS_ST.Path + mV1 + @"\" + mV2 + @"\" + mV3 + @"\Bin";
        }

        // @"c:\program files\autodesk\revit 2016\Revit.exe"

        public string GetRevitPath()
        {
            // Empty when the year has no registered executable.
            return RevitVersions.GetPath(mV3.ToUint());
        }

        // @"C:\ProgramData\Autodesk\Revit\Addins\2016"

        public string GetRevitAddinPath()
        {
            // Built from a fixed ProgramData root with the numeric year, not read from the
            // registry.
            return @"C:\ProgramData\Autodesk\Revit\Addins\" + mV3.ToUint();
        }

        // <NORRATRO_SSDS_ForRevit>
        //     <K1>23.30.11.32</K1>
        //     <K2>1</K2>
        //     <K3>Revit2016</K3>
        // </NORRATRO_SSDS_ForRevit>

        public string ToXmlString()
        {
            // An invalid selection serializes to empty text, which FromXmlString rejects.
            if (IsValid())
            {
                XmlDocument doc = new XmlDocument();

                XmlNode norratro_ssds_for_revit = doc.CreateElement(ConfigUtil.KeyMain);
                doc.AppendChild(norratro_ssds_for_revit);

                XmlElement k1 = doc.CreateElement(ConfigUtil.KeySub1);
                norratro_ssds_for_revit.AppendChild(k1);
                XmlElement k2 = doc.CreateElement(ConfigUtil.KeySub2);
                norratro_ssds_for_revit.AppendChild(k2);
                XmlElement k3 = doc.CreateElement(ConfigUtil.KeySub3);
                norratro_ssds_for_revit.AppendChild(k3);

                k1.InnerText = mV1.ToString();
                k2.InnerText = mV2.ToString();
                k3.InnerText = mV3.ToString();

                // The returned text carries no XML declaration.
                return doc.InnerXml;
            }
            return string.Empty;
        }

        public bool FromXmlString(string v)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                // Malformed or empty text throws XmlException; this returns false and leaves the
                // parts unchanged.
                doc.LoadXml(v);
            }
            catch (XmlException)
            {
                return false;
            }
            // A bare name under the document node matches only a root element of that name.
            XmlNode norratro_ssds_for_revit = doc.SelectSingleNode(ConfigUtil.KeyMain);
            if (norratro_ssds_for_revit != null && norratro_ssds_for_revit.HasChildNodes)
            {
                XmlNode k1 = norratro_ssds_for_revit.SelectSingleNode(ConfigUtil.KeySub1);
                XmlNode k2 = norratro_ssds_for_revit.SelectSingleNode(ConfigUtil.KeySub2);
                XmlNode k3 = norratro_ssds_for_revit.SelectSingleNode(ConfigUtil.KeySub3);
                // Each text is checked for shape, and the year must have an installed executable,
                // before parsing; the numeric ranges are checked in FromString.
                if (k1 != null && k2 != null && k3 != null &&
                    YSFRVersionUtil.IsValidK1(k1.InnerText) && YSFRVersionUtil.IsValidK2(k2.InnerText) && YSFRVersionUtil.IsValidK3(k3.InnerText) &&
                    RevitVersions.Contains(k3.InnerText))
                {
                    return FromString(k1.InnerText, k2.InnerText, k3.InnerText);
                }
            }
            return false;
        }

        public void FromFile()
        {
            if (System.IO.File.Exists(ConfigUtil.XmlPath))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(ConfigUtil.XmlPath, System.Text.Encoding.Unicode))
                {
                    // Reads UTF-16, the encoding ToFile writes. The result is ignored, so a bad
                    // file leaves the version as it was.
                    FromXmlString(sr.ReadToEnd());
                }
            }
        }

        public void ToFile()
        {
            if (IsValid())
            {
                // An existing file is set to Normal before the overwrite, because a hidden file
                // can make the overwrite fail. It is hidden again afterwards.
                if (System.IO.File.Exists(ConfigUtil.XmlPath))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(ConfigUtil.XmlPath);
                    fi.Attributes = System.IO.FileAttributes.Normal;
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(ConfigUtil.XmlPath, false, System.Text.Encoding.Unicode);
                    sw.Write(ToXmlString());
                    sw.Close();
                    fi.Attributes = System.IO.FileAttributes.Hidden;
                }
                else
                {
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(ConfigUtil.XmlPath, false, System.Text.Encoding.Unicode);
                    sw.Write(ToXmlString());
                    sw.Close();
                    System.IO.FileInfo fi = new System.IO.FileInfo(ConfigUtil.XmlPath);
                    // A new file is hidden after it is written.
                    fi.Attributes = System.IO.FileAttributes.Hidden;
                }
            }
        }

        public void FromRegistry()
        {
            Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey software = localMachine.OpenSubKey("SOFTWARE");
            if (software != null)
            {
                Microsoft.Win32.RegistryKey norratro_ssds_for_revit = software.OpenSubKey(ConfigUtil.KeyMain);
                if (norratro_ssds_for_revit != null)
                {
                    // The value name is the assembly path plus ".login", so each install location
                    // keeps its own entry under the shared key.
                    object xml = norratro_ssds_for_revit.GetValue(ConfigUtil.XmlPath);
                    if (xml != null)
                    {
                        string s = xml.ToString();
                        if (s != null && s.Length > 0)
                        {
                            FromXmlString(s);
                        }
                    }
                }
            }
        }

        public void ToRegistry()
        {
            if (IsValid())
            {
                Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
                // Opened writable because CreateSubKey needs write access to the parent key.
                Microsoft.Win32.RegistryKey software = localMachine.OpenSubKey("SOFTWARE", true);
                if (software != null)
                {
                    Microsoft.Win32.RegistryKey norratro_ssds_for_revit = software.CreateSubKey(ConfigUtil.KeyMain);
                    if (norratro_ssds_for_revit != null)
                    {
                        norratro_ssds_for_revit.SetValue(ConfigUtil.XmlPath, ToXmlString());
                    }
                }
            }
        }

        // @"<?xml version="1.0" encoding="utf-8"?>
        // <RevitAddIns>
        //     <AddIn Type="Application">
        //         <Name>NORRATRO_SSDS_ST</Name>
        //         <Assembly>{0}\ClientRevitGui.dll</Assembly>
        //         <AddInId>DEF36E3A-EB9C-4B29-BA45-79AFF4B2AB9A</AddInId>
        //         <FullClassName>ClientRevitGui.UiRibbon</FullClassName>
        //         <VendorId>NORRATRO</VendorId>
        //         <VendorDescription>www.norratro.cn</VendorDescription>
        //     </AddIn>
        // </RevitAddIns>";

        public void Execute() // 写文件
        {
            // Only a valid selection writes a manifest and launches.
            if (IsValid())
            {
                string RevitAddinPath = GetRevitAddinPath();
                // The year's add-in folder must already exist; it is never created here.
                if (!System.IO.Directory.Exists(RevitAddinPath))
                {
                    System.Windows.MessageBox.Show("未检测到\"" + RevitAddinPath + "\"目录！", "警告");
                    return;
                }

                // 修改文件属性

                string addin = RevitAddinPath + @"\NORRATRO_SSDS_ST.addin_abort";
                // Old manifests, including the .addin_abort variant, have their access opened and
                // are deleted before writing. If the access change fails, the launch stops.
                if (System.IO.File.Exists(addin))
                {
                    if (!FileAttrib.ModifyFree(addin))
                    {
                        return;
                    }
                    System.IO.File.Delete(addin);
                }

                addin = RevitAddinPath + @"\NORRATRO_SSDS_ST.addin";
                if (System.IO.File.Exists(addin))
                {
                    if (!FileAttrib.ModifyFree(addin))
                    {
                        return;
                    }
                    System.IO.File.Delete(addin);
                }

                // 生成 addin 文件

                System.IO.StreamWriter sw = new System.IO.StreamWriter(addin, false, System.Text.Encoding.UTF8);
                // The manifest points Revit at ClientRevitGui.dll inside the selected build's Bin
                // folder.
                sw.Write(@"<?xml version=""1.0"" encoding=""utf-8""?>
<RevitAddIns>
    <AddIn Type=""Application"">
        <Name>NORRATRO_SSDS_ST</Name>
        <Assembly>" + GetYSFRPath() + @"\ClientRevitGui.dll</Assembly>
        <AddInId>DEF36E3A-EB9C-4B29-BA45-79AFF4B2AB9A</AddInId>
        <FullClassName>ClientRevitGui.UiRibbon</FullClassName>
        <VendorId>NORRATRO</VendorId>
        <VendorDescription>www.norratro.cn</VendorDescription>
    </AddIn>
</RevitAddIns>");
                sw.Close();
                // The new manifest gets a read rule for the Everyone group, and the result is
                // ignored; Revit is then started from the registry path.
                FileAttrib.ModifyFree(addin, System.Security.AccessControl.FileSystemRights.Read);

                // 调用 Revit.exe

                System.Diagnostics.Process.Start(GetRevitPath());
            }
        }
    }
}
