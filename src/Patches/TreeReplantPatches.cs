/*
 * Holds the tree replant settings.
 */
namespace CysaRa.Patches
{
    internal static class TreeReplantPatches
    {
        internal static Synced<int> KeepClear;
        internal static Synced<string> Species;
        internal static Synced<bool> FollowSeasons;
    }
}
