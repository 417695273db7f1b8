/*
 * Adds cultivator saplings for wild trees the cultivator cannot yet plant, and loosens ground and
 * biome limits on every tree sapling. Start hooks Follow to the moment vanilla prefabs exist and to
 * the setting's changes, and ApplyIcons to the moment pieces are registered. Follow calls Register
 * the first time the setting is on, and switches the added pieces on and off with it. Register
 * reads the cultivator's piece table to find a sapling to clone and to note which trees and seeds
 * it already covers, then calls Build for each remaining kind. Build clones the sapling, points its
 * Plant at the wild tree, registers the piece and records the seed whose icon ApplyIcons later
 * copies onto it. Separately, a Harmony postfix on Piece.Awake removes biome limits from any plant
 * that grows a tree.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using CysaRa.Content;
using UnityEngine;

namespace CysaRa
{
    // Adds cultivator saplings for the wild trees the cultivator cannot plant yet, and lets tree saplings
    // grow on any ground and in any biome.
    internal static class QolTrees
    {
        internal static Synced<bool> Enabled;

        private static bool _started;
        // Set once the game's prefabs exist, and once the saplings were added.
        private static bool _prefabs, _registered;

        internal static void Start()
        {
            // Runs once; from then on the saplings follow the setting, from the file, a change in
            // play or the server.
            if (_started || Enabled == null) return;
            _started = true;

            PrefabManager.OnVanillaPrefabsAvailable += () => { _prefabs = true; Follow(); };
            // The seed icons are set once the pieces are registered.
            PieceManager.OnPiecesRegistered += ApplyIcons;
            Enabled.Entry.SettingChanged += (_, __) => Follow();
            ConfigSync.ServerValuesChanged += Follow;
        }

        // The saplings are added the first time the setting is on once the prefabs exist, and the
        // cultivator offers them only while it is on, the held tool's menu at once.
        private static void Follow()
        {
            if (!_prefabs) return;
            bool on = Enabled.Value;
            if (on && !_registered)
            {
                _registered = true;
                Register();
                ApplyIcons();
            }
            foreach (Piece piece in Made) if (piece != null) piece.m_enabled = on;
            if (Player.m_localPlayer != null) HiddenPieces.Refresh?.Invoke(Player.m_localPlayer);
        }

        /// <summary>
        /// Any missing link from the Cultivator prefab to its piece table yields an empty list, so
        /// Register then finds no sapling of its own.
        /// </summary>
        private static List<GameObject> Cultivated()
        {
            PieceTable table = PrefabManager.Instance.GetPrefab("Cultivator")?
                .GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces;
            return table != null ? table.m_pieces : new List<GameObject>();
        }

        /// <summary>
        /// BySeed is off for the two trees that share AncientSeed: once the swamp sapling is added,
        /// its seed joins the planted seeds, and a seed check would then skip the Yggashoot
        /// sapling.
        /// </summary>
        private static readonly Kind[] Kinds =
        {
            new Kind { Piece = "QolSapling_Beech",     Tree = "Beech1",         Seed = "BeechSeeds", Key = "qolt_beech",     BySeed = true },
            new Kind { Piece = "QolSapling_Birch",     Tree = "Birch1",         Seed = "BirchSeeds", Key = "qolt_birch",     BySeed = true },
            new Kind { Piece = "QolSapling_Oak",       Tree = "Oak1",           Seed = "Acorn",      Key = "qolt_oak",       BySeed = true },
            new Kind { Piece = "QolSapling_Pine",      Tree = "Pinetree_01",    Seed = "PineCone",   Key = "qolt_pine",      BySeed = true },
            new Kind { Piece = "QolSapling_Fir",       Tree = "FirTree",        Seed = "FirCone",    Key = "qolt_fir",       BySeed = true },
            new Kind { Piece = "QolSapling_FrostFir",  Tree = "SnowFirTree",    Seed = "FirConeFrost", Key = "qolt_frostfir", BySeed = true },
            new Kind { Piece = "QolSapling_Swamp",     Tree = "SwampTree1",     Seed = "AncientSeed", Key = "qolt_swamp",     BySeed = false },
            new Kind { Piece = "QolSapling_Yggashoot", Tree = "YggaShoot1",     Seed = "AncientSeed", Key = "qolt_yggashoot", BySeed = false },
        };

        /// <summary>
        /// Each added piece with the seed prefab name whose icon it gets.
        /// </summary>
        private static readonly Dictionary<Piece, string> Icons = new Dictionary<Piece, string>();

        // The pieces this added.
        internal static readonly List<Piece> Made = new List<Piece>();

        // Whether a plant grows into a tree, looked up from what it grows rather than listed by name.
        internal static bool GrowsTree(Plant plant)
        {
            // True when any grown prefab carries a TreeBase, so crops never qualify.
            if (plant == null || plant.m_grownPrefabs == null) return false;
            foreach (GameObject grown in plant.m_grownPrefabs)
                if (grown != null && grown.GetComponent<TreeBase>() != null) return true;
            return false;
        }

        private static void Register()
        {
            try
            {
                List<GameObject> cultivated = Cultivated();
                // Seed item prefab names already used by tree saplings, and tree prefab names
                // already grown, both compared ordinally.
                var plantedSeeds = new HashSet<string>(StringComparer.Ordinal);
                var taken = new HashSet<string>(StringComparer.Ordinal);
                string sapling = null;

                // The first tree sapling in the cultivator is the one cloned. The trees and seeds the
                // cultivator already plants are noted so they are not added twice.
                foreach (GameObject made in cultivated)
                {
                    Plant plant = made != null ? made.GetComponent<Plant>() : null;
                    Piece piece = made != null ? made.GetComponent<Piece>() : null;
                    if (plant == null || piece == null) continue;

                    if (GrowsTree(plant))
                    {
                        // Only the first tree sapling becomes the clone base; later ones just add
                        // to the sets.
                        sapling = sapling ?? made.name;
                        foreach (GameObject grown in plant.m_grownPrefabs) if (grown != null) taken.Add(grown.name);
                        foreach (Piece.Requirement requirement in piece.m_resources)
                            if (requirement.m_resItem != null) plantedSeeds.Add(requirement.m_resItem.name);
                    }
                    else if (sapling == null && made.name.StartsWith("sapling_", StringComparison.Ordinal))
                    {
                        // Only crop saplings met before any tree sapling are logged, at debug
                        // level.
                        Plugin.Log.LogDebug("Plant every tree: " + made.name + " is a crop sapling.");
                    }
                }

                // Without a tree sapling, a crop sapling is cloned instead.
                string baseName = sapling;
                // Crop saplings are tried in this fixed order, and the first that exists is used.
                if (baseName == null)
                    foreach (string made in new[] { "sapling_carrot", "sapling_turnip", "sapling_onion", "sapling_barley" })
                        if (PrefabManager.Instance.GetPrefab(made) != null) { baseName = made; break; }
                if (baseName == null)
                {
                    Plugin.Log.LogWarning("Plant every tree: there is no sapling in this game to build on, so no new saplings are added.");
                    return;
                }

                int added = 0;
                var missing = new List<string>();
                foreach (Kind kind in Kinds)
                {
                    // A kind is skipped when its seed is already planted (for BySeed kinds) or its
                    // tree is already grown.
                    if (kind.BySeed && plantedSeeds.Contains(kind.Seed)) continue;
                    if (taken.Contains(kind.Tree)) continue;
                    if (Build(baseName, kind))
                    {
                        added++;
                        // Recording the new tree and seed stops a later kind from adding the same
                        // tree or seed again.
                        taken.Add(kind.Tree);
                        plantedSeeds.Add(kind.Seed);
                    }
                    else
                    {
                        // Every kind whose Build returns false is listed in the log line below.
                        missing.Add(kind.Tree);
                    }
                }
                Plugin.Log.LogInfo("Plant every tree: added " + added + " saplings to the cultivator" +
                    (missing.Count > 0 ? ", and this game has no " + string.Join(", ", missing) : "") + ".");
            }
            catch (Exception error)
            {
                // Only the message is logged; saplings added before the error stay registered.
                Plugin.Log.LogWarning("Plant every tree could not add its saplings: " + error.Message);
            }
        }

        private static bool Build(string baseName, Kind kind)
        {
            GameObject tree = PrefabManager.Instance.GetPrefab(kind.Tree);
            GameObject seed = PrefabManager.Instance.GetPrefab(kind.Seed);
            // Both prefabs are checked before cloning, so no clone is made for a game that lacks
            // them.
            if (tree == null || tree.GetComponent<TreeBase>() == null) return false;
            if (seed == null || seed.GetComponent<ItemDrop>() == null) return false;

            // Cloning keeps the base sapling's model and effects; only the fields set below
            // differ.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(kind.Piece, baseName);
            var plant = prefab != null ? prefab.GetComponent<Plant>() : null;
            var piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (plant == null || piece == null) return false;

            // The same localized token names both the plant and the piece.
            string name = Loc.Token(kind.Key + "_name");
            plant.m_name = name;
            plant.m_grownPrefabs = new[] { tree };
            // Growth time in seconds.
            plant.m_growTime = 2400f;
            plant.m_growTimeMax = 3600f;
            plant.m_growRadius = 2.5f;
            // Grows on any ground, in any biome.
            plant.m_needCultivatedGround = false;
            plant.m_destroyIfCantGrow = false;
            plant.m_tolerateHeat = true;
            plant.m_tolerateCold = true;
            plant.m_biome = Heightmap.Biome.All;
            plant.m_minScale = 0.9f;
            plant.m_maxScale = 1.1f;

            piece.m_name = name;
            piece.m_description = Loc.Token(kind.Key + "_desc");
            piece.m_cultivatedGroundOnly = false;
            // Removing the piece's biome limit allows placing it anywhere, matching the plant's
            // Biome.All.
            piece.m_onlyInBiome = Heightmap.Biome.None;

            Icons[piece] = kind.Seed;

            // Costs one of the tree's seed item, and Recover returns it when the piece is removed.
            var config = new PieceConfig
            {
                Name = name,
                Description = piece.m_description,
                PieceTable = PieceTables.Cultivator,
                Requirements = new[]
                {
                    new RequirementConfig { Item = kind.Seed, Amount = 1, Recover = true },
                },
            };
            var customPiece = new CustomPiece(prefab, false, config);
            // When AddPiece refuses, the piece is neither counted nor recorded in Made, and
            // Register lists the tree as missing.
            if (PieceManager.Instance.AddPiece(customPiece))
            {
                Made.Add(customPiece.Piece);
                return true;
            }
            return false;
        }

        // Each new sapling takes its seed's icon once the object database is loaded.
        private static void ApplyIcons()
        {
            // Without the object database no icon can be read, and nothing is set.
            if (ObjectDB.instance == null) return;
            foreach (KeyValuePair<Piece, string> made in Icons)
            {
                // Pieces destroyed since Build are skipped.
                GameObject item = made.Key != null ? ObjectDB.instance.GetItemPrefab(made.Value) : null;
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                if (drop != null && drop.m_itemData != null) made.Key.m_icon = drop.m_itemData.GetIcon();
            }
        }

        private sealed class Kind
        {
            /// <summary>
            /// Name given to the cloned sapling prefab.
            /// </summary>
            internal string Piece;
            /// <summary>
            /// Prefab of the wild tree the sapling grows into; it must carry a TreeBase.
            /// </summary>
            internal string Tree;
            /// <summary>
            /// Item prefab used as the planting cost and as the source of the sapling's icon.
            /// </summary>
            internal string Seed;

            /// <summary>Prefix of the localization tokens for the sapling's name and description.</summary>
            internal string Key;

            /// <summary>Skipped when the cultivator already plants this seed.</summary>
            internal bool BySeed;
        }
    }

    [HarmonyPatch]
    internal static class QolTreePatches
    {
        // Tree saplings may be placed and grow in any biome.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Piece), "Awake")]
        private static void SaplingsGrowAnywhere(Piece __instance)
        {
            // The setting is read on every Awake, so vanilla tree saplings are loosened as well as
            // the added ones.
            if (QolTrees.Enabled == null || !QolTrees.Enabled.Value || __instance == null) return;

            Plant plant = __instance.GetComponent<Plant>();
            // Crops and other plants that grow no tree keep their usual biome limits.
            if (plant == null || !QolTrees.GrowsTree(plant)) return;

            __instance.m_onlyInBiome = Heightmap.Biome.None;
            plant.m_biome = Heightmap.Biome.All;
            plant.m_tolerateCold = true;
            plant.m_tolerateHeat = true;
        }
    }
}
