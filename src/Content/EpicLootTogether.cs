/*
 * Tells whether an item carries the loot add-on's magic roll by reading the item's custom data,
 * but only after a cached check that the add-on is loaded. Wanted separately reports whether the
 * synced setting is switched on.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using System;

namespace CysaRa.Content
{
    /// Soft bridge over Epic Loot's per-item data.
    ///
    /// The magic roll is stored in the item's custom data under
    /// "randyknapp.mods.epicloot#EpicLoot.MagicItemComponent". A missing, empty or
    /// "null" value means the item is not magic.
    ///
    /// Loaded re-checks whether the mod is present only when the number of loaded
    /// BepInEx plugins changes.
    internal static class EpicLootTogether
    {
        internal const string Guid = "randyknapp.mods.epicloot";
        internal const string MagicKey = Guid + "#EpicLoot.MagicItemComponent";
        internal const string RuleId = "epic_loot";

        internal static Synced<bool> Enabled;

        internal static bool Wanted
        {
            // Wanted stays false until Enabled has been assigned, so reading it before setup does
            // not throw.
            get { return Enabled != null && Enabled.Value; }
        }

        /// <summary>
        /// -1 never equals a real plugin count, so the first read of Loaded always runs the
        /// presence check.
        /// </summary>
        private static int _counted = -1;
        private static bool _loaded;

        internal static bool Loaded
        {
            get
            {
                int count = Chainloader.PluginInfos.Count;
                if (count != _counted)
                {
                    _counted = count;
                    _loaded = OtherMods.Loaded(Guid);
                }
                return _loaded;
            }
        }

        /// True when the item carries Epic Loot's magic roll. Never true when Epic Loot
        /// is not loaded.
        internal static bool Magic(ItemDrop.ItemData item)
        {
            // Cheap null and empty checks run first, so items without custom data skip the
            // plugin-count lookup.
            if (item == null || item.m_customData == null || item.m_customData.Count == 0) return false;
            if (!Loaded) return false;
            string raw;
            // A missing key passes null, which IsMagicValue treats as not magic.
            return IsMagicValue(item.m_customData.TryGetValue(MagicKey, out raw) ? raw : null);
        }

        internal static bool IsMagicValue(string raw)
        {
            // The comparison is case-sensitive, so "NULL" or "Null" would count as magic.
            return !string.IsNullOrEmpty(raw) && raw != "null";
        }
    }
}
