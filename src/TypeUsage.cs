/*
 * Tag usage types with display texts; every value fits in four bits, because WriteDmData packs the
 * type into the high nibble.
 */
using System.ComponentModel;

namespace Inventory
{
    public enum TypeUsage
    {
        [Description("Новое поступление")]
        New = 0,
        [Description("Книга")]
        Book = 0x1,
        [Description("В обработке")]
        Loading = 0x2,
        [Description("Списано")]
        Deleted = 0x7,
        [Description("Читательский билет")]
        UserCard = 0x8,
    }
}
