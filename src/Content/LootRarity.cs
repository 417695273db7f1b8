/*
 * The loot rarity step an item carries, kept in the item's own data so it travels with the item.
 * Only gear carries one: a single, equipable item.
 */
using System.Globalization;

namespace CysaRa.Content
{
    internal static class LootRarity
    {
        private const string Key = "MP_Rarity";

        /// <summary>
        /// Whether the item can carry a rarity step: gear that does not stack.
        /// </summary>
        internal static bool CanCarry(ItemDrop.ItemData item)
        {
            return item != null && item.m_shared.m_maxStackSize <= 1 && item.IsEquipable();
        }

        /// <summary>
        /// Gives the item that rarity step; 0 or less takes its step away.
        /// </summary>
        internal static void Give(ItemDrop.ItemData item, int step)
        {
            if (!CanCarry(item))
            {
                return;
            }
            if (step <= 0)
            {
                item.m_customData.Remove(Key);
            }
            else
            {
                item.m_customData[Key] = step.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
