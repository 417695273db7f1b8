/*
 * A legendary's tier as an heirloom, 0 to 5: the quality it has been raised to, so the light it
 * carries grows as it is upgraded.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LegendHeirloom
    {
        internal const int Top = 5;

        internal static int Tier(ItemDrop.ItemData item)
        {
            return item == null ? 0 : Mathf.Clamp(item.m_quality, 0, Top);
        }
    }
}
