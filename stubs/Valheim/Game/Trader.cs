// Stand-in for the game's Trader: a merchant and the goods (TradeItem) it sells; a good waits for
// its required global key. BuyItem is the store window's purchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trader : MonoBehaviour
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
        public bool m_levelUpEffect;
        public EffectList m_buyPlayerEffects = new EffectList();
        public string m_name = "";
        public string m_tooltip = "";
        public Sprite m_icon;
        public string m_buyKey = "";
        public string m_incrementKey = "";
        public int m_incrementAmount;
    }

    public string m_name = "Trader";
    public List<TradeItem> m_items = new List<TradeItem>();

    // The goods on offer now: those with no key, or whose key the world has.
    public List<TradeItem> GetAvailableItems()
    {
        List<TradeItem> list = new List<TradeItem>();
        foreach (TradeItem item in m_items)
        {
            if (string.IsNullOrEmpty(item.m_requiredGlobalKey) || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(item.m_requiredGlobalKey)))
                list.Add(item);
        }
        return list;
    }

    // A purchase, as the store window does it: the price in coins leaves the player's inventory,
    // the good (or the key it stands for) is the player's. False when the coins are short or the
    // good does not fit.
    public bool BuyItem(Player player, TradeItem item)
    {
        Inventory inventory = player.GetInventory();
        GameObject coins = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab("Coins") : null;
        string coin = coins != null ? coins.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : "$item_coins";
        if (inventory.CountItems(coin) < item.m_price) return false;
        if (item.m_prefab != null && inventory.AddItem(item.m_prefab.gameObject.name, item.m_stack, 1, 0, 0L, "") == null) return false;
        if (!string.IsNullOrEmpty(item.m_buyKey)) player.AddUniqueKey(item.m_buyKey);
        if (!string.IsNullOrEmpty(item.m_incrementKey))
        {
            string had;
            int count;
            player.m_customData.TryGetValue(item.m_incrementKey, out had);
            int.TryParse(had, out count);
            player.m_customData[item.m_incrementKey] = (count + item.m_incrementAmount).ToString();
        }
        inventory.RemoveItem(coin, item.m_price);
        return true;
    }
}
