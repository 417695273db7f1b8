/*
 * Lets other mods read and fill the extra equipment, food, ammo, misc and quick-use slots through
 * string ids. Each id is built from a cell's kind, plus a number starting at 1 for numbered kinds.
 * Every call looks up the local player and returns null, false, zero or an empty list unless
 * IsActive holds, meaning the slot feature's API flag is on and the player's inventory has a
 * reserved area. Cells are found by scanning EquipmentSlots.Cells and matching ids. Filling a slot
 * goes through EquipmentSlots.QolPut.
 */
using System.Collections.Generic;
using CysaRa.Content;

namespace CysaRa
{
    public static class SlotsApi
    {
        /// <summary>
        /// Constants a caller can compare against to see which set of members it can rely on.
        /// </summary>
        public const int Version = 1;
        public const int AddonVersion = 1;

        public static bool IsActive()
        {
            if (!QolSlots.ApiOn)
                return false;
            Player player = Player.m_localPlayer;
            // A negative ReservedFrom result is treated as "no reserved area in this inventory".
            return player != null && EquipmentSlots.ReservedFrom(player.GetInventory()) >= 0;
        }

        public static int GetBagRows()
        {
            Player player = Player.m_localPlayer;
            Inventory inventory = player != null ? player.GetInventory() : null;
            if (inventory == null)
                return 0;
            int reserved = EquipmentSlots.ReservedFrom(inventory);
            // With no reserved area, every inventory row counts as bag. For example, a
            // ReservedFrom result of 4 gives 4 bag rows.
            return reserved >= 0 ? reserved : inventory.GetHeight();
        }

        public static string[] GetSlotIds()
        {
            var ids = new List<string>();
            foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
            {
                // IsActive is checked again for each cell, so the array is empty whenever the
                // feature is off.
                if (IsActive() && EquipmentSlots.Enabled(cell))
                    ids.Add(IdOf(cell));
            }
            return ids.ToArray();
        }

        public static bool IsInSlot(ItemDrop.ItemData item)
        {
            return GetSlotId(item) != null;
        }

        public static string GetSlotId(ItemDrop.ItemData item)
        {
            if (item == null || !IsActive())
                return null;
            foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
            {
                // Matching is by reference, so a different ItemData with the same contents is not
                // found.
                if (ReferenceEquals(EquipmentSlots.ItemIn(cell), item))
                    return IdOf(cell);
            }
            return null;
        }

        public static ItemDrop.ItemData GetItem(string slotId)
        {
            EquipmentSlots.Cell cell = CellOf(slotId);
            return cell != null && IsActive() ? EquipmentSlots.ItemIn(cell) : null;
        }

        public static bool IsOpen(string slotId)
        {
            EquipmentSlots.Cell cell = CellOf(slotId);
            return cell != null && IsActive() && EquipmentSlots.Enabled(cell);
        }

        public static bool IsLocked(string slotId)
        {
            EquipmentSlots.Cell cell = CellOf(slotId);
            return cell != null && IsActive() && EquipmentSlots.Locked(cell);
        }

        public static List<ItemDrop.ItemData> GetQuickItems()
        {
            return Items(EquipmentSlots.Kind.Quick);
        }

        public static List<ItemDrop.ItemData> GetFoodItems()
        {
            return Items(EquipmentSlots.Kind.Food);
        }

        public static List<ItemDrop.ItemData> GetAmmoItems()
        {
            return Items(EquipmentSlots.Kind.Ammo);
        }

        public static List<ItemDrop.ItemData> GetMiscItems()
        {
            return Items(EquipmentSlots.Kind.Misc);
        }

        public static ItemDrop.ItemData GetSecondUtility()
        {
            return IsActive() ? SideUtility.Worn : null;
        }

        public static bool UseQuickSlot(int index)
        {
            Player player = Player.m_localPlayer;
            return player != null && IsActive() && EquipmentSlots.Use(player, EquipmentSlots.Kind.Quick, index);
        }

