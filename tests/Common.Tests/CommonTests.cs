/*
 * Tests shared helpers: the AD user, group and email lookups, and the byte and minute formatting,
 * file-type names, page counts and IP validation in Formatters, FileTypes and the base Common
 * class. The AD test sets ADDisabled to "1" under the machine's WebMonitor key before building the
 * lists, and expects every list to be empty whatever the search text.
 */
using LANDETRO.WebMonitor.ActiveDirectory;
using LANDETRO.WebMonitor.Common;
using Microsoft.Win32;
using Xunit;
using BaseCommon = LANDETRO.WebMonitor.DataFactory.Base.Common;

namespace Common.Tests
{
    public class ActiveDirectoryTests
    {
        [Fact]
        public void LookupsGiveEmptyListsWhenADIsSwitchedOff()
        {
            // CreateSubKey opens the key, creating it first if it is absent.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\LANDETRO\\WebMonitor"))
            {
                key.SetValue("ADDisabled", "1");
            }
            Assert.Empty(new ADUserList("").UserList);
            Assert.Empty(new ADGroupList("adm").GroupList);
            Assert.Empty(new ADEmailList("jo").EmailList);
        }
    }

    public class FormattingTests
    {
        [Theory]
        [InlineData(512L, "512 B")]
        [InlineData(1536L, "1.5 KB")]
        [InlineData(5242880L, "5 MB")]
        [InlineData(2147483648L, "2 GB")]
        public void BytesUseTheLargestFittingUnit(long bytes, string expected)
        {
            Assert.Equal(expected, Formatters.GetFormattedBytes(bytes));
            // The base variant takes a ulong, and both variants must give the same text. For
            // example, 1536 is 1.5 × 1024, which gives "1.5 KB".
            Assert.Equal(expected, BaseCommon.GetFormattedBytes((ulong)bytes));
        }

        [Fact]
        public void MinutesOverAnHourShowHours()
        {
            // 125 minutes is 2 hours and 5 minutes. 60 minutes is not over an hour, so it stays in
            // minutes.
            Assert.Equal("2 hr 5 mins", Formatters.GetFormattedHours(125));
            Assert.Equal("60 mins", BaseCommon.GetFormattedHours(60));
        }

        [Fact]
        public void FileTypeCodesHaveNames()
        {
            Assert.Equal("Pdf document", FileTypes.GetFileType(17));
            Assert.Equal("Unknown", FileTypes.GetFileType(99));
        }

        [Fact]
        public void PartialPagesCountAsAPage()
        {
            // 25 items at 10 per page are 2 full pages plus 5 more, giving 3 pages. 20 items fill
            // exactly 2.
            Assert.Equal(3, BaseCommon.GetTotalPages(25, 10));
            Assert.Equal(2, BaseCommon.GetTotalPages(20, 10));
        }

        [Fact]
        public void IPAddressesAreValidated()
        {
            // Leading and trailing spaces are accepted. Three parts, or a part over 255, are
            // rejected.
            Assert.True(BaseCommon.IPValid(" 192.168.1.20 "));
            Assert.False(BaseCommon.IPValid("192.168.1"));
            Assert.False(BaseCommon.IPValid("300.1.1.1"));
        }
    }
}
