/*
 * Reads the synced stump mode as text. NoStumps is true only when the mode equals the No stump
 * label exactly; an unset setting reads as empty, which matches neither label.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>The two ways a tree can go.</summary>
    [HarmonyPatch]
    internal static partial class TreeStumps
    {
        private const string OneHit = "Break in one hit";
        private const string None = "No stump";

        internal static Synced<string> Mode;
        internal static bool NoStumps
        {
            get { return Current == None; }
        }

        private static string Current
        {
            get { return Mode != null ? (Mode.Value ?? "") : ""; }
        }

        private static ZNetScene _scanned;
        private static readonly HashSet<string> Stumps = new HashSet<string>(System.StringComparer.Ordinal);
    }
}
