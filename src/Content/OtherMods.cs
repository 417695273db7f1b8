/*
 * Answers whether another BepInEx plug-in is loaded in this game, by its id.
 */
using BepInEx.Bootstrap;

namespace CysaRa.Content
{
    /// <summary>Other mods CysaRa works alongside, found by their plug-in id.</summary>
    internal static class OtherMods
    {
        /// <summary>True when a plug-in with this id was loaded by BepInEx.</summary>
        internal static bool Loaded(string guid)
        {
            // An empty id never names a plug-in.
            return !string.IsNullOrEmpty(guid) && Chainloader.PluginInfos.ContainsKey(guid);
        }
    }
}
