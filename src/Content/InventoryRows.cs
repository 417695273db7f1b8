/*
 * Lays out the local player's inventory: the bag's own rows, then the bag rows that worn bags and
 * the backpack add, then the panel's reserved rows. Twice a second it works out the rows wanted;
 * when they change it grows or shrinks the inventory and moves the items: panel items follow their
 * cells to the new rows, and items left on rows that went away, or on panel cells that are no
 * longer enabled, go to a free place in the bag, or to the ground when the bag is full.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    // The rows of the player's inventory: bag, bag rows from worn bags, and the panel.
    internal static class InventoryRows
    {
        private static readonly AccessTools.FieldRef<Inventory, int> Height = AccessTools.FieldRefAccess<Inventory, int>("m_height");

        /// <summary>The inventory laid out, its own rows, and the bag and panel rows added to it.</summary>
        private static Inventory _inventory;
        private static int _base;
        private static int _bag;
        private static int _panel;
        private static float _next;

        // The first panel row of the inventory, or -1 when it has no panel rows.
        internal static int PanelStart(Inventory inventory)
        {
            if (inventory == null || inventory != _inventory || _panel == 0) return -1;
            return _base + _bag;
        }

        internal static void Tick()
        {
            if (Time.time < _next) return;
            _next = Time.time + 0.5f;
            Backpack.Keep();
            Player player = Player.m_localPlayer;
            if (player == null) return;
            Inventory inventory = player.GetInventory();
            if (inventory != _inventory)
            {
                _inventory = inventory;
                _base = inventory.GetHeight();
                _bag = 0;
                _panel = 0;
            }
            int bag = Mathf.Clamp(Backpack.Rows(player), 0, 3);
            int panel = EquipmentSlots.PanelOn ? EquipmentSlots.PanelRows : 0;
            Lay(player, inventory, bag, panel);
        }

        /// <summary>
        /// Sets the bag and panel rows and moves every item to where it belongs under them.
        /// </summary>
        private static void Lay(Player player, Inventory inventory, int bag, int panel)
        {
            int width = inventory.GetWidth();
            int oldStart = _panel > 0 ? _base + _bag : -1;
            // Where each panel cell's item is now, before the rows move.
            var inCells = new Dictionary<ItemDrop.ItemData, EquipmentSlots.Cell>();
            if (oldStart >= 0)
                foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
                {
                    if (cell.Row < 0) continue;
                    ItemDrop.ItemData item = inventory.GetItemAt(cell.X, oldStart + cell.Row);
                    if (item != null) inCells[item] = cell;
                }

            bool moved = bag != _bag || panel != _panel;
            _bag = bag;
            _panel = panel;
            int bagEnd = _base + _bag;
            int height = bagEnd + _panel;
            Height(inventory) = height;

            var taken = new bool[width, height];
            var loose = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                EquipmentSlots.Cell cell;
                if (inCells.TryGetValue(item, out cell))
                {
                    // A panel item stays in its cell while the cell is enabled.
                    if (_panel > 0 && EquipmentSlots.Enabled(cell)) Place(item, cell.X, bagEnd + cell.Row, taken, ref moved);
                    else loose.Add(item);
                }
                else if (item.m_gridPos.y < bagEnd && (oldStart < 0 || item.m_gridPos.y < oldStart)
                    && item.m_gridPos.x < width && !taken[item.m_gridPos.x, item.m_gridPos.y])
                    taken[item.m_gridPos.x, item.m_gridPos.y] = true;
                else loose.Add(item);
            }
            // Items off their place: panel items whose cell went, or items on rows that went.
            foreach (ItemDrop.ItemData item in loose)
            {
                if (inCells.ContainsKey(item) || item.m_gridPos.y >= bagEnd || item.m_gridPos.x >= width
                    || taken[item.m_gridPos.x, item.m_gridPos.y])
                {
                    moved = true;
                    if (!Free(item, width, bagEnd, taken)) Drop(player, inventory, item);
                }
                else taken[item.m_gridPos.x, item.m_gridPos.y] = true;
            }
            if (moved) inventory.Changed();
        }

        private static void Place(ItemDrop.ItemData item, int x, int y, bool[,] taken, ref bool moved)
        {
            if (item.m_gridPos.x != x || item.m_gridPos.y != y) moved = true;
            item.m_gridPos = new Vector2i(x, y);
            taken[x, y] = true;
        }

        /// <summary>The first free place in the bag rows; false when the bag is full.</summary>
        private static bool Free(ItemDrop.ItemData item, int width, int bagEnd, bool[,] taken)
        {
            for (int y = 0; y < bagEnd; y++)
                for (int x = 0; x < width; x++)
                    if (!taken[x, y])
                    {
                        taken[x, y] = true;
                        item.m_gridPos = new Vector2i(x, y);
                        return true;
                    }
            return false;
        }

        private static void Drop(Player player, Inventory inventory, ItemDrop.ItemData item)
        {
            if (item.m_equipped) player.UnequipItem(item, false);
            inventory.RemoveItem(item);
            ItemDrop.DropItem(item, item.m_stack, player.transform.position + player.transform.forward + Vector3.up, Quaternion.identity);
        }
    }
}
