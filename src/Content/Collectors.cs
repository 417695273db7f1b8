/*
 * The tar, feather and guck collectors: hammer pieces in the crafting tab, made from the game's
 * beehive, which gather tar, feathers or guck instead of honey, one every set number of game
 * minutes, until they hold Collector capacity. The tar collector costs 10 wood and 2 iron at a
 * forge and gathers within 10 metres of a tar pit. The feather collector costs 6 wood and 2
 * feathers at a workbench and gathers on a living tree in the Meadows, the Black Forest or the
 * Plains while it does not rain; with Seasons on, one takes half the minutes in spring and twice
 * as many in autumn and winter. The guck collector costs 4 ancient bark and 1 iron at a forge and
 * gathers in the Swamp within 12 metres of a guck sack. A collector's piece is made once its
 * switch is on, is in the hammer while the switch is on, and built ones gather only while it is
 * on; the switch is followed wherever its value comes from (the file, play, the server). With
 * Collectors fill a chest beside them, what a collector gathers goes into a chest within 2.5
 * metres that nobody has open, is not private and has room.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class Collectors
    {
        internal static Synced<bool> TarOn;
        internal static Synced<bool> FeatherOn;
        internal static Synced<bool> GuckOn;
        internal static Synced<float> TarMinutes;
        internal static Synced<float> FeatherMinutes;
        internal static Synced<float> GuckMinutes;
        internal static Synced<int> Capacity;
        internal static Synced<bool> FillChests;

        /// <summary>How near a chest has to stand to be filled.</summary>
        internal const float ChestReach = 2.5f;
        /// <summary>How near a tar pit the tar collector gathers.</summary>
        internal const float TarReach = 10f;
        /// <summary>How near a guck sack the guck collector gathers.</summary>
        internal const float GuckReach = 12f;
        /// <summary>How near its tree's trunk a feather collector is built on the tree.</summary>
        internal const float TreeReach = 2f;

        private sealed class Kind
        {
            internal string Piece;
            internal string Item;
            internal Synced<bool> On;
            internal Synced<float> Minutes;
            internal string Name;
            internal string Station;
            internal RequirementConfig[] Cost;
            // The biomes it gathers in, as the beehive's own biome rule reads them.
            internal Heightmap.Biome Biome;
            // Whether the spot has what it gathers from.
            internal Func<Vector3, bool> Source;
            internal bool Seasonal;
            internal bool Tried;
            internal Piece Made;
        }

        private static readonly List<Kind> Kinds = new List<Kind>();

        internal static void Init()
        {
            Kinds.Clear();
            Kinds.Add(new Kind
            {
                Piece = "MP_TarCollector", Item = "Tar", On = TarOn, Minutes = TarMinutes, Name = "Tar collector",
                Station = "forge", Cost = Cost("Wood", 10, "Iron", 2), Biome = Heightmap.Biome.All,
                Source = at => Near(at, TarReach, "TarPit"),
            });
            Kinds.Add(new Kind
            {
                Piece = "MP_FeatherCollector", Item = "Feathers", On = FeatherOn, Minutes = FeatherMinutes, Name = "Feather collector",
                Station = "piece_workbench", Cost = Cost("Wood", 6, "Feathers", 2),
                Biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains,
                Source = at => !EnvMan.IsWet() && OnTree(at), Seasonal = true,
            });
            Kinds.Add(new Kind
            {
                Piece = "MP_GuckCollector", Item = "Guck", On = GuckOn, Minutes = GuckMinutes, Name = "Guck collector",
                Station = "forge", Cost = Cost("ElderBark", 4, "Iron", 1), Biome = Heightmap.Biome.Swamp,
                Source = at => Near(at, GuckReach, "GuckSack"),
            });
        }

        private static RequirementConfig[] Cost(string first, int firstAmount, string second, int secondAmount)
        {
            return new[]
            {
                new RequirementConfig { Item = first, Amount = firstAmount, Recover = true },
                new RequirementConfig { Item = second, Amount = secondAmount, Recover = true },
            };
        }

        // Once the game's prefabs are there: the pieces of the collectors switched on.
        internal static void Register()
        {
            Follow();
        }

        // A switch changed in play, in the file or by the server: the hammer's menu is sorted again
        // when that changed what it offers.
        internal static void Changed()
        {
            if (Follow() && Player.m_localPlayer != null) HiddenPieces.Refresh?.Invoke(Player.m_localPlayer);
        }

        // Makes the piece of each collector switched on, once, and offers each made one exactly
        // while its switch is on. True when that changed anything.
        internal static bool Follow()
        {
            bool changed = false;
            foreach (Kind kind in Kinds)
            {
                bool on = kind.On != null && kind.On.Value;
                if (on && !kind.Tried && ZNetScene.instance != null && ObjectDB.instance != null)
                {
                    Make(kind);
                    changed |= kind.Made != null;
                }
                if (kind.Made != null && kind.Made.m_enabled != on)
                {
                    kind.Made.m_enabled = on;
                    changed = true;
                }
            }
            return changed;
        }

        private static void Make(Kind kind)
        {
            kind.Tried = true;
            GameObject item = PrefabManager.Instance.GetPrefab(kind.Item);
            GameObject station = PrefabManager.Instance.GetPrefab(kind.Station);
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(kind.Piece, "piece_beehive");
            Beehive hive = prefab != null ? prefab.GetComponent<Beehive>() : null;
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (item == null || item.GetComponent<ItemDrop>() == null || station == null || station.GetComponent<CraftingStation>() == null
                || hive == null || piece == null)
            {
                Plugin.Log.LogWarning(kind.Name + ": this game has no beehive, " + kind.Station + " or " + kind.Item + " to build it from.");
                return;
            }
            hive.m_name = kind.Name;
            hive.m_honeyItem = item.GetComponent<ItemDrop>();
            hive.m_biome = kind.Biome;
            hive.m_effectOnlyInDaylight = false;
            piece.m_name = kind.Name;
            piece.m_category = Piece.PieceCategory.Crafting;
            piece.m_craftingStation = station.GetComponent<CraftingStation>();
            piece.m_enabled = true;
            var config = new PieceConfig { Name = kind.Name, PieceTable = PieceTables.Hammer, Requirements = kind.Cost };
            if (PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, config))) kind.Made = piece;
        }

        private static Kind KindOf(Beehive hive)
        {
            string name = hive != null ? Utils.GetPrefabName(hive.gameObject) : null;
            foreach (Kind kind in Kinds)
                if (kind.Piece == name) return kind;
            return null;
        }

        // Whether the hive gathers now: the game's own beehive always may; a collector while its
        // switch is on and its spot has what it gathers from. How long one takes and how much it
        // holds are the settings' as they are now.
        internal static bool Gathers(Beehive hive)
        {
            Kind kind = KindOf(hive);
            if (kind == null) return true;
            if (kind.On == null || !kind.On.Value || !kind.Source(hive.transform.position)) return false;
            float minutes = kind.Minutes != null ? kind.Minutes.Value : 30f;
            if (kind.Seasonal && Seasons.Is(kind.On, Seasons.Season.Spring)) minutes *= 0.5f;
            else if (kind.Seasonal && (Seasons.Is(kind.On, Seasons.Season.Autumn) || Seasons.Is(kind.On, Seasons.Season.Winter))) minutes *= 2f;
            // A game day of 24 hours lasts the world's day length in seconds.
            float day = EnvMan.instance != null ? EnvMan.instance.m_dayLengthSec : 1800f;
            hive.m_secPerUnit = minutes * day / 1440f;
            hive.m_maxHoney = Capacity != null ? Capacity.Value : 10;
            return true;
        }

        // Whether something whose prefab name starts so stands within reach of the spot.
        private static bool Near(Vector3 at, float reach, string name)
        {
            foreach (Collider collider in Physics.OverlapSphere(at, reach))
                for (Transform t = collider.transform; t != null; t = t.parent)
                    if (Utils.GetPrefabName(t.gameObject).StartsWith(name, StringComparison.Ordinal)) return true;
            return false;
        }

        // Whether a standing tree's trunk is right at the spot.
        private static bool OnTree(Vector3 at)
        {
            foreach (Collider collider in Physics.OverlapSphere(at, TreeReach))
                if (collider.GetComponentInParent<TreeBase>() != null) return true;
            return false;
        }

        // Moves what the collector holds into a chest beside it.
        internal static void Fill(Beehive hive)
        {
            if (FillChests == null || !FillChests.Value || hive == null) return;
            Kind kind = KindOf(hive);
            if (kind == null || kind.On == null || !kind.On.Value) return;
            int level = hive.GetHoneyLevel();
            if (level <= 0 || hive.m_honeyItem == null) return;
            foreach (Container chest in Nearby.Chests(hive.transform.position, ChestReach))
            {
                if (chest.IsInUse() || chest.m_privacy == Container.PrivacySetting.Private) continue;
                Inventory inventory = chest.GetInventory();
                ItemDrop.ItemData item = hive.m_honeyItem.m_itemData.Clone();
                item.m_dropPrefab = hive.m_honeyItem.gameObject;
                item.m_stack = level;
                if (!inventory.CanAddItem(item)) continue;
                inventory.AddItem(item);
                hive.m_nview.GetZDO().Set(ZDOVars.s_level, 0);
                return;
            }
        }
    }

    // A collector gathers only as its setting and its spot allow, and empties into a chest beside
    // it as it gathers.
    [HarmonyPatch]
    internal static class CollectorPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Beehive), "UpdateBees")]
        private static bool BeforeUpdate(Beehive __instance)
        {
            return Collectors.Gathers(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Beehive), "UpdateBees")]
        private static void AfterUpdate(Beehive __instance)
        {
            if (__instance.m_nview != null && __instance.m_nview.IsValid() && __instance.m_nview.IsOwner()) Collectors.Fill(__instance);
        }
    }
}
