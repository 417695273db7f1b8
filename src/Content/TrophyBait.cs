/*
 * Holds the synced switch and the chances for trophy luring; On stays false until Enabled is
 * assigned and set to true.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>A hung trophy calls its kind of creature back.</summary>
    [HarmonyPatch]
    internal static class TrophyBait
    {
        private const float Wait = 30f;
        private const float Arrives = 8f;
        private const float Near = 18f;
        private const float Far = 26f;

        internal static Synced<bool> Enabled;
        internal static Synced<float> FailChance;
        internal static Synced<float> FrenzyChance;
        private static Dictionary<string, string> _kinds;
        private static float _readyAt;

        private static bool On
        {
            get { return Enabled != null && Enabled.Value; }
        }
    }
}
