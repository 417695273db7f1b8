/*
 * What kind of weapon a legendary is, for the powers that care: a bow is one drawn before it shoots.
 */
namespace CysaRa.Content
{
    internal static class LegendEnergy
    {
        internal static bool IsBow(ItemDrop.ItemData.SharedData shared)
        {
            return shared != null && (shared.m_itemType == ItemDrop.ItemData.ItemType.Bow
                || (shared.m_attack != null && shared.m_attack.m_bowDraw));
        }
    }
}
