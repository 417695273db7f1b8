// Stand-in for the game's Trader: a merchant and the goods (TradeItem) it sells; a good waits for
// its required global key.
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
}
