/*
 * The equipment and quick slot panel. Its cells are the worn pieces (helmet, chest, legs, cape and
 * utility), which show what the character wears, and the grid cells (the backpack slot, quick,
 * food, ammo and misc), which are places in the player's own inventory, in rows that InventoryRows
 * reserves below the bag. A cell is enabled while the panel is on and the settings give it: as
 * many quick slots as Quick slots asks (two more with Two more quick slots), Food slots food cells,
 * the ammo cell with Ammo slot and the backpack slot with Backpack. Putting an item in a worn cell
 * equips it; putting it in a grid cell moves it to that place.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    // The cells of the panel, what fits in them and what they hold.
    internal static class EquipmentSlots
    {
        internal enum Kind { Helmet, Chest, Legs, Cape, Utility, Quick, Food, Ammo, Misc }

        internal sealed class Cell
        {
            internal Kind Kind;
            /// <summary>Zero based number among the cells of its kind.</summary>
            internal int Index;
            /// <summary>Column and row in the reserved rows; Row is -1 for a worn cell.</summary>
            internal int X;
            internal int Row = -1;
        }

        /// <summary>Rows the panel reserves below the bag: the quick row and the food, ammo and misc row.</summary>
        internal const int PanelRows = 2;
        internal const int MostQuick = 8;
        internal const int MostFood = 3;

        internal static PlayerOption<int> QuickSlots;
        internal static ConfigEntry<KeyboardShortcut> Quick7Key;
        internal static ConfigEntry<KeyboardShortcut> Quick8Key;

        internal static readonly List<Cell> Cells = MakeCells();

        private static List<Cell> MakeCells()
        {
            var cells = new List<Cell>
            {
                new Cell { Kind = Kind.Helmet }, new Cell { Kind = Kind.Chest }, new Cell { Kind = Kind.Legs },
                new Cell { Kind = Kind.Cape }, new Cell { Kind = Kind.Utility },
                // The backpack slot: a second utility item, worn from the panel.
                new Cell { Kind = Kind.Utility, Index = 1, X = 7, Row = 1 },
            };
            for (int i = 0; i < MostQuick; i++) cells.Add(new Cell { Kind = Kind.Quick, Index = i, X = i, Row = 0 });
            for (int i = 0; i < MostFood; i++) cells.Add(new Cell { Kind = Kind.Food, Index = i, X = i, Row = 1 });
            cells.Add(new Cell { Kind = Kind.Ammo, X = 3, Row = 1 });
            cells.Add(new Cell { Kind = Kind.Misc, X = 4, Row = 1 });
            cells.Add(new Cell { Kind = Kind.Misc, Index = 1, X = 5, Row = 1 });
            return cells;
        }

        // The panel is on when the server allows it and the player wants it.
        internal static bool PanelOn
        {
            get
            {
                return Plugin.EquipmentAndQuickSlotsAllowed != null && Plugin.EquipmentAndQuickSlotsAllowed.Value
                    && Plugin.EquipmentAndQuickSlots != null && Plugin.EquipmentAndQuickSlots.Value;
            }
        }

        /// <summary>Quick cells shown: Quick slots, two more with Two more quick slots, at most 8.</summary>
        internal static int QuickCount
        {
            get { return Mathf.Clamp(QolSlots.QuickCount(QuickSlots != null ? QuickSlots.Value : 0), 0, MostQuick); }
        }

        internal static bool Enabled(Cell cell)
        {
            if (cell == null || !PanelOn) return false;
            switch (cell.Kind)
            {
                case Kind.Quick: return cell.Index < QuickCount;
                case Kind.Food: return cell.Index < Mathf.Clamp(Plugin.FoodSlots != null ? Plugin.FoodSlots.Value : 0, 0, MostFood);
                case Kind.Ammo: return Plugin.AmmoSlot != null && Plugin.AmmoSlot.Value;
                case Kind.Utility: return cell.Index == 0 || Backpack.On;
                default: return true;
            }
        }

        // A grid cell is locked while its row is not laid out in the player's inventory yet.
        internal static bool Locked(Cell cell)
        {
            Player player = Player.m_localPlayer;
            return cell != null && cell.Row >= 0 && Enabled(cell)
                && (player == null || ReservedFrom(player.GetInventory()) < 0);
        }

        // The first reserved row of the inventory, or -1 when it has none.
        internal static int ReservedFrom(Inventory inventory)
        {
            return PanelOn ? InventoryRows.PanelStart(inventory) : -1;
        }

        // What the cell holds: the worn piece, or the item at the cell's place.
        internal static ItemDrop.ItemData ItemIn(Cell cell)
        {
            Player player = Player.m_localPlayer;
            if (cell == null || player == null) return null;
            Inventory inventory = player.GetInventory();
            if (cell.Row < 0)
            {
                ItemDrop.ItemData.ItemType type = WornType(cell.Kind);
                foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                    if (item.m_equipped && item.m_shared.m_itemType == type && !InPanel(inventory, item)) return item;
                return null;
            }
            int start = ReservedFrom(inventory);
            return start < 0 ? null : inventory.GetItemAt(cell.X, start + cell.Row);
        }

        /// <summary>Whether the item lies in the reserved rows.</summary>
        private static bool InPanel(Inventory inventory, ItemDrop.ItemData item)
        {
            int start = ReservedFrom(inventory);
            return start >= 0 && item.m_gridPos.y >= start;
        }

        private static ItemDrop.ItemData.ItemType WornType(Kind kind)
        {
            switch (kind)
            {
                case Kind.Helmet: return ItemDrop.ItemData.ItemType.Helmet;
                case Kind.Chest: return ItemDrop.ItemData.ItemType.Chest;
                case Kind.Legs: return ItemDrop.ItemData.ItemType.Legs;
                case Kind.Cape: return ItemDrop.ItemData.ItemType.Shoulder;
                default: return ItemDrop.ItemData.ItemType.Utility;
            }
        }

        // Whether the item may go in the cell.
        internal static bool Fits(Cell cell, ItemDrop.ItemData item)
        {
            if (cell == null || item == null || item.m_shared == null) return false;
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            switch (cell.Kind)
            {
                case Kind.Quick:
                    return (Plugin.QuickSlotsAnyItem != null && Plugin.QuickSlotsAnyItem.Value)
                        || type == ItemDrop.ItemData.ItemType.Consumable || item.IsEquipable();
                case Kind.Food:
                    return type == ItemDrop.ItemData.ItemType.Consumable && (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f);
                case Kind.Ammo:
                    return type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable;
                case Kind.Misc:
                    return true;
                default:
                    return type == WornType(cell.Kind);
            }
        }

        // The key of a quick cell: quick slots 7 and 8 have their own.
        internal static ConfigEntry<KeyboardShortcut> KeyFor(Kind kind, int index)
        {
            if (kind != Kind.Quick) return null;
            return index == 6 ? Quick7Key : index == 7 ? Quick8Key : null;
        }

        // The first enabled, empty cell the item fits, the cells of its own kind before the quick
        // and misc cells.
        internal static Cell QolFreeCell(Player player, ItemDrop.ItemData item)
        {
            if (player == null || item == null || ReservedFrom(player.GetInventory()) < 0) return null;
            Cell quick = null, misc = null;
            foreach (Cell cell in Cells)
            {
                if (!Enabled(cell) || !Fits(cell, item) || ItemIn(cell) != null) continue;
                if (cell.Kind == Kind.Quick) { quick = quick ?? cell; continue; }
                if (cell.Kind == Kind.Misc) { misc = misc ?? cell; continue; }
                return cell;
            }
            return quick ?? misc;
        }

        // Puts the item in the cell: a worn cell equips it, a grid cell moves it there. An item
        // that is not in the inventory yet is added.
        internal static bool QolPut(Player player, Cell cell, ItemDrop.ItemData item)
        {
            if (player == null || !Enabled(cell) || !Fits(cell, item)) return false;
            Inventory inventory = player.GetInventory();
            int start = ReservedFrom(inventory);
            if (start < 0) return false;
            if (cell.Row < 0)
            {
                if (!inventory.ContainsItem(item) && !inventory.AddItem(item)) return false;
                if (InPanel(inventory, item)) return false;
                player.EquipItem(item, true);
                return item.m_equipped;
            }
            ItemDrop.ItemData there = inventory.GetItemAt(cell.X, start + cell.Row);
            if (there == item) return true;
            if (there != null) return false;
            if (inventory.ContainsItem(item))
            {
                item.m_gridPos = new Vector2i(cell.X, start + cell.Row);
                inventory.Changed();
                return true;
            }
            return inventory.AddItem(item, item.m_stack, cell.X, start + cell.Row);
        }

        // Uses what is in the cell, the game's own way for that item.
        internal static bool Use(Player player, Kind kind, int index)
        {
            if (player == null) return false;
            foreach (Cell cell in Cells)
            {
                if (cell.Kind != kind || cell.Index != index) continue;
                ItemDrop.ItemData item = Enabled(cell) ? ItemIn(cell) : null;
                if (item == null) return false;
                player.UseItem(player.GetInventory(), item, true);
                return true;
            }
            return false;
        }

        // Eats from the food cells what the character can eat now; the number eaten.
        internal static int EatFoodSlots(Player player)
        {
            if (player == null) return 0;
            int eaten = 0;
            foreach (Cell cell in Cells)
            {
                if (cell.Kind != Kind.Food || !Enabled(cell)) continue;
                ItemDrop.ItemData food = ItemIn(cell);
                if (food == null || !player.CanEat(food, false)) continue;
                player.UseItem(player.GetInventory(), food, true);
                eaten++;
            }
            return eaten;
        }
    }

    // New items land in the bag, never in the panel's reserved rows.
    [HarmonyPatch]
    internal static class EquipmentSlotPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
        private static void BagFirst(Inventory __instance, bool topFirst, ref Vector2i __result)
        {
            int start = EquipmentSlots.ReservedFrom(__instance);
            if (start < 0 || __result.y < start) return;
            __result = new Vector2i(-1, -1);
            int width = __instance.GetWidth();
            for (int row = 0; row < start; row++)
            {
                int y = topFirst ? row : start - 1 - row;
                for (int x = 0; x < width; x++)
                    if (__instance.GetItemAt(x, y) == null) { __result = new Vector2i(x, y); return; }
            }
        }
    }
}
