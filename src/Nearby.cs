/*
 * Finds the chests around a spot for crafting and storing. The world's chests are gathered once
 * per frame into a reused list, so many lookups in one frame cost one scan; each lookup then keeps
 * the chests within range in a second reused list. Crafting lookups pass that list through the
 * chest rules: first the chests crafting may use at all, then the chests it may take this item from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa
{
    // The chests near a spot, and a chest's network view.
    internal static class Nearby
    {
        private static readonly List<Container> All = new List<Container>();
        private static readonly List<Container> Near = new List<Container>();
        private static int _frame = -1;

        // The network view of the chest: on the chest's own object or on the piece above it.
        internal static ZNetView ViewOf(Container chest)
        {
            if (chest == null) return null;
            return chest.GetComponent<ZNetView>() ?? chest.GetComponentInParent<ZNetView>();
        }

        // The chests within range of the spot, nearest first. The list is reused by the next call.
        internal static List<Container> Chests(Vector3 at, float range)
        {
            int frame = Time.frameCount;
            if (frame != _frame)
            {
                _frame = frame;
                All.Clear();
                All.AddRange(Object.FindObjectsOfType<Container>());
            }
            Near.Clear();
            float most = range * range;
            foreach (Container chest in All)
                if (chest != null && (chest.transform.position - at).sqrMagnitude <= most) Near.Add(chest);
            Near.Sort((a, b) => (a.transform.position - at).sqrMagnitude.CompareTo((b.transform.position - at).sqrMagnitude));
            return Near;
        }

        // The chests crafting may use around the spot.
        internal static List<Container> ForCrafting(Vector3 at, float range)
        {
            return QolChestRules.Apply(Chests(at, range));
        }

        // The chests crafting may take this item from around the spot.
        internal static List<Container> ForCraftingItem(Vector3 at, float range, string sharedName)
        {
            return QolChestRules.ForItem(ForCrafting(at, range), sharedName);
        }
    }
}
