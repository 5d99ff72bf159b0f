/*
 * Names four list kinds: full, search, order and places.
 */
using Inventory.Db.ThreadWorker;

namespace Inventory
{
    public enum ListTypes
    {
        FullList,
        SearchList,
        OrderList,
        PlacesList
    }
}
