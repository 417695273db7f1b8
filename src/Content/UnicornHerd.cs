/*
 * Holds tuning values for a herd attack: herd size, an area of width by length, share, push,
 * cooldown and tint.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class UnicornHerd
    {
        internal int Herd = 5;
        internal float Width = 12f;
        internal float Length = 24f;
        internal float Share = 0.6f;
        internal float Push = 120f;
        internal float Cooldown = 90f;
        internal Color Tint = new Color(1f, 0.42f, 0.78f, 1f);
    }
}
