/*
 * Chests collect items on the ground: every few seconds, each item lying within the set range of
 * a chest goes into the nearest chest that has room for it, takes it by the chest store rules and,
 * with only held items on, already holds that item. Private chests and chests someone has open are
 * passed by. Only items this game owns are moved, so two players never take the same item.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa
{
    // Chests that take what lies on the ground around them.
    internal static class GroundStore
    {
        private static float _next;
        private static readonly List<ItemDrop> Lying = new List<ItemDrop>();

        private static bool On => Plugin.GroundCollectEnabled != null && Plugin.GroundCollectEnabled.Value;
        private static float Range => Plugin.GroundCollectRange != null ? Plugin.GroundCollectRange.Value : 5f;
        private static bool OnlyHeld => Plugin.GroundCollectOnlyHeld != null && Plugin.GroundCollectOnlyHeld.Value;
        private static float Delay => Plugin.GroundCollectDelay != null ? Mathf.Max(0.5f, Plugin.GroundCollectDelay.Value) : 2f;

        // The chest that takes this item lying at the spot, or null when none in range does.
        internal static Container ChestFor(ItemDrop drop, Vector3 at, float range, bool onlyHeld)
        {
            if (drop == null || drop.m_itemData == null) return null;
            ItemDrop.ItemData item = drop.m_itemData;
            foreach (Container chest in Nearby.Chests(at, range))
            {
                Inventory inventory = chest.GetInventory();
                if (inventory == null || chest.IsInUse() || chest.m_privacy == Container.PrivacySetting.Private) continue;
                if (onlyHeld && inventory.CountItems(item.m_shared.m_name) == 0) continue;
                if (!inventory.CanAddItem(item)) continue;
                if (QolChestRules.Refuses(chest, item, true)) continue;
                return chest;
            }
            return null;
        }

        // Moves the items lying near chests into them, every few seconds while the setting is on.
        internal static void Tick()
        {
            if (!On || Time.time < _next) return;
            _next = Time.time + Delay;
            Lying.Clear();
            Lying.AddRange(ItemDrop.GetInstances());
            foreach (ItemDrop drop in Lying)
            {
                if (drop == null) continue;
                ZNetView view = drop.GetComponent<ZNetView>();
                if (view != null && view.IsValid() && !view.IsOwner()) continue;
                Container chest = ChestFor(drop, drop.transform.position, Range, OnlyHeld);
                if (chest == null || !chest.GetInventory().AddItem(drop.m_itemData)) continue;
                if (view != null && view.IsValid() && ZNetScene.instance != null) ZNetScene.instance.Destroy(drop.gameObject);
                else Object.Destroy(drop.gameObject);
            }
        }
    }
}
