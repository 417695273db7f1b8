/*
 * The settings of what crafting from nearby chests never takes, locked chests, the pause key and
 * the line that says what was taken. The binder fills them; crafting from chests is a part of the
 * full mod that the add-on does not run.
 */
using BepInEx.Configuration;

namespace CysaRa
{
    internal static class CraftPullRules
    {
        internal static Synced<string> NeverTakes;
        internal static Synced<bool> LockedKeepOut;
        internal static ConfigEntry<KeyboardShortcut> PauseKey;
        internal static PlayerOption<bool> SayPulls;
    }
}
