/*
 * Equality comparer that matches BookData by exact Id and gives every item the same hash, so
 * hash-based collections decide equality through Equals alone.
 */
using System.Collections.Generic;

namespace Inventory
{
    public class BookDataComparer : IEqualityComparer<BookData>
    {
        public bool Equals(BookData left, BookData right)
        {
            return left.Id == right.Id;
        }

        public int GetHashCode(BookData type)
        {
            return 42;
        }
    }
}
