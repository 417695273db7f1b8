/*
 * The sea altar belongs to the full mod; the add-on holds only the switch ReplayAltars reads.
 */
namespace CysaRa.Content
{
    internal static class SeaAltar
    {
        internal static Synced<bool> Enabled;
    }
}
