/*
 * Says whether an item is wanted by a list of item words, as the chest rules write them, and
 * whether a chest takes an item put away from the player's pockets. A word is an item's name as
 * the game shows it, its prefab name, its name token, or a kind word such as Food, Meads, Seeds,
 * Trophies or Valuables. Items are found in the item database by their shared name.
 */
using System;
using System.Collections.Generic;

namespace CysaRa
{
    // Which items a list of words names, and which chests take what from the pockets.
    internal static class StorageRoutes
    {
        /// <summary>
        /// Coins and the small treasures the game sells to the trader.
        /// </summary>
        private static readonly string[] Valuables =
            { "Coins", "Ruby", "Amber", "AmberPearl", "SilverNecklace" };

        /// <summary>
        /// The item database the lookup below was built from; a new database rebuilds it.
        /// </summary>
        private static ObjectDB _db;
        private static readonly Dictionary<string, ItemDrop> ByShared = new Dictionary<string, ItemDrop>(StringComparer.Ordinal);

        // Whether any word of the list names this item. The words arrive lowercased.
        internal static bool ListWants(string[] list, string sharedName)
        {
            if (list == null || list.Length == 0 || string.IsNullOrEmpty(sharedName)) return false;
            ItemDrop drop = Find(sharedName);
            string token = sharedName.ToLowerInvariant();
            string shown = Localization.instance != null ? Localization.instance.Localize(sharedName).ToLowerInvariant() : token;
            string prefab = drop != null ? drop.gameObject.name.ToLowerInvariant() : null;
            foreach (string word in list)
            {
                if (word == token || word == shown || word == prefab) return true;
                if (drop != null && IsKind(word, drop)) return true;
            }
            return false;
        }

        // Whether the chest takes this item when quick-stack or a put-away path stores it from the
        // player's pockets.
        internal static bool Fits(Container chest, ItemDrop.ItemData item)
        {
            return chest != null && item != null && !QolChestRules.Refuses(chest, item, false);
        }

        /// <summary>
        /// The item prefab with this shared name, or null when the database does not have it.
        /// </summary>
        private static ItemDrop Find(string sharedName)
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null) return null;
            if (db != _db)
            {
                _db = db;
                ByShared.Clear();
                foreach (UnityEngine.GameObject prefab in db.m_items)
                {
                    ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    if (drop != null && drop.m_itemData.m_shared != null && !ByShared.ContainsKey(drop.m_itemData.m_shared.m_name))
                        ByShared[drop.m_itemData.m_shared.m_name] = drop;
                }
            }
            ItemDrop found;
            return ByShared.TryGetValue(sharedName, out found) ? found : null;
        }

        /// <summary>
        /// The kind words: food is anything eaten for health or stamina, meads are drunk for an
        /// effect alone, seeds are planted, trophies and valuables are what their names say.
        /// </summary>
        private static bool IsKind(string word, ItemDrop drop)
        {
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            string name = drop.gameObject.name;
            switch (word)
            {
                case "food":
                    return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && (shared.m_food > 0f || shared.m_foodStamina > 0f);
                case "meads":
                    return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && shared.m_food <= 0f
                        && shared.m_foodStamina <= 0f && shared.m_consumeStatusEffect != null;
                case "seeds":
                    return name.EndsWith("Seeds", StringComparison.Ordinal) || Array.IndexOf(Content.TreeSeeds.Seeds, name) >= 0;
                case "trophies":
                    return shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
                case "valuables":
                    return Array.IndexOf(Valuables, name) >= 0;
            }
            return false;
        }
    }
}
