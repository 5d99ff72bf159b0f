/*
 * Registers one book of a loaded list in TagsStorage, feeds it reads by serial, by DM and of
 * unknown tags through SetTagNameByTag, and checks which fields come from the list and which from
 * the read.
 */
using Inventory;
using Xunit;

namespace MileVan.Tests
{
    /// <summary>
    /// How MainWindow names read tags through TagsStorage after a list of books is loaded.
    /// </summary>
    public class TagsStorageTests
    {
        private static TagsStorage LoadedBook()
        {
            var storage = new TagsStorage();
            // As MainWindow registers a book of a loaded list.
            storage.SetTagNameByTag(new TagInfo { Sn = "inv-001", Dm = "inv-001", Name = "Война и мир", Place = "Зал 1", IsTempId = true }, false);
            return storage;
        }

        [Fact]
        public void ReadBySerialKeepsTheLoadedNameAndPlace()
        {
            // The serial matches the registered "inv-001" although its case differs.
            var tag = LoadedBook().SetTagNameByTag(new TagInfo { Sn = "INV-001", Dm = "", Eas = true }, false);

            Assert.Equal("Война и мир", tag.RealName);
            Assert.Equal("Зал 1", tag.Place);
            Assert.Equal("INV-001", tag.Sn);
            // The read's own Sn and Eas replace the registered ones, and IsTempId is cleared.
            Assert.False(tag.IsTempId);
            Assert.True(tag.Eas);
        }

        [Fact]
        public void ReadByDmKeepsTheLoadedNameAndTakesTheSerial()
        {
            var storage = LoadedBook();

            // With IsDmUsed the DM finds the book, the read serial replaces the temporary one, and
            // Id carries the DM.
            var tag = storage.SetTagNameByTag(new TagInfo { Sn = "E0040150A1B2C3D4", Dm = "inv-001", IsDmUsed = true }, true);

            Assert.Equal("Война и мир", tag.RealName);
            Assert.Equal("Зал 1", tag.Place);
            Assert.Equal("E0040150A1B2C3D4", tag.Sn);
            Assert.Equal("inv-001", tag.Id);
            // A later lookup by the same DM in upper case returns that same object rather than a
            // new one.
            Assert.Same(tag, storage.GetOrCreateTagByData(new TagInfo { Sn = "x", Dm = "INV-001", IsDmUsed = true }));
        }

        [Fact]
        public void ReadOfNoLoadedBookIsUnknown()
        {
            var storage = LoadedBook();

            // The second argument decides an unmatched read: true gives a fixed name for an
            // unknown book, false leaves RealName empty.
            var unknown = storage.SetTagNameByTag(new TagInfo { Sn = "E004015000000001", Dm = "" }, true);
            var notChecked = storage.SetTagNameByTag(new TagInfo { Sn = "E004015000000002", Dm = "" }, false);

            Assert.Equal("Неизвестная книга", unknown.RealName);
            Assert.Equal("", notChecked.RealName);
            Assert.Equal("", unknown.Place);
        }
    }
}
