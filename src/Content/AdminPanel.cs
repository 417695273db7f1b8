/*
 * The admin checks the add-on's tools share. The F9 admin panel itself belongs to the full mod,
 * so its tick has nothing to do here.
 */
namespace CysaRa.Content
{
    internal static class AdminPanel
    {
        /// <summary>
        /// The host or server counts as admin, and so does a player on the server's admin list.
        /// </summary>
        internal static bool LocalAdmin() { return ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost(); }

        /// <summary>
        /// Only admins may switch a character's skill tree.
        /// </summary>
        internal static bool TreeSwitchAllowed { get { return LocalAdmin(); } }

        internal static void Tick() { }
    }
}
