/*
 * How far a legendary's powers reach as the item is upgraded: one at the first quality and an eighth
 * more for each quality above it, so a fifth-quality item reaches half again as far.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LegendGrowth
    {
        internal const float PerQuality = 0.125f;

        internal static float Reach(ItemDrop.ItemData item)
        {
            if (item == null) return 1f;
            return 1f + PerQuality * Mathf.Max(0, item.m_quality - 1);
        }
    }
}
