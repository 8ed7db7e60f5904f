/*
 * Tests for YSFRVersion, which parses three folder-name parts, checks their validity, gives a text
 * form and equality, and builds two paths from them.
 */
using Xunit;

namespace ClientRevitLaunch.Tests
{
    public class YSFRVersionTests
    {
        /// <summary>
        /// The parse is asserted here, so a refused folder name fails the test at this step rather
        /// than at a later check.
        /// </summary>
        private static YSFRVersion Make(string k1, string k2, string k3)
        {
            YSFRVersion v = new YSFRVersion();
            Assert.True(v.FromString(k1, k2, k3));
            return v;
        }

        [Fact]
        public void GoodFolderNamesMakeAnInstall()
        {
            Assert.True(Make("23.30.11.32", "1", "Revit2016").IsValid());
        }

        [Theory]
        [InlineData("23.30.11.32", "0", "Revit2016")]  // K2 为 0
        [InlineData("23.30.11.32", "1", "Revit2014")]  // 年份过小
        [InlineData("23.30.11.32", "1", "Revit2051")]  // 年份过大
        [InlineData("23.30.11.32", "1", "Revit 2016")] // 不是 RevitNNNN
        [InlineData("23.30.11", "1", "Revit2016")]     // K1 不足四段
        public void BadFolderNamesAreRefused(string k1, string k2, string k3)
        {
            YSFRVersion v = new YSFRVersion();
            // A refused name must also leave the instance invalid.
            Assert.False(v.FromString(k1, k2, k3));
            Assert.False(v.IsValid());
        }

        [Fact]
        public void ListEntryAndMatching()
        {
            YSFRVersion v = Make("23.30.11.32", "1", "Revit2016");
            // The text form is K1, two spaces, K2, then a newline before K3.
            Assert.Equal("23.30.11.32  1\nRevit2016", v.ToString());
            // Contains uses Equals, so a separately built copy must match, but a different K2
            // alone breaks equality.
            Assert.Contains(Make("23.30.11.32", "1", "Revit2016"), new System.Collections.Generic.List<YSFRVersion> { v });
            Assert.False(v.Equals(Make("23.30.11.32", "2", "Revit2016")));
        }

        [Fact]
        public void LaunchPaths()
        {
            YSFRVersion v = Make("23.30.11.32", "1", "Revit2016");
            Assert.Equal(@"C:\Program Files\NORRATRO\SSDS\ST\23.30.11.32\1\Revit2016\Bin", v.GetYSFRPath());
            // The add-in path keeps only the year digits of K3.
            Assert.Equal(@"C:\ProgramData\Autodesk\Revit\Addins\2016", v.GetRevitAddinPath());
        }
    }
}
