/*
 * The tar, feather and guck collectors: hammer pieces made from the game's beehive, which gather
 * tar, feathers or guck instead of honey, one every set number of minutes, in any biome, day or
 * night, until they hold Collector capacity. With Collectors fill a chest beside them, what a
 * collector gathers goes into a chest within 2.5 metres that nobody has open, is not private and
 * has room.
 */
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

        private sealed class Kind
        {
            internal string Piece;
            internal string Item;
            internal Synced<bool> On;
            internal Synced<float> Minutes;
            internal string Name;
        }

        private static readonly List<Kind> Kinds = new List<Kind>();
        // The collector piece names made in this game.
        internal static readonly HashSet<string> Made = new HashSet<string>();

        internal static void Init()
        {
            Kinds.Clear();
            Kinds.Add(new Kind { Piece = "MP_TarCollector", Item = "Tar", On = TarOn, Minutes = TarMinutes, Name = "Tar collector" });
            Kinds.Add(new Kind { Piece = "MP_FeatherCollector", Item = "Feathers", On = FeatherOn, Minutes = FeatherMinutes, Name = "Feather collector" });
            Kinds.Add(new Kind { Piece = "MP_GuckCollector", Item = "Guck", On = GuckOn, Minutes = GuckMinutes, Name = "Guck collector" });
        }

        // Makes a piece for each collector that is switched on.
        internal static void Register()
        {
            foreach (Kind kind in Kinds)
            {
                if (kind.On == null || !kind.On.Value || Made.Contains(kind.Piece)) continue;
                GameObject item = PrefabManager.Instance.GetPrefab(kind.Item);
                GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(kind.Piece, "piece_beehive");
                Beehive hive = prefab != null ? prefab.GetComponent<Beehive>() : null;
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (item == null || item.GetComponent<ItemDrop>() == null || hive == null || piece == null)
                {
                    Plugin.Log.LogWarning(kind.Name + ": this game has no beehive or no " + kind.Item + " to build it from.");
                    continue;
                }
                hive.m_name = kind.Name;
                hive.m_honeyItem = item.GetComponent<ItemDrop>();
                hive.m_secPerUnit = Mathf.Max(30f, (kind.Minutes != null ? kind.Minutes.Value : 30f) * 60f);
                hive.m_maxHoney = Capacity != null ? Capacity.Value : 10;
                hive.m_biome = Heightmap.Biome.All;
                hive.m_effectOnlyInDaylight = false;
                piece.m_name = kind.Name;
                piece.m_enabled = true;
                var config = new PieceConfig
                {
                    Name = kind.Name,
                    PieceTable = PieceTables.Hammer,
                    Requirements = new[]
                    {
                        new RequirementConfig { Item = "FineWood", Amount = 10, Recover = true },
                        new RequirementConfig { Item = "Bronze", Amount = 2, Recover = true },
                    },
                };
                if (PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, config))) Made.Add(kind.Piece);
            }
        }

        // Moves what the collector holds into a chest beside it.
        internal static void Fill(Beehive hive)
        {
            if (FillChests == null || !FillChests.Value || hive == null || !Made.Contains(Utils.GetPrefabName(hive.gameObject))) return;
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

    // A collector empties into a chest beside it as it gathers.
    [HarmonyPatch]
    internal static class CollectorPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Beehive), "UpdateBees")]
        private static void AfterUpdate(Beehive __instance)
        {
            if (__instance.m_nview != null && __instance.m_nview.IsValid() && __instance.m_nview.IsOwner()) Collectors.Fill(__instance);
        }
    }
}