        public static int EatFromFoodSlots()
        {
            Player player = Player.m_localPlayer;
            return player != null && IsActive() ? EquipmentSlots.EatFoodSlots(player) : 0;
        }

        /// <summary>
        /// The list has one entry per enabled cell of the kind, in Cells order, and an empty cell
        /// adds null. Callers therefore get slot positions, not only the filled ones.
        /// </summary>
        private static List<ItemDrop.ItemData> Items(EquipmentSlots.Kind kind)
        {
            var items = new List<ItemDrop.ItemData>();
            if (!IsActive())
                return items;
            foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
            {
                if (cell.Kind == kind && EquipmentSlots.Enabled(cell))
                    items.Add(EquipmentSlots.ItemIn(cell));
            }
            return items;
        }

        internal static string IdOf(EquipmentSlots.Cell cell)
        {
            // For example, a Quick cell with Index 0 gives "quick1", while a kind outside the
            // numbered five gives just its lowercase name.
            string kind = cell.Kind.ToString().ToLowerInvariant();
            if (cell.Kind == EquipmentSlots.Kind.Utility || cell.Kind == EquipmentSlots.Kind.Quick
                || cell.Kind == EquipmentSlots.Kind.Food || cell.Kind == EquipmentSlots.Kind.Ammo
                || cell.Kind == EquipmentSlots.Kind.Misc)
                return kind + (cell.Index + 1);
            return kind;
        }

        private static EquipmentSlots.Cell CellOf(string slotId)
        {
            if (string.IsNullOrEmpty(slotId))
                return null;
            foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
            {
                // The input is trimmed and lowercased, so " Quick1 " finds the same cell as
                // "quick1". The first cell that matches wins.
                if (string.Equals(IdOf(cell), slotId.Trim().ToLowerInvariant(), System.StringComparison.Ordinal))
                    return cell;
            }
            return null;
        }

        public static bool IsAddon
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The cell must be enabled and must accept the item. Quick, food, ammo and misc cells must
        /// also be empty, while other kinds, Utility included, may already hold an item.
        /// </summary>
        public static bool CanPut(string slotId, ItemDrop.ItemData item)
        {
            EquipmentSlots.Cell cell = CellFor(slotId);
            return cell != null && IsActive() && EquipmentSlots.Enabled(cell)
                && EquipmentSlots.Fits(cell, item)
                && (EquipmentSlots.ItemIn(cell) == null
                    || !(cell.Kind == EquipmentSlots.Kind.Quick || cell.Kind == EquipmentSlots.Kind.Food
                        || cell.Kind == EquipmentSlots.Kind.Ammo || cell.Kind == EquipmentSlots.Kind.Misc));
        }

        public static bool PutItem(string slotId, ItemDrop.ItemData item)
        {
            EquipmentSlots.Cell cell = CellFor(slotId);
            Player player = Player.m_localPlayer;
            return cell != null && player != null && IsActive() && EquipmentSlots.QolPut(player, cell, item);
        }

        /// <summary>
        /// QolFreeCell picks the cell. The id is returned only if QolPut also succeeds, so a failed
        /// placement gives null instead of an id.
        /// </summary>
        public static string AddItem(ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            if (player == null || item == null || !IsActive())
                return null;
            EquipmentSlots.Cell cell = EquipmentSlots.QolFreeCell(player, item);
            if (cell == null || !EquipmentSlots.QolPut(player, cell, item))
                return null;
            return IdOf(cell);
        }

        /// <summary>
        /// Counts enabled quick cells, empty ones included, because GetQuickItems adds null for an
        /// empty cell.
        /// </summary>
        public static int GetQuickSlotCount()
        {
            return GetQuickItems().Count;
        }

        public static void RegisterBag(string prefabName, int rows)
        {
            QolSlots.TagBag(prefabName, rows);
        }

        public static bool IsBag(ItemDrop.ItemData item)
        {
            // Only items whose prefab was tagged with more than zero rows count as bags.
            return item != null && QolSlots.TaggedRows(item) > 0;
        }

        internal static EquipmentSlots.Cell CellFor(string slotId)
        {
            return CellOf(slotId);
        }
    }
}
