/*
 * The legends' charge bar and the keys of their power texts. Ready holds while the bar is full;
 * Spend empties it when a charged power is loosed. Key gives a legend's own text key for a power
 * when the texts have one, and the shared key otherwise.
 */
namespace CysaRa.Content
{
    internal static class LegendCharge
    {
        // The bar is full and a charged power may be loosed.
        internal static bool Ready;

        internal static void Spend()
        {
            Ready = false;
        }

        // "legend_" + the legend's id + tail when that text exists, otherwise the shared key.
        internal static string Key(Legend legend, string tail, string shared)
        {
            if (legend == null || string.IsNullOrEmpty(legend.Id)) return shared;
            string own = "legend_" + legend.Id + tail;
            return Loc.Has(Loc.Current(), own) || Loc.Has("English", own) ? own : shared;
        }
    }
}
