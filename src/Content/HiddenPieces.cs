/*
 * Keeps the decorative kit pieces out of the hammer until the local character has found them, and
 * records each find with the character. Every three seconds Tick checks colliders within 30 m for
 * kit pieces the world placed, not a player. Take records either a whole kind, when the piece
 * stands in that kind's home biome, or a single added piece that has no kind. The Seen and
 * FoundKinds sets are a cache of two comma-joined strings kept in the player's custom data: Load
 * rebuilds the sets whenever the player or the stored text changes, and Save writes them back.
 * Found combines these sets with a bought plan key, Hidden applies the result to added pieces, and
 * Learn refreshes the hammer after a new find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // A kit that stays out of the hammer until someone has found one of its
    // pieces in the world or bought its plan.
    [HarmonyPatch]
    internal static partial class HiddenPieces
    {
        /// <summary>
        /// Names of crafting stations and resource items, passed as plain strings into the recipe
        /// rows built by Make.
        /// </summary>
        private const string Stonecutter = "piece_stonecutter";
        private const string BlackForge = "blackforge";
        private const string Marble = "BlackMarble";
        private const string Copper = "Copper";
        private const string Yggdrasil = "YggdrasilWood";
        private const string Workbench = "piece_workbench";

        private const string Wood = "Wood";
        private const string Grausten = "Grausten";

        /// <summary>One per place a kit could be found.</summary>
        internal const string Fuling = "fuling";
        internal const string Dvergr = "dvergr";
        internal const string MarbleKind = "marble";
        internal const string Ashlands = "ashlands";

        /// <summary>
        /// Prefix of the player unique key that a bought plan sets. Bought checks PlanKey plus the
        /// kind id, for example "MP_Plans_dvergr", and HiddenPlans.KeyOf must build exactly the
        /// same string for a purchase to count.
        /// </summary>
        internal const string PlanKey = "MP_Plans_";

        internal static Synced<bool> MoreOn;
        internal static Synced<string> PieceList;
        /// <summary>
        /// Gates all hiding and all looking: while this is null or false, Hidden returns false and
        /// Tick returns before it looks for anything.
        /// </summary>
        internal static Synced<bool> NeedFinding;

        /// <summary>What this character has seen, besides the kit pieces themselves.</summary>
        internal const string SeenKey = "MP_SeenPieces";
        /// <summary>The kinds a character has found.</summary>
        internal const string KindsKey = "MP_SeenKinds";

        /// <summary>
        /// The kinds of kit. Seeing one piece of a kind in its home biome is
        /// enough for all of them.
        /// </summary>
        internal static readonly Kind[] Kinds =
        {
            new Kind { Id = Fuling, Starts = new[] { "goblin_" }, Home = Heightmap.Biome.Plains },
            new Kind
            {
                Id = Dvergr,
                Starts = new[] { "dvergrprops_", "dvergrtown_", "piece_dvergr_", "TreasureChest_dvergrtown", "dverger_demister" },
                Home = Heightmap.Biome.Mistlands | Heightmap.Biome.DeepNorth | Heightmap.Biome.AshLands,
            },
            new Kind { Id = MarbleKind, Starts = new[] { "blackmarble_" }, Home = Heightmap.Biome.Mistlands },
            new Kind { Id = Ashlands, Starts = new[] { "Ashlands_" }, Home = Heightmap.Biome.AshLands },
        };

        /// <summary>Pieces with no find requirement at all.</summary>
        private static readonly HashSet<string> NoFinding = new(StringComparer.Ordinal)
        {
            "wood_ledge",
        };

        /// <summary>
        /// Recipe rows for the added pieces. Each row gives the prefab, the station, an optional
        /// key (null in most rows) and one or two required items with their amounts. wood_ledge is
        /// also listed in NoFinding, so it is never hidden.
        /// </summary>
        private static readonly Entry[] More =
        {
            Make("dvergrprops_table", BlackForge, null, Yggdrasil, 6),
            Make("dvergrprops_chair", BlackForge, null, Yggdrasil, 3),
            Make("dvergrprops_stool", BlackForge, null, Yggdrasil, 2),
            Make("dvergrprops_bed", BlackForge, null, Yggdrasil, 8, "WolfPelt", 2),
            Make("dvergrprops_shelf", BlackForge, null, Yggdrasil, 4),
            Make("dvergrprops_banner", BlackForge, null, "LinenThread", 4),
            Make("dvergrprops_curtain", BlackForge, null, "LinenThread", 4),
            Make("dvergrprops_lantern", BlackForge, null, Copper, 2, "Resin", 2),
            Make("dvergrprops_lantern_standing", BlackForge, null, Copper, 4, "Resin", 2),
            Make("dvergrprops_hooknchain", BlackForge, null, "Chain", 1),
            Make("dvergrprops_wood_beam", BlackForge, null, Yggdrasil, 2),
            Make("dvergrprops_wood_pole", BlackForge, null, Yggdrasil, 2),
            Make("dvergrprops_wood_stake", BlackForge, null, Yggdrasil, 1),

            Make("TreasureChest_dvergrtown", BlackForge, "feata_dvergr_chest", Yggdrasil, 10, Copper, 4),
            Make("dverger_demister", BlackForge, "feata_dvergr_torch_stand", Yggdrasil, 2, Copper, 4),
            Make("dvergrprops_wood_stakewall", BlackForge, null, Yggdrasil, 6),
            Make("dvergrprops_wood_wall", BlackForge, null, Yggdrasil, 6),

            Make("goblin_roof_45d", Workbench, null, Wood, 2, "Resin", 1),
            Make("goblin_roof_45d_corner", Workbench, null, Wood, 2, "Resin", 1),
            Make("goblin_roof_cap", Workbench, null, Wood, 1, "Resin", 1),
            Make("goblin_fence", Workbench, null, Wood, 4, "BoneFragments", 2),
            Make("goblin_pole", Workbench, null, Wood, 2),
            Make("goblin_pole_small", Workbench, null, Wood, 1),
            Make("goblin_stairs", Workbench, null, Wood, 4),
            Make("goblin_stepladder", Workbench, null, Wood, 3),
            Make("goblin_woodwall_1m", Workbench, null, Wood, 2),
            Make("goblin_woodwall_2m", Workbench, null, Wood, 4),
            Make("goblin_woodwall_2m_ribs", Workbench, null, Wood, 4, "BoneFragments", 2),
            Make("goblin_banner", Workbench, null, "LeatherScraps", 2, Wood, 1),
            Make("goblin_bed", Workbench, null, Wood, 4, "LeatherScraps", 2),
            Make("wood_ledge", Workbench, null, Wood, 1),

            Make("Ashlands_Wall_2x2", Stonecutter, null, Grausten, 6),
            Make("Ashlands_Wall_2x2_top", Stonecutter, null, Grausten, 6),
            Make("Ashlands_Wall_2x2_edge", Stonecutter, null, Grausten, 6),
            Make("Ashlands_Floor", Stonecutter, null, Grausten, 4),
            Make("Ashlands_Ruins_Floor_3x3", Stonecutter, null, Grausten, 8),
            Make("Ashlands_StairsBroad", Stonecutter, null, Grausten, 8),

            Make("blackmarble_stair_corner", Stonecutter, null, Marble, 4),
            Make("blackmarble_stair_corner_left", Stonecutter, null, Marble, 4),
        };

        private static readonly HashSet<string> Chests = new(StringComparer.Ordinal)
        {
            "TreasureChest_dvergrtown",
        };

        private static bool _placing;

        /// <summary>What each added piece is made of, whether it supports others, and its health.</summary>
        private static readonly Dictionary<string, Build> Builds = new(StringComparer.Ordinal)
        {
            { "dvergrprops_wood_beam", B(WearNTear.MaterialType.HardWood, supports: 1) },
            { "dvergrprops_wood_pole", B(WearNTear.MaterialType.HardWood, supports: 1) },
            { "dvergrprops_wood_floor", B(WearNTear.MaterialType.HardWood, supports: 1) },
            { "dvergrprops_wood_stair", B(WearNTear.MaterialType.HardWood, supports: 1) },

            { "dvergrprops_stool", B(WearNTear.MaterialType.HardWood, supports: 0) },
            { "dvergrprops_hooknchain", B(WearNTear.MaterialType.Iron, supports: 1) },
            { "dvergrprops_lantern_standing", B(WearNTear.MaterialType.Iron, supports: 0, health: 100f) },
            { "dverger_demister", B(WearNTear.MaterialType.Iron, supports: 0, health: 200f) },

            { "blackmarble_tile_floor_1x1", B(WearNTear.MaterialType.Marble, supports: 1, health: 500f) },
            { "blackmarble_tile_floor_2x2", B(WearNTear.MaterialType.Marble, supports: 1, health: 500f) },
            { "blackmarble_tile_wall_1x1", B(WearNTear.MaterialType.Marble, supports: 1, health: 500f) },
            { "blackmarble_tile_wall_2x2", B(WearNTear.MaterialType.Marble, supports: 1, health: 500f) },
            { "blackmarble_tile_wall_2x4", B(WearNTear.MaterialType.Marble, supports: 1, health: 500f) },

            { "Ashlands_Floor", B(WearNTear.MaterialType.Ashstone, supports: 1) },
            { "Ashlands_StairsBroad", B(WearNTear.MaterialType.Ashstone, supports: 1) },

            { "goblin_banner", B(WearNTear.MaterialType.Wood, supports: 0) },
            { "goblin_bed", B(WearNTear.MaterialType.Wood, supports: 0, health: 200f) },
        };

        private static readonly HashSet<GameObject> Vanilla = new();
        private static bool _vanillaRead;
        private static string _listRead;
        private static readonly List<Entry> Listed = new();
        private static readonly HashSet<string> ListedOff = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Each original piece, seen once.</summary>
        private static readonly Dictionary<Piece, Original> Originals = new();
        /// <summary>
        /// Maps each added hammer Piece to its recipe row. Hidden, KindInHammer and IconOf only
        /// look at these pieces and skip keys that have become null.
        /// </summary>
        private static readonly Dictionary<Piece, Entry> Added = new();
        private static readonly HashSet<string> Skipped = new();
        private static readonly HashSet<string> Adopted = new(StringComparer.Ordinal);
        private static readonly List<string> SkipLines = new();

        private static readonly string[] BuildWords =
        {
            "wall", "floor", "roof", "pole", "beam", "stair", "stake", "post", "fence", "ladder", "block", "ledge",
        };

        /// <summary>
        /// Builds a Build row for Hold. Supports -1 leaves the prefab's support flag alone, and 0
        /// or 1 sets it to false or true. Health 0 leaves the prefab's health alone.
        /// </summary>
        private static Build B(WearNTear.MaterialType material, int supports = -1, float health = 0f)
        {
            return new Build { Material = material, Supports = supports, Health = health };
        }

        /// <summary>
        /// One-requirement row. Items and Amounts are parallel arrays of the same length.
        /// </summary>
        private static Entry Make(string prefab, string station, string key, string item, int amount)
        {
            return new Entry { Prefab = prefab, Station = station, Key = key, Items = new[] { item }, Amounts = new[] { amount } };
        }

        /// <summary>
        /// Two-requirement row, with the items and amounts kept in the same order.
        /// </summary>
        private static Entry Make(string prefab, string station, string key, string item, int amount, string second, int secondAmount)
        {
            return new Entry { Prefab = prefab, Station = station, Key = key, Items = new[] { item, second }, Amounts = new[] { amount, secondAmount } };
        }

        /// <summary>
        /// Gets the Hammer item's build piece table. It returns null when ObjectDB is not ready or
        /// when any link from prefab to ItemDrop to shared data is missing.
        /// </summary>
        private static PieceTable Hammer()
        {
            if (ObjectDB.instance == null) { return null; }
            GameObject hammer = ObjectDB.instance.GetItemPrefab("Hammer");
            ItemDrop drop = hammer != null ? hammer.GetComponent<ItemDrop>() : null;
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null
                ? drop.m_itemData.m_shared.m_buildPieces
                : null;
        }

        /// <summary>
        /// Applies a Builds row to a prefab's WearNTear. Prefabs with no WearNTear or no row are
        /// left unchanged. For example, dvergrprops_lantern_standing gets Iron, m_supports false
        /// and health 100.
        /// </summary>
        private static void Hold(GameObject prefab)
        {
            WearNTear rules = prefab.GetComponent<WearNTear>();
            if (rules == null || !Builds.TryGetValue(prefab.name, out Build build)) { return; }
            rules.m_materialType = build.Material;
            if (build.Supports >= 0) { rules.m_supports = build.Supports == 1; }
            if (build.Health > 0f) { rules.m_health = build.Health; }
        }

        /// <summary>
        /// Reads Extra piece list into Listed and ListedOff. "goblin_fence: Wood 4, BoneFragments 2
        /// at piece_workbench" gives a row (at the workbench when "at" is left out), and
        /// "goblin_banner: off" takes that piece out. An entry that cannot be read goes to
        /// SkipLines and is named in the log.
        /// </summary>
        private static void ReadList(string text)
        {
            Listed.Clear();
            ListedOff.Clear();
            SkipLines.Clear();
            foreach (string part in (text ?? "").Split(';'))
            {
                string line = part.Trim();
                if (line.Length == 0) { continue; }
                int colon = line.IndexOf(':');
                string prefab = colon > 0 ? line.Substring(0, colon).Trim() : "";
                string cost = colon > 0 ? line.Substring(colon + 1).Trim() : "";
                if (prefab.Length > 0 && cost.Equals("off", StringComparison.OrdinalIgnoreCase)) { ListedOff.Add(prefab); continue; }

                string station = Workbench;
                int at = cost.LastIndexOf(" at ", StringComparison.OrdinalIgnoreCase);
                if (at >= 0) { station = cost.Substring(at + 4).Trim(); cost = cost.Substring(0, at); }
                List<string> items = new();
                List<int> amounts = new();
                foreach (string need in cost.Split(','))
                {
                    // Each need is an item name and a whole amount above zero, like "Wood 4".
                    string[] words = need.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length != 2 || !int.TryParse(words[1], out int amount) || amount <= 0) { items.Clear(); break; }
                    items.Add(words[0]);
                    amounts.Add(amount);
                }

                if (prefab.Length == 0 || station.Length == 0 || items.Count == 0) { SkipLines.Add(line); continue; }
                Listed.Add(new Entry { Prefab = prefab, Station = station, Items = items.ToArray(), Amounts = amounts.ToArray() });
            }

            if (SkipLines.Count > 0)
            {
                Plugin.Log.LogWarning("Extra piece list: could not read \"" + string.Join("; ", SkipLines) +
                    "\". Write each entry as the prefab, a colon, then the cost, like goblin_fence: Wood 4 at piece_workbench.");
            }
        }

        /// <summary>
        /// Whether a listed prefab that is on neither list may go into the hammer: a piece with
        /// health whose name says it is a building part (BuildWords), that drops no loot and holds
        /// none. Each prefab is checked once; Adopted keeps those that fit and Skipped those that
        /// do not, which are named in the log once.
        /// </summary>
        private static bool Adopt(GameObject prefab)
        {
            if (Adopted.Contains(prefab.name)) { return true; }
            if (Skipped.Contains(prefab.name)) { return false; }
            string name = prefab.name.ToLowerInvariant();
            DropOnDestroyed drops = prefab.GetComponent<DropOnDestroyed>();
            Container box = prefab.GetComponent<Container>();
            if (prefab.GetComponent<WearNTear>() != null && BuildWords.Any(word => name.Contains(word))
                && (drops == null || drops.m_dropWhenDestroyed.IsEmpty()) && (box == null || box.m_defaultItems.IsEmpty()))
            {
                Adopted.Add(prefab.name);
                return true;
            }

            Skipped.Add(prefab.name);
            Plugin.Log.LogWarning("Extra piece list: " + prefab.name + " is left out, as it is not a building piece or it drops loot.");
            return false;
        }

        // --- finding --------------------------------------------------------

        internal sealed class Kind
        {
            /// <summary>
            /// Kind id. It is the text stored in KindsKey, the suffix of the plan key, and part of
            /// the found message key.
            /// </summary>
            public string Id;
            /// <summary>
            /// Ordinal, case-sensitive prefixes of prefab names that belong to this kind.
            /// </summary>
            public string[] Starts;
            /// <summary>
            /// Flags value. It may hold several biomes, as the Dvergr kind does with three.
            /// </summary>
            public Heightmap.Biome Home;
        }

        /// <summary>
        /// Returns the id of the first kind, in Kinds order, that has a matching prefix. It returns
        /// null for an empty name or when nothing matches. For example, "dvergrprops_table" gives
        /// "dvergr" and "wood_ledge" gives null.
        /// </summary>
        internal static string KindOf(string prefab)
        {
            if (string.IsNullOrEmpty(prefab)) { return null; }
            foreach (Kind kind in Kinds)
            {
                foreach (string start in kind.Starts)
                {
                    if (prefab.StartsWith(start, StringComparison.Ordinal)) { return kind.Id; }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search by exact id. A null or unknown id gives null, which is how FoundBy handles
        /// prefabs that have no kind.
        /// </summary>
        internal static Kind KindById(string id)
        {
            foreach (Kind kind in Kinds)
            {
                if (string.Equals(kind.Id, id, StringComparison.Ordinal)) { return kind; }
            }

            return null;
        }

        /// <summary>The kind found, when the piece stands in one of its kind's home biomes.</summary>
        internal static string FoundBy(string prefab, Heightmap.Biome biome)
        {
            // Example: "blackmarble_head01" found in Mistlands maps to marble, Home & Mistlands is
            // nonzero, so the result is "marble". The same piece in Plains ANDs to 0 and gives
            // null.
            Kind kind = KindById(KindOf(prefab));
            return kind != null && (kind.Home & biome) != 0 ? kind.Id : null;
        }

        /// <summary>A kind counts as known once its plan has been bought.</summary>
        internal static bool Bought(Player player, string kind)
        {
            return player != null && !string.IsNullOrEmpty(kind)
                && player.HaveUniqueKey(PlanKey + kind);
        }

        /// <summary>
        /// Whether this character has already found the piece, by its own name
        /// or by its kind.
        /// </summary>
        internal static bool Found(Player player, string prefab)
        {
            // Empty names and NoFinding pieces always count as found, so they are never hidden.
            if (string.IsNullOrEmpty(prefab) || NoFinding.Contains(prefab)) { return true; }

            // Brings Seen and FoundKinds up to date with this player's stored strings before they
            // are read.
            Load(player);
            if (Seen.Contains(prefab)) { return true; }

            string kind = KindOf(prefab);
            // A piece with a kind counts once its kind has been found in the world or its plan
            // bought. A piece with no kind counts only if its own name is in Seen.
            return kind != null && (FoundKinds.Contains(kind) || Bought(player, kind));
        }

        internal static bool Hidden(Piece piece)
        {
            // Only added pieces can be hidden, and only while NeedFinding is on. Every other piece
            // returns false.
            if (piece == null || NeedFinding == null || !NeedFinding.Value || !Added.ContainsKey(piece)) { return false; }
            // With no local player, Load clears the sets and Bought returns false, so every added
            // piece except the NoFinding ones is hidden.
            return !Found(Player.m_localPlayer, Utils.GetPrefabName(piece.gameObject));
        }

        /// <summary>Whether any enabled added piece of the kind is in the hammer.</summary>
        internal static bool KindInHammer(string kind)
        {
            // Lets Tick skip the found message for a kind whose added pieces are all disabled or
            // gone.
            foreach (Piece piece in Added.Keys)
            {
                if (piece == null || !piece.m_enabled) { continue; }
                if (string.Equals(KindOf(piece.gameObject.name), kind, StringComparison.Ordinal)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// One of the kit's own icons, for a plan: the exact piece's if it is
        /// there, else the first enabled piece of the kind.
        /// </summary>
        internal static Sprite IconOf(string prefab, string kind)
        {
            // Holds the icon of the first matching enabled piece met during enumeration. The
            // result is null when no enabled piece of the kind has an icon.
            Sprite fallback = null;
            foreach (Piece piece in Added.Keys)
            {
                if (piece == null || piece.m_icon == null || !piece.m_enabled) { continue; }
                if (!string.Equals(KindOf(piece.gameObject.name), kind, StringComparison.Ordinal)) { continue; }
                if (string.Equals(piece.gameObject.name, prefab, StringComparison.Ordinal)) { return piece.m_icon; }
                if (fallback == null) { fallback = piece.m_icon; }
            }

            return fallback;
        }

        /// <summary>
        /// Treats the player reference and the two exact stored strings as the cache identity. Any
        /// change, such as another character or data written elsewhere, rebuilds both sets from
        /// scratch.
        /// </summary>
        private static void Load(Player player)
        {
            string seen = null;
            string kinds = null;
            if (player != null && player.m_customData != null)
            {
                player.m_customData.TryGetValue(SeenKey, out seen);
                player.m_customData.TryGetValue(KindsKey, out kinds);
            }

            // Save writes the cached texts along with the stored data, so right after a save this
            // check matches and nothing is parsed again.
            if (player == _seenFor && string.Equals(seen, _seenText, StringComparison.Ordinal) && string.Equals(kinds, _kindsText, StringComparison.Ordinal)) { return; }

            _seenFor = player;
            _seenText = seen;
            _kindsText = kinds;
            Seen.Clear();
            FoundKinds.Clear();

            if (!string.IsNullOrEmpty(seen))
            {
                foreach (string name in seen.Split(','))
                {
                    // Empty segments, for example from ",," or a trailing comma, are skipped.
                    if (name.Length > 0) { Seen.Add(name); }
                }
            }

            if (!string.IsNullOrEmpty(kinds))
            {
                foreach (string kind in kinds.Split(','))
                {
                    // Ids that are not in Kinds are ignored when loading.
                    if (KindById(kind) != null) { FoundKinds.Add(kind); }
                }
            }
        }

        private static void Save(Player player)
        {
            // Writes a set only when it is not empty, so an empty set never overwrites stored
            // text. Example: FoundKinds {dvergr, marble} is stored as "dvergr,marble".
            if (player == null || player.m_customData == null) { return; }
            if (Seen.Count > 0) { player.m_customData[SeenKey] = _seenText = string.Join(",", Seen); }
            if (FoundKinds.Count > 0) { player.m_customData[KindsKey] = _kindsText = string.Join(",", FoundKinds); }
        }

        /// <summary>
        /// The hammer's list is rebuilt with the game's own refresh after a
        /// find; a failure is only logged.
        /// </summary>
        internal static void Learn(Player player)
        {
            // Refreshes the known recipes first and then the available pieces, so a piece unlocked
            // by a find shows up without reopening the hammer. A delegate that was not bound is
            // skipped by ?.Invoke.
            if (player == null) { return; }
            try
            {
                Know?.Invoke(player);
                Refresh?.Invoke(player);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogDebug("The hammer could not be refreshed after a find: " + ex.Message);
            }
        }

        /// <summary>
        /// Bound once, by method name, when the type is initialised. Learn tolerates a null result.
        /// </summary>
        internal static readonly Action<Player> Refresh =
            SafeAccess.Call<Action<Player>>(typeof(Player), "UpdateAvailablePiecesList");
        private static readonly Action<Player> Know =
            SafeAccess.Call<Action<Player>>(typeof(Player), "UpdateKnownRecipesList");
        private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> ByCategory =
            SafeAccess.FieldRef<PieceTable, List<List<Piece>>>("m_availablePiecesByCategory");

        /// <summary>
        /// Further recipe rows, in the same shape as More, for marble and Dvergr building pieces.
        /// </summary>
        private static readonly Entry[] Entries =
        {
            Make("blackmarble_2x2_enforced", Stonecutter, null, Marble, 4, Copper, 2),
            Make("blackmarble_2x2x1", Stonecutter, null, Marble, 6),
            Make("blackmarble_base_2", Stonecutter, null, Marble, 5),
            Make("blackmarble_column_3", Stonecutter, null, Marble, 6),
            Make("blackmarble_floor_large", Stonecutter, null, Marble, 16),
            Make("blackmarble_out_2", Stonecutter, null, Marble, 5),
            Make("blackmarble_slope_1x2", Stonecutter, null, Marble, 3),
            Make("blackmarble_slope_inverted_1x2", Stonecutter, null, Marble, 3),
            Make("blackmarble_stair_corner", Stonecutter, null, Marble, 4),
            Make("blackmarble_stair_corner_left", Stonecutter, null, Marble, 4),
            Make("blackmarble_head_big01", Stonecutter, null, Marble, 4),
            Make("blackmarble_head_big02", Stonecutter, null, Marble, 4),
            Make("blackmarble_head01", Stonecutter, null, Copper, 2),
            Make("blackmarble_head02", Stonecutter, null, Copper, 2),
            Make("blackmarble_tile_floor_1x1", Stonecutter, null, Marble, 1),
            Make("blackmarble_tile_floor_2x2", Stonecutter, null, Marble, 2),
            Make("blackmarble_tile_wall_1x1", Stonecutter, null, Marble, 1),
            Make("blackmarble_tile_wall_2x2", Stonecutter, null, Marble, 2),
            Make("blackmarble_tile_wall_2x4", Stonecutter, null, Marble, 4),
            Make("blackmarble_creep_4x1x1", Stonecutter, "feata_marble_creep_4x1x1", Marble, 8),
            Make("blackmarble_creep_4x2x1", Stonecutter, "feata_marble_creep_4x2x1", Marble, 12),
            Make("blackmarble_creep_slope_inverted_1x1x2", Stonecutter, "feata_marble_creep_slope_1x1x2", Marble, 2),
            Make("blackmarble_creep_slope_inverted_2x2x1", Stonecutter, "feata_marble_creep_slope_2x2x1", Marble, 4),
            Make("blackmarble_creep_stair", Stonecutter, "feata_marble_creep_stair", Marble, 8),
            Make("dvergrprops_wood_floor", BlackForge, "feata_dvergr_wood_floor", Yggdrasil, 2),
            Make("dvergrprops_wood_stair", BlackForge, "feata_dvergr_wood_stair", Yggdrasil, 4),
            Make("piece_dvergr_pole", BlackForge, null, Yggdrasil, 4, Copper, 2),
            Make("piece_dvergr_wood_wall", BlackForge, null, Yggdrasil, 20, Copper, 10),
            Make("piece_dvergr_wood_door", BlackForge, null, Yggdrasil, 8, Copper, 8),
        };

        /// <summary>Standing next to one of the kit's own pieces in a world counts as finding it.</summary>
        internal const float LookRadius = 30f;

        /// <summary>What this character has seen, for this run.</summary>
        private static readonly HashSet<string> Seen = new(StringComparer.Ordinal);
        /// <summary>The kinds this character has found.</summary>
        private static readonly HashSet<string> FoundKinds = new(StringComparer.Ordinal);
        /// <summary>
        /// Prefab names of the added pieces. They let WorldPiece and Take recognise an added piece
        /// that has no kind.
        /// </summary>
        private static readonly HashSet<string> AddedNames = new(StringComparer.Ordinal);
        private static readonly HashSet<string> Dropping = new(StringComparer.Ordinal);
        /// <summary>
        /// Player and stored texts that Seen and FoundKinds were last built from. Load compares
        /// against these, and Save updates the texts.
        /// </summary>
        private static Player _seenFor;
        private static string _seenText;
        private static string _kindsText;
        /// <summary>
        /// Time.time before which Tick will not look again.
        /// </summary>
        private static float _nextLook;
        /// <summary>
        /// -1 until the first look, when the layer mask is computed once.
        /// </summary>
        private static int _lookMask = -1;
        /// <summary>
        /// Shared hit buffer. When more than 512 colliders overlap, the extra ones are ignored for
        /// that look.
        /// </summary>
        private static readonly Collider[] Around = new Collider[512];

        /// <summary>
        /// Walks from the hit transform up through at most seven parents. The first transform whose
        /// prefab name is an added piece or has a kind decides the result: null if a player built
        /// it, otherwise its name. Names that match nothing are passed over on the way up.
        /// </summary>
        private static string WorldPiece(Transform at)
        {
            // The collider is on the piece or a child under it.
            for (int up = 0; at != null && up < 8; at = at.parent, up++)
            {
                string name = Utils.GetPrefabName(at.gameObject);
                if (!AddedNames.Contains(name) && KindOf(name) == null) { continue; }
                Piece piece = at.GetComponent<Piece>();
                // Pieces a player built never count, so building a piece is not a way to find it.
                if (piece != null && piece.IsPlacedByPlayer()) { return null; }
                ZNetView view = at.GetComponent<ZNetView>();
                // A nonzero creator in the network data also marks a player build, which covers
                // objects that have no Piece component.
                if (view != null && view.IsValid() && view.GetZDO().GetLong(ZDOVars.s_creator, 0L) != 0L) { return null; }
                return name;
            }

            return null;
        }

        /// <summary>
        /// Standing near a kit piece that the world placed, not a player,
        /// counts as finding it. Looks every three seconds while finding is
        /// needed.
        /// </summary>
        internal static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (player == null) { return; }

            // Runs on every call, even when the look is throttled, so the sets follow the current
            // character.
            Load(player);
            if (NeedFinding == null || !NeedFinding.Value || Added.Count == 0) { return; }
            // Looks at most once every three seconds of game time.
            if (Time.time < _nextLook) { return; }
            _nextLook = Time.time + 3f;

            // Layers the kit pieces' colliders can be on.
            if (_lookMask < 0) { _lookMask = LayerMask.GetMask("piece", "piece_nonsolid", "Default", "static_solid"); }
            int hits = Physics.OverlapSphereNonAlloc(player.transform.position, LookRadius, Around, _lookMask);
            WorldGenerator world = WorldGenerator.instance;
            List<string> kinds = new();
            List<string> names = new();
            for (int i = 0; i < hits; i++)
            {
                Collider hit = Around[i];
                if (hit == null) { continue; }
                string prefab = WorldPiece(hit.transform);
                if (prefab == null) { continue; }
                // Uses the biome at the hit position, or the player's own biome when there is no
                // WorldGenerator.
                Heightmap.Biome biome = world != null ? world.GetBiome(hit.transform.position) : player.GetCurrentBiome();
                // Take adds an entry to kinds or names only when it is new, so pieces already
                // found add nothing.
                Take(player, prefab, biome, kinds, names);
            }

            // When nothing new was found there is no save, no message and no refresh.
            if (kinds.Count == 0 && names.Count == 0) { return; }
            Save(player);

            foreach (string kind in kinds)
            {
                // One centre message per newly found kind, shown only when that kind has an
                // enabled piece in the hammer.
                if (KindInHammer(kind)) { player.Message(MessageHud.MessageType.Center, Loc.T("hidden_found_" + kind)); }
            }

            foreach (string name in names)
            {
                // Matches the added piece by its object name, and reports it only when it is
                // enabled.
                Piece added = Added.Keys.FirstOrDefault(p => p != null && p.gameObject.name == name);
                if (added != null && added.m_enabled)
                {
                    player.Message(MessageHud.MessageType.TopLeft, Loc.T("collectors_found_piece", Localization.instance.Localize(added.m_name)));
                }
            }

            // Refreshes the hammer only after something new was found and saved.
            Learn(player);
        }

        /// <summary>
        /// Marks a kind found when the piece stands in its home biome, or else
        /// an added piece of no kind by its own name.
        /// </summary>
        internal static bool Take(Player player, string prefab, Heightmap.Biome biome, List<string> kinds, List<string> names)
        {
            Load(player);
            // Example: a goblin_ piece in Plains gives "fuling". The same piece in Meadows gives
            // null here, and because KindOf is not null it also fails the name check below, so it
            // counts for nothing.
            string kind = FoundBy(prefab, biome);
            if (kind != null)
            {
                // Returns true only the first time a kind is added. A kind already known returns
                // false and is not added to kinds.
                if (FoundKinds.Add(kind))
                {
                    kinds?.Add(kind);
                    return true;
                }

                return false;
            }

            // Only added pieces that have no kind are tracked by name, and only the first sighting
            // returns true.
            if (KindOf(prefab) == null && AddedNames.Contains(prefab) && Seen.Add(prefab))
            {
                names?.Add(prefab);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Supports is -1 (leave as is), 0 (false) or 1 (true). A Health of 0 or less leaves health
        /// unchanged.
        /// </summary>
        private sealed class Build
        {
            public WearNTear.MaterialType Material;
            public int Supports;
            public float Health;
        }

        private sealed class Original
        {
            public string Name;
            public CraftingStation Station;
            public Piece.Requirement[] Resources;
            public Sprite Icon;
        }

        /// <summary>
        /// Recipe row. Station is a crafting station prefab name, Key may be null, and Items and
        /// Amounts are paired by index.
        /// </summary>
        private sealed class Entry
        {
            public string Prefab;
            public string Station;
            public string Key;
            public string[] Items;
            public int[] Amounts;
        }
    }
}
