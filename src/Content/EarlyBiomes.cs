/*
 * Holds the on/off switch and the radius setting for letting later biomes' spawns start early;
 * KeepsSieges simply mirrors the switch.
 */
using System.Collections.Generic;
using HarmonyLib;
using CysaRa;

namespace CysaRa.Content
{
    /// <summary>
    /// Early biomes: lets the later biomes' spawns begin before the game would
    /// start them. Off by default — just on or off.
    /// </summary>
    [HarmonyPatch]
    internal static partial class EarlyBiomes
    {
        internal static Synced<bool> Enabled;

        internal static Synced<int> Radius;

        private static bool On
        {
            get { return Enabled != null && Enabled.Value; }
        }

        internal static bool KeepsSieges
        {
            get { return On; }
        }

        /// <summary>
        /// Key names for the seven boss defeats, and a set of strings kept across calls.
        /// </summary>
        private static readonly string[] Bosses = { "defeated_eikthyr", "defeated_gdking", "defeated_bonemass",
            "defeated_dragon", "defeated_goblinking", "defeated_queen", "defeated_fader" };
        private static readonly HashSet<string> Told = new HashSet<string>();
    }
}
