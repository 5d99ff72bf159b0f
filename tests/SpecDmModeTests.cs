using System.Text;
using Inventory.Db;
using Xunit;

namespace MileVan.Tests
{
    /// <summary>
    /// The book id of a SpecDm record: coding in the high nibble of byte 0, the data's length in
    /// byte 1, then the data.
    /// </summary>
    public class SpecDmModeTests
    {
        private static byte[] Record(int coding, params byte[] data)
        {
            var record = new byte[data.Length + 2];
            record[0] = (byte)(coding << 4);
            record[1] = (byte)data.Length;
            data.CopyTo(record, 2);
            return record;
        }

        [Fact]
        public void NumberCodings()
        {
            Assert.Equal("261", SpecDmMode.GetBookId(Record(1, 0x01, 0x05)));
            Assert.Equal("012345", SpecDmMode.GetBookId(Record(2, 1, 23, 45)));
        }

        [Fact]
        public void BitCodings()
        {
            // 5 bits: A=1 B=2 C=3, raised into the letters.
            Assert.Equal("ABC", SpecDmMode.GetBookId(Record(3, 0x08, 0x86)));
            // 6 bits: codes from 48 up stay digits.
            Assert.Equal("A1B2", SpecDmMode.GetBookId(Record(4, 0x07, 0x10, 0xB2)));
            // 7 bits: plain ASCII.
            Assert.Equal("Hi", SpecDmMode.GetBookId(Record(5, 0x91, 0xA4)));
        }

        [Fact]
        public void TextCodings()
        {
            Assert.Equal("Кн1", SpecDmMode.GetBookId(Record(6, Encoding.Unicode.GetBytes("Кн1"))));
            Assert.Equal("Кн1", SpecDmMode.GetBookId(Record(7, Encoding.UTF8.GetBytes("Кн1"))));
        }

        [Fact]
        public void BadRecordsGiveNull()
        {
            Assert.Null(SpecDmMode.GetBookId(new byte[] { 0x10, 5, 1, 2 }));
            Assert.Null(SpecDmMode.GetBookId(Record(8, 1)));
            Assert.Null(SpecDmMode.GetBookId(new byte[] { 0x10 }));
        }
    }
}
