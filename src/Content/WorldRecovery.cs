/*
 * World recovery belongs to the full mod; the add-on holds only the settings its binder assigns
 * and the switch its checks read.
 */
namespace CysaRa.Content
{
    internal static class WorldRecovery
    {
        internal static Synced<bool> Enabled;
        internal static Synced<string> PlaceDays;
        internal static Synced<bool> TellPlayers;
    }
}
