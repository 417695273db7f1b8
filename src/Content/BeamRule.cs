/*
 * How a channelled beam pours: its made look, how far and wide it reaches, how long it lasts and
 * how often it bites, its share of the item's might, split between its two elements, and its push.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class BeamRule
    {
        internal GameObject Made;
        internal float Range = 18f;
        internal float Width = 1.2f;
        internal float Lasts = 3f;
        internal float Every = 0.25f;
        internal float Share = 0.2f;
        internal float Push = 5f;
        internal HitData.DamageType Element = HitData.DamageType.Fire;
        internal HitData.DamageType Second = HitData.DamageType.Frost;
    }
}
