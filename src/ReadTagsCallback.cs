/*
 * Delegate that hands over a list of read TagInfo records.
 */
using System.Collections.Generic;

namespace Inventory
{
    public delegate void ReadTagsCallback(List<TagInfo> tags);
}
