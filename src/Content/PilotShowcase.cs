/*
 * Gives the pilot a fixed kit of armour, a cape, a weapon and a shield and equips it, and lets
 * other code ask whether an item belongs to that kit.
 */
using System;
using UnityEngine;

// Puts the pilot in a fixed set of gear for pictures.
namespace CysaRa.Content
{
    internal static class PilotShowcase
    {
        /// <summary>
        /// Whether the showcase is on.
        /// </summary>
        internal static bool On;

        /// <summary>
        /// True for an item of the showcase kit, looked up by the drop
        /// prefab's name.
        /// </summary>
        internal static bool Keeps(ItemDrop.ItemData item)
        {
            // A null item, or one without a drop prefab, yields an empty name that is not in Kit,
            // so the answer is false.
            var name = item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
            return Array.IndexOf(Kit, name) >= 0;
        }

        /// <summary>
        /// Head to toe, a cape, a weapon and a shield, given to the pilot and
        /// equipped through its own inventory.
        /// </summary>
        internal static void Gear()
        {
            // Does nothing without a pilot; a kit item that PilotKit.Give returns as null is
            // skipped rather than equipped.
            var p = PilotKit.Me;
            if (p == null)
            {
                return;
            }
            foreach (var name in Kit)
            {
                var it = PilotKit.Give(name, 1, 4);
                if (it != null)
                {
                    p.EquipItem(it);
                }
            }
            Plugin.Log.LogInfo("Showcase: the pilot is geared for pictures.");
        }

        private static readonly string[] Kit =
        {
            "ArmorPaddedCuirass",
            "ArmorPaddedGreaves",
            "HelmetPadded",
            "CapeLinen",
            "SwordSilver",
            "ShieldSerpentscale"
        };
    }
}
