/*
 * Holds tuning values for one attack: range, duration, slow amount, cooldown and a pink tint.
 */
using System;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class Hornswoggle
    {
        internal float Range = 16f;
        internal float Lasts = 6f;
        internal float Slow = 0.35f;
        internal float Cooldown = 45f;
        internal Color Tint = new Color(1f, 0.42f, 0.78f, 1f);
    }
}
