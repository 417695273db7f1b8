/*
 * What crafting may draw from the chests around a spot: the chests Nearby gives for that item,
 * with the chest rules applied, counted or taken from nearest first. Items are known by their
 * shared name.
 */
using UnityEngine;

namespace CysaRa
{
    internal static class CraftReserve
    {
        /// <summary>
        /// How many of the item, of that quality (-1 for any), crafting may take within range.
        /// </summary>
        internal static int Count(Vector3 at, float range, string sharedName, int quality)
        {
            var total = 0;
            foreach (var chest in Nearby.ForCraftingItem(at, range, sharedName))
            {
                total += chest.GetInventory().CountItems(sharedName, quality);
            }
            return total;
        }

        /// <summary>
        /// Takes up to amount of the item from the chests crafting may use, nearest first; how
        /// many it took.
        /// </summary>
        internal static int Take(Vector3 at, float range, string sharedName, int amount)
        {
            var taken = 0;
            // The list is reused by the next lookup, so it is copied before the chests change.
            foreach (var chest in Nearby.ForCraftingItem(at, range, sharedName).ToArray())
            {
                if (taken >= amount)
                {
                    break;
                }
                var inventory = chest.GetInventory();
                var here = Mathf.Min(inventory.CountItems(sharedName), amount - taken);
                if (here <= 0)
                {
                    continue;
                }
                inventory.RemoveItem(sharedName, here);
                taken += here;
            }
            return taken;
        }
    }
}
