/*
 * Checks the DM checksum text and which fields decide whether two Dm values are equal.
 */
using Inventory;
using Inventory.Db.ThreadWorker;
using Xunit;

namespace MileVan.Tests
{
    public class DmTests
    {
        [Fact]
        public void CrcIsCcittFalseLowByteFirst()
        {
            // "123456789" is the standard check input; its CRC-16/CCITT-FALSE value 0x29B1,
            // written low byte first as lowercase hex, gives "b129".
            Assert.Equal("b129", DmWork.Crc16DMHexGet("123456789"));
            // A record's bytes above 127 (type byte 0x81, set count 200) count as one byte each.
            Assert.Equal("2a4f", DmWork.Crc16DMHexGet("\u0081\u00C8\u0001"));
        }

        [Fact]
        public void DmsAreEqualByUsageCountryAndIsil()
        {
            var dm = new Dm { TypeUsage = TypeUsage.Book, Country = "RU", Isil = "RU-0000000", Id = "1", ComplectNo = 1, ComplectCount = 1 };

            // Id, ComplectNo and ComplectCount all differ here and the values are still equal;
            // each following line changes only TypeUsage, Country or Isil.
            Assert.True(dm.Equals(new Dm { TypeUsage = TypeUsage.Book, Country = "RU", Isil = "RU-0000000", Id = "2", ComplectNo = 2, ComplectCount = 3 }));
            Assert.False(dm.Equals(new Dm { TypeUsage = TypeUsage.New, Country = "RU", Isil = "RU-0000000", Id = "1" }));
            Assert.False(dm.Equals(new Dm { TypeUsage = TypeUsage.Book, Country = "BY", Isil = "RU-0000000", Id = "1" }));
            Assert.False(dm.Equals(new Dm { TypeUsage = TypeUsage.Book, Country = "RU", Isil = "RU-1111111", Id = "1" }));
        }
    }
}
