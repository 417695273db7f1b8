/*
 * Adds HiddenPieces' hooks. Once the item database and the scene are there, each row of the More
 * list whose prefab the game has, and the hammer does not offer yet, gets its cost and station and
 * goes into the hammer, recorded as an added piece; this runs while More hidden game pieces is on.
 * The look for kit pieces runs with the local player's update, and the hammer's pieces by category
 * are pruned of every piece HiddenPieces hides.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static partial class HiddenPieces
    {
        private static bool _made;

        // Adds the kit to the hammer once the game's prefabs are there.
        internal static void AddKit()
        {
            if (_made || MoreOn == null || !MoreOn.Value || ZNetScene.instance == null) { return; }
            PieceTable hammer = Hammer();
            if (hammer == null) { return; }
            _made = true;
            int added = 0;
            foreach (Entry row in More)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(row.Prefab);
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece == null || hammer.m_pieces.Contains(prefab)) { continue; }
                var cost = new List<Piece.Requirement>();
                for (int i = 0; i < row.Items.Length; i++)
                {
                    GameObject item = ObjectDB.instance.GetItemPrefab(row.Items[i]);
                    ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                    if (drop != null) { cost.Add(new Piece.Requirement { m_resItem = drop, m_amount = row.Amounts[i], m_recover = true }); }
                }
                if (cost.Count != row.Items.Length) { continue; }
                GameObject station = ZNetScene.instance.GetPrefab(row.Station);
                piece.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
                piece.m_resources = cost.ToArray();
                piece.m_enabled = true;
                Hold(prefab);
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
            if (__instance != Player.m_localPlayer) { return; }
            AddKit();
            Tick();
        }

        // A hidden piece is not offered.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
        private static void Unoffered(PieceTable __instance)
        {
            if (Added.Count == 0) { return; }
            foreach (List<Piece> pieces in ByCategory(__instance)) { pieces.RemoveAll(Hidden); }
        }

        /// <summary>Whether the character has found an added piece of the kind.</summary>
        internal static bool KindFound(Player player, string kind)
        {
            foreach (string name in AddedNames)
            {
                if (KindOf(name) == kind && Found(player, name)) { return true; }
            }
            return false;
        }
    }
}
