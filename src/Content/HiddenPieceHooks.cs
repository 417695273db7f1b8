/*
 * Puts HiddenPieces' kit into the game and keeps it hidden until found. Once the item database and
 * the scene are there, each row of the More list whose prefab the game has, and the hammer does not
 * offer yet, gets its cost and station and goes into the hammer, recorded as an added piece; this
 * runs while More hidden game pieces is on. HiddenPieces' look for kit pieces runs with the local
 * player's update. The hammer's pieces by category are pruned of every piece HiddenPieces hides,
 * and while Haldor sells building plans is on, the trader offers the plan of each kind whose boss
 * is dead and that the character has not found or bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    [HarmonyPatch]
    internal static class HiddenPieceHooks
    {
        private static readonly Type Pieces = typeof(HiddenPieces);
        private static readonly IDictionary Added = (IDictionary)AccessTools.Field(Pieces, "Added").GetValue(null);
        private static readonly HashSet<string> AddedNames = (HashSet<string>)AccessTools.Field(Pieces, "AddedNames").GetValue(null);
        private static readonly Array More = (Array)AccessTools.Field(Pieces, "More").GetValue(null);
        private static readonly MethodInfo Hold = AccessTools.Method(Pieces, "Hold");
        private static readonly MethodInfo PlanItem = AccessTools.Method(typeof(HiddenPlans), "Item");
        private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> ByCategory =
            AccessTools.FieldRefAccess<PieceTable, List<List<Piece>>>("m_availablePiecesByCategory");

        private static bool _made;

        private static bool MoreOn { get { return HiddenPieces.MoreOn != null && HiddenPieces.MoreOn.Value; } }

        // Adds the kit to the hammer once the game's prefabs are there.
        internal static void Make()
        {
            if (_made || !MoreOn || ObjectDB.instance == null || ZNetScene.instance == null) return;
            GameObject hammerItem = ObjectDB.instance.GetItemPrefab("Hammer");
            PieceTable hammer = hammerItem != null ? hammerItem.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (hammer == null) return;
            _made = true;
            int added = 0;
            foreach (object row in More)
            {
                string prefabName = (string)Traverse.Create(row).Field("Prefab").GetValue();
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece == null || hammer.m_pieces.Contains(prefab)) continue;
                string[] items = (string[])Traverse.Create(row).Field("Items").GetValue();
                int[] amounts = (int[])Traverse.Create(row).Field("Amounts").GetValue();
                var cost = new List<Piece.Requirement>();
                for (int i = 0; i < items.Length; i++)
                {
                    GameObject item = ObjectDB.instance.GetItemPrefab(items[i]);
                    if (item != null && item.GetComponent<ItemDrop>() != null)
                        cost.Add(new Piece.Requirement { m_resItem = item.GetComponent<ItemDrop>(), m_amount = amounts[i], m_recover = true });
                }
                if (cost.Count != items.Length) continue;
                GameObject station = ZNetScene.instance.GetPrefab((string)Traverse.Create(row).Field("Station").GetValue());
                piece.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
                piece.m_resources = cost.ToArray();
                piece.m_enabled = true;
                Hold.Invoke(null, new object[] { prefab });
                hammer.m_pieces.Add(prefab);
                Added[piece] = row;
                AddedNames.Add(prefab.name);
                added++;
            }
            Plugin.Log.LogInfo("More hidden game pieces: added " + added + " pieces to the hammer.");
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void AfterUpdate(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            Make();
            HiddenPieces.Tick();
        }

        // A hidden piece is not offered.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
        private static void Unoffered(PieceTable __instance)
        {
            if (Added.Count == 0) return;
            foreach (List<Piece> pieces in ByCategory(__instance)) pieces.RemoveAll(HiddenPieces.Hidden);
        }

        // The plans the trader offers: each kind whose boss is dead and that is not known yet.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
        private static void Plans(Trader __instance, List<Trader.TradeItem> __result)
        {
            if (!HiddenPlans.On || __result == null || Utils.GetPrefabName(__instance.gameObject) != HiddenPlans.Seller) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            foreach (HiddenPlans.Plan plan in HiddenPlans.Plans)
            {
                if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(plan.Boss)) continue;
                if (HiddenPieces.Bought(player, plan.Kind) || KindFound(player, plan.Kind)) continue;
                __result.Add((Trader.TradeItem)PlanItem.Invoke(null, new object[] { plan }));
            }
        }

        /// <summary>Whether the character has found an added piece of the kind.</summary>
        private static bool KindFound(Player player, string kind)
        {
            foreach (string name in AddedNames)
                if (HiddenPieces.KindOf(name) == kind && HiddenPieces.Found(player, name)) return true;
            return false;
        }
    }
}
