/*
 * Holds tuning values for a wave attack: radius, three waves with a delay, share, cooldown and
 * tint.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class ShinyFinish
    {
        internal float Radius = 12f;
        internal int Waves = 3;
        internal float Delay = 0.8f;
        internal float Share = 0.7f;
        internal float Cooldown = 60f;
        internal Color Tint = new Color(1f, 0.42f, 0.78f, 1f);
    }
}
