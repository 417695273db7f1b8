/*
 * The supporter legendaries: the setting its binder assigns, and which legend an item is. An item
 * is a legend when its prefab is one of LegendLibrary's, or, known only by its shared data, when it
 * shares the data of such a prefab in the game's item list. ModelOf takes a model out of a bundle.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class SupporterLegendaries
    {
        internal static ConfigEntry<bool> Upgraded;

        internal static Legend Of(ItemDrop.ItemData item)
        {
            if (item == null) return null;
            return item.m_dropPrefab != null ? LegendLibrary.ByPrefab(item.m_dropPrefab.name) : Of(item.m_shared);
        }

        internal static Legend Of(ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null || ObjectDB.instance == null) return null;
            foreach (Legend legend in LegendLibrary.All)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(legend.Prefab);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop != null && drop.m_itemData.m_shared == shared) return legend;
            }
            return null;
        }

        internal static bool Is(ItemDrop.ItemData item)
        {
            return Of(item) != null;
        }

        // The named model in the bundle, or null when either is missing.
        internal static GameObject ModelOf(string bundle, string name)
        {
            if (!Bundles.Present(bundle)) return null;
            AssetBundle opened = Bundles.Open(bundle);
            return opened != null ? opened.LoadAsset<GameObject>(name) : null;
        }
    }
}
