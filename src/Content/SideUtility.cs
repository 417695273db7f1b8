/*
 * The second utility item: what lies in the panel's backpack slot, worn beside the utility slot.
 */
namespace CysaRa.Content
{
    internal static class SideUtility
    {
        // The item in the backpack slot, or null when the slot is off or empty.
        internal static ItemDrop.ItemData Worn
        {
            get
            {
                foreach (EquipmentSlots.Cell cell in EquipmentSlots.Cells)
                    if (cell.Kind == EquipmentSlots.Kind.Utility && cell.Index == 1)
                        return EquipmentSlots.Enabled(cell) ? EquipmentSlots.ItemIn(cell) : null;
                return null;
            }
        }
    }
}
