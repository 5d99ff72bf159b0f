/*
 * Plain record of a book's id, name and place.
 */
namespace Inventory
{
    public class BookData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Place { get; set; }
    }
}
