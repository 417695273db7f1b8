/*
 * Thrown legendaries that come back to the hand: Out holds the items in flight now, and IsOut tells
 * whether an item is one of them, so no other power is called with it meanwhile.
 */
using System.Collections.Generic;

namespace CysaRa.Content
{
    internal static class ReturningThrow
    {
        internal static readonly HashSet<ItemDrop.ItemData> Out = new HashSet<ItemDrop.ItemData>();

        internal static bool IsOut(ItemDrop.ItemData item)
        {
            return item != null && Out.Contains(item);
        }
    }
}
