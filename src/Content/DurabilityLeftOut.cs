/*
 * Keeps listed items draining at the world's durability rate even when the mod changes
 * Game.m_durabilityRate. Each of the game's drain points gets a prefix that calls Enter with the
 * item involved and a finalizer that calls Exit: durability drain, attack trigger, block,
 * placement update and repair. Enter checks the item against names parsed from both synced boxes,
 * caching answers per SharedData, and swaps the rate in. Exit restores the saved rate. Because
 * Exit runs from finalizers, the rate is put back even when the game's method throws.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using CysaRa.Patches;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Items that aren't slowed down or sped up with the rest of durability.
    ///
    /// Two boxes: "Items left out of durability changes" and "Items that burn out".
    /// While a listed item drains — a swing, a block, building or repairing — the
    /// durability rate is swapped for <see cref="DurabilityPatches.WorldRate"/> and
    /// put back afterwards.
    /// </summary>
    [HarmonyPatch]
    internal static class DurabilityLeftOut
    {
        internal const string SettingName = "Items left out of durability changes";
        internal const string BurnOutName = "Items that burn out";

        /// <summary>What the burn-out box lists by default.</summary>
        internal const string BurnOutDefault = "Torch, TorchMist, Sparkler";

        internal static Synced<string> Names;
        internal static Synced<string> BurnOut;
        private static string _rawNames;
        private static string _rawBurnOut;
        /// <summary>
        /// Both boxes merged into one set; an item listed in either is treated the same.
        /// </summary>
        private static readonly HashSet<string> Listed = new HashSet<string>(StringComparer.Ordinal);
        private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> AttackWeapon =
            SafeAccess.FieldRef<Attack, ItemDrop.ItemData>("m_weapon");
        private static readonly Func<Humanoid, ItemDrop.ItemData> CurrentBlocker =
            SafeAccess.Call<Func<Humanoid, ItemDrop.ItemData>>(typeof(Humanoid), "GetCurrentBlocker");

        /// <summary>Whether either box lists anything.</summary>
        internal static bool Any
        {
            get { return (Names != null && !string.IsNullOrWhiteSpace(Names.Value)) || (BurnOut != null && !string.IsNullOrWhiteSpace(BurnOut.Value)); }
        }

        /// <summary>A list as written, split on commas, semicolons and new lines.</summary>
        internal static HashSet<string> Parse(string raw)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            // Example: "Torch; TorchMist" followed by Sparkler on a new line splits into three
            // pieces. Each piece goes through PerType.Squash, the same step Has applies to item
            // names, so both sides compare in one form. Pieces that come out empty are dropped.
            foreach (string piece in (raw ?? "").Split(new[] { ',', ';', '\n' }))
            {
                string name = PerType.Squash(piece);
                if (name.Length > 0)
                {
                    names.Add(name);
                }
            }
            return names;
        }

        private static void Refresh()
        {
            // A null setting or value reads as an empty list.
            string names = Names == null ? "" : (Names.Value ?? "");
            string burnOut = BurnOut == null ? "" : (BurnOut.Value ?? "");
            // Compared as raw text, so the lists are parsed again only when a box actually
            // changes. On the first call the stored text is null, so parsing always happens once.
            if (string.Equals(names, _rawNames, StringComparison.Ordinal)
                && string.Equals(burnOut, _rawBurnOut, StringComparison.Ordinal))
            {
                return;
            }
            _rawNames = names;
            _rawBurnOut = burnOut;
            Listed.Clear();
            Listed.UnionWith(Parse(names));
            Listed.UnionWith(Parse(burnOut));
            // The cached answers came from the old lists, so they are dropped with them.
            Seen.Clear();
        }

        /// <summary>
        /// Cached per item; the cache is cleared whenever the lists change.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, bool> Seen =
            new Dictionary<ItemDrop.ItemData.SharedData, bool>();

        internal static bool Has(ItemDrop.ItemData item)
        {
            // The cheap checks come first, so with both boxes empty no parsing or lookup happens.
            if (item == null || item.m_shared == null || !Any)
            {
                return false;
            }
            Refresh();
            if (Listed.Count == 0)
            {
                return false;
            }
            bool cached;
            // Keyed by the item's SharedData instance, so every item sharing that instance needs
            // only one lookup.
            if (Seen.TryGetValue(item.m_shared, out cached))
            {
                return cached;
            }
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
            string key = item.m_shared.m_name ?? "";
            // An item matches by its drop prefab's name, by its name token, or by that token
            // translated, so a box may list any of the three forms.
            bool listed = Listed.Contains(PerType.Squash(prefab))
                || Listed.Contains(PerType.Squash(key))
                || Listed.Contains(PerType.Squash(PerType.Localized(key)));
            if (Localization.instance != null)
            {
                // Cached only once there's a translated name to compare against.
                Seen[item.m_shared] = listed;
            }
            return listed;
        }

        /// <summary>Swaps in the world's rate while a listed item drains.</summary>
        internal static void Enter(ItemDrop.ItemData item)
        {
            // While a swap is active a second Enter changes nothing, so the saved rate is never
            // overwritten by the swapped one.
            if (_swapped)
            {
                return;
            }
            float rate = DurabilityPatches.WorldRate;
            // Nothing to do when the current rate already equals the world's, or when the item
            // isn't listed.
            if (Mathf.Approximately(rate, Game.m_durabilityRate) || !Has(item))
            {
                return;
            }
            _saved = Game.m_durabilityRate;
            _swapped = true;
            Game.m_durabilityRate = rate;
            Swaps++;
        }

        /// <summary>Puts the rate back, however the drain ended.</summary>
        internal static void Exit()
        {
            if (!_swapped)
            {
                return;
            }
            // Clearing the flag first makes a second Exit harmless.
            _swapped = false;
            Game.m_durabilityRate = _saved;
        }

        private static bool _swapped;
        private static float _saved;

        /// <summary>How many times the rate was swapped.</summary>
        internal static int Swaps;

        /// <summary>
        /// Each prefix and finalizer pair below brackets one game method: the prefix finds the item
        /// in use, and the finalizer puts the rate back.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
        private static void DrainStart(ItemDrop.ItemData item)
        {
            Enter(item);
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
        private static void DrainEnd()
        {
            Exit();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        private static void SwingStart(Attack __instance)
        {
            if (__instance != null && AttackWeapon != null)
            {
                Enter(AttackWeapon.Invoke(__instance));
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        private static void SwingEnd()
        {
            Exit();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        private static void BlockStart(Humanoid __instance)
        {
            if (__instance != null && CurrentBlocker != null)
            {
                Enter(CurrentBlocker.Invoke(__instance));
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        private static void BlockEnd()
        {
            Exit();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "UpdatePlacement")]
        private static void BuildStart(Player __instance)
        {
            if (__instance != null)
            {
                // Placement drains the held tool, so that is the item checked.
                Enter(__instance.GetCurrentWeapon());
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Player), "UpdatePlacement")]
        private static void BuildEnd()
        {
            Exit();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "Repair")]
        private static void RepairStart(ItemDrop.ItemData toolItem)
        {
            Enter(toolItem);
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Player), "Repair")]
        private static void RepairEnd()
        {
            Exit();
        }
    }
}
