/*
 * Holds tuning values for a spear attack: four spears at an angle of 12, a cooldown, effect and
 * sound names, and tint.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class FourthWallPoke
    {
        internal int Spears = 4;
        internal float Angle = 12f;
        internal float Cooldown = 5f;
        internal string Look = "vfx_Firework_Rocket_Cyan";
        internal string Sound = "sfx_haldor_laugh";
        internal Color Tint = new Color(1f, 0.42f, 0.78f, 1f);
    }
}
