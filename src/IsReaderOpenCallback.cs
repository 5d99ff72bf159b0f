/*
 * Delegate that reports whether the reader is currently open.
 */
namespace Inventory
{
    public delegate void IsReaderOpenCallback(bool isReaderOpened);
}
