/*
 * The plain backpack and the bag rows that worn bags add. Register makes the MP_Backpack item, a
 * utility item cloned from the strength belt, and its recipe: fourteen requirement places matched
 * by position to QolSlots' pack parts, of which only the early hides cost anything, at a level two
 * workbench. QolSlots puts the item and recipe into the running game once the prefabs exist; Keep
 * asks it to while Backpack is on, and Apply switches the recipe with the setting. Rows counts the
 * bag rows of what the character wears in the utility slot and the backpack slot.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // The plain backpack and the rows bags add to the bag.
    internal static class Backpack
    {
        internal const string Prefab = "MP_Backpack";
        /// <summary>Bag rows the plain backpack adds.</summary>
        internal const int PackRows = 2;
        /// <summary>What the first three pack parts cost; the other places cost nothing.</summary>
        private static readonly int[] Costs = { 10, 4, 2 };

        internal static Synced<bool> Enabled;
        internal static bool On { get { return Enabled != null && Enabled.Value; } }

        // The recipes of the plain backpack.
        internal static readonly List<Recipe> Made = new List<Recipe>();

        private static bool _applied;

        // Makes the item and its recipe, once.
        internal static void Register()
        {
            if (PrefabManager.Instance.GetPrefab(Prefab) != null) return;
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(Prefab, "BeltStrength");
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "Backpack";
            drop.m_itemData.m_shared.m_description = "A plain backpack that adds bag rows while you wear it.";
            drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            drop.m_itemData.m_dropPrefab = prefab;
            PrefabManager.Instance.AddPrefab(prefab);

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + Prefab;
            recipe.m_amount = 1;
            recipe.m_minStationLevel = 2;
            // Empty places are filled from the pack parts when the recipe goes into the game.
            var parts = new Piece.Requirement[14];
            for (int i = 0; i < parts.Length; i++)
                parts[i] = new Piece.Requirement { m_amount = i < Costs.Length ? Costs[i] : 0, m_recover = true };
            recipe.m_resources = parts;
            Made.Add(recipe);
        }

        // The recipe is on while Backpack is.
        internal static void Apply()
        {
            foreach (Recipe recipe in Made) if (recipe != null) recipe.m_enabled = On;
            _applied = On;
        }

        // Puts the backpack into the game while Backpack is on and it is not there yet, and follows
        // the setting.
        internal static void Keep()
        {
            if (On && (!_applied || ObjectDB.instance == null || ObjectDB.instance.GetItemPrefab(Prefab) == null)) QolSlots.MakeBackpackLate();
            else if (!On && _applied) Apply();
        }

        // The bag rows that the worn bags add: the plain backpack, and items tagged as bags.
        internal static int Rows(Player player)
        {
            if (!On || player == null) return 0;
            int rows = 0;
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
                if (item.m_equipped && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility) rows += RowsOf(item);
            ItemDrop.ItemData side = SideUtility.Worn;
            if (side != null && !side.m_equipped) rows += RowsOf(side);
            return Math.Min(3, rows);
        }

        private static int RowsOf(ItemDrop.ItemData item)
        {
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == Prefab) return PackRows;
            return QolSlots.TaggedRows(item);
        }
    }
}
