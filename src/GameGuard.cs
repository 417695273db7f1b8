/*
 * Guards the world on a game version CysaRa was not tested on: the full mod's hooks into world
 * saving, world loading and the game's object data sit out unless Run world hooks on untested game
 * versions is on. The add-on's own hook classes are none of those, so every one of them patches.
 */
using System;

namespace CysaRa
{
    internal static class GameGuard
    {
        internal static Synced<bool> RunUntested;

        internal static bool SkipAtStart(Type type)
        {
            return false;
        }
    }
}
