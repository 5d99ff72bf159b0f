namespace Inventory
{
    /// <summary>
    /// The kind of inventory; MainWindow keeps it in invType.
    /// </summary>
    public enum InventoryType
    {
    }
}
