/*
 * Scales legend effect amounts and durations by one shared factor taken from the synced Strength
 * value, and records by name which status effects belong to legends.
 */
using System;
using System.Collections.Generic;
using Jotunn.Utils;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// The Power Strength slider (10-200%) measures every legend through this.
    /// At the default factor of 1 the numbers are unchanged.
    /// </summary>
    [HarmonyLib.HarmonyPatch]
    internal static class LegendPowerStrength
    {
        internal static Synced<float> Strength;

        /// <summary>
        /// Clamped to 0.1–2, so a stored 5 acts as 2 and 0.05 as 0.1; with no Strength set yet the
        /// factor is 1.
        /// </summary>
        internal static float Factor => Strength != null ? Mathf.Clamp(Strength.Value, 0.1f, 2f) : 1f;

        internal static float Amount(float amount) => amount * Factor;

        internal static float Seconds(float seconds) => seconds * Factor;

        private static readonly HashSet<string> Marked = new HashSet<string>(StringComparer.Ordinal);
        internal const string SetPrefix = "SE_MP_VaultSet_";

        internal static T Mark<T>(T effect) where T : StatusEffect
        {
            // Null or unnamed effects pass back untouched; a repeated name is stored once, and
            // matching is case-sensitive.
            if (effect != null && !string.IsNullOrEmpty(effect.name)) Marked.Add(effect.name);
            return effect;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<StatusEffect, object> Scaled =
            new System.Runtime.CompilerServices.ConditionalWeakTable<StatusEffect, object>();
    }
}
