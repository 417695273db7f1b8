/*
 * Notes in the detailed log each held power a legendary looses, by the item's name.
 */
namespace CysaRa.Content
{
    internal static class LegendHold
    {
        internal static void Loosed(string item, bool charged)
        {
            Plugin.Detail("Supporter legendaries: " + item + " loosed its held power"
                + (charged ? " and spent the full charge bar." : "."));
        }
    }
}
