/*
 * Reads the config.ini expected beside the test assembly; a wrong section, an unknown key or a
 * missing file must each give an empty string.
 */
using System;
using System.IO;
using Inventory.Lib;
using Xunit;

namespace MileVan.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void ShippedConfigGivesAnIntegerCheckInterval()
        {
            var ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini"));

            // int.Parse throws FormatException on a non-integer value, which fails the test.
            Assert.True(int.Parse(ini.Read("CheckInverval", "Reader")) > 0);
            Assert.Equal("", ini.Read("CheckInverval", "Other"));
            Assert.Equal("", ini.Read("NoSuchKey", "Reader"));
            Assert.Equal("", new IniFile("no-such.ini").Read("CheckInverval", "Reader"));
        }
    }
}
