/*
 * Adds HiddenPieces' hooks. Keep follows More hidden game pieces, Extra piece list and Hidden game
 * pieces need finding first as they stand now (set in play, edited in the file or sent by the
 * server): while More hidden game pieces is on, each row of the More list, as Extra piece list
 * changes it, whose prefab the game has, and the hammer does not offer yet, gets its cost and
 * station and goes into the hammer, recorded as an added piece; off, or when the list changes, the
 * added pieces come out and get back what they had. The look for kit pieces runs with the local
 * player's update, and the hammer's pieces by category are pruned of every piece HiddenPieces
 * hides. A kit chest a player builds starts empty, and a kit piece a player built drops only what
 * it cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static partial class HiddenPieces
    {
        private static bool _made;
        private static bool _finding;

        /// <summary>
        /// Puts the kit into the hammer or takes it out as the settings say now. True when the
        /// hammer's pieces or what it hides changed, so the hammer wants refreshing.
        /// </summary>
        internal static bool Keep()
        {
            if (ZNetScene.instance == null || ObjectDB.instance == null) { return false; }
            bool on = MoreOn != null && MoreOn.Value;
            string list = on ? PieceList?.Value ?? "" : null;
            bool finding = NeedFinding != null && NeedFinding.Value;
            if (on == _made && list == _listRead && finding == _finding) { return false; }
            PieceTable hammer = Hammer();
            if (hammer == null) { return false; }
            if (on != _made || list != _listRead)
            {
                TakeOut(hammer);
                if (on)
                {
                    ReadList(list);
                    AddKit(hammer);
                }
                _made = on;
                _listRead = list;
            }
            _finding = finding;
            return true;
        }

        // Takes the added pieces out of the hammer and gives each back what it had. Pieces already
        // built stay standing.
        private static void TakeOut(PieceTable hammer)
        {
            if (Added.Count == 0) { return; }
            foreach (Piece piece in Added.Keys)
            {
                if (piece == null) { continue; }
                hammer.m_pieces.Remove(piece.gameObject);
                if (!Originals.TryGetValue(piece, out Original was)) { continue; }
                piece.m_name = was.Name;
                piece.m_craftingStation = was.Station;
                piece.m_resources = was.Resources;
                piece.m_icon = was.Icon;
            }
            Plugin.Log.LogInfo("More hidden game pieces: took " + Added.Count + " pieces out of the hammer.");
            Added.Clear();
            AddedNames.Clear();
        }

        // Adds the kit to the hammer: the More rows that Extra piece list leaves in, with its costs,
        // and the listed prefabs on neither list that fit.
        private static void AddKit(PieceTable hammer)
        {
            int added = 0;
            foreach (Entry row in More.Where(r => !Listed.Exists(l => l.Prefab == r.Prefab)).Concat(Listed))
            {
                if (ListedOff.Contains(row.Prefab)) { continue; }
                bool listed = Listed.Contains(row);
                GameObject prefab = ZNetScene.instance.GetPrefab(row.Prefab);
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece == null)
                {
                    if (listed) { Plugin.Log.LogWarning("Extra piece list: the game has no piece " + row.Prefab + "."); }
                    continue;
                }
                if (hammer.m_pieces.Contains(prefab)) { continue; }
                bool known = More.Any(r => r.Prefab == row.Prefab) || Entries.Any(r => r.Prefab == row.Prefab);
                if (!known && !Adopt(prefab)) { continue; }
                var cost = new List<Piece.Requirement>();
                for (int i = 0; i < row.Items.Length; i++)
                {
                    GameObject item = ObjectDB.instance.GetItemPrefab(row.Items[i]);
                    ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                    if (drop != null) { cost.Add(new Piece.Requirement { m_resItem = drop, m_amount = row.Amounts[i], m_recover = true }); }
                }
                if (cost.Count != row.Items.Length)
                {
                    if (listed) { Plugin.Log.LogWarning("Extra piece list: the cost of " + row.Prefab + " names an item the game does not have."); }
                    continue;
                }
                if (!Originals.ContainsKey(piece))
                {
                    Originals[piece] = new Original { Name = piece.m_name, Station = piece.m_craftingStation, Resources = piece.m_resources, Icon = piece.m_icon };
                }
                GameObject station = ZNetScene.instance.GetPrefab(row.Station);
                piece.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
                piece.m_resources = cost.ToArray();
                piece.m_enabled = true;
                Hold(prefab);
                hammer.m_pieces.Add(prefab);
                Added[piece] = row;
                AddedNames.Add(prefab.name);
                if (prefab.GetComponent<DropOnDestroyed>() != null) { Dropping.Add(prefab.name); }
                added++;
            }
            Plugin.Log.LogInfo("More hidden game pieces: added " + added + " pieces to the hammer.");
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void AfterUpdate(Player __instance)
        {
            if (__instance != Player.m_localPlayer) { return; }
            if (Keep()) { Learn(__instance); }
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

        // A piece the player places is made while this is set, before the game records who built it.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "PlacePiece")]
        private static void Placing() { _placing = true; }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Player), "PlacePiece")]
        private static Exception Placed(Exception __exception) { _placing = false; return __exception; }

        // A kit chest a player builds starts empty: the world's loot is for the world's chests.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Container), "AddDefaultItems")]
        private static bool NoLoot(Container __instance)
        {
            return !_placing || !Chests.Contains(Utils.GetPrefabName(__instance.gameObject));
        }

        // A kit piece a player built gives back what it cost and drops nothing more.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
        private static bool NoDrop(DropOnDestroyed __instance)
        {
            if (!Dropping.Contains(Utils.GetPrefabName(__instance.gameObject))) { return true; }
            Piece piece = __instance.GetComponent<Piece>();
            return piece == null || !piece.IsPlacedByPlayer();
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
