/*
 * The year of the world: with Seasons on, the world's days are counted off into spring, summer,
 * autumn and winter, Length days each, starting with spring on the first day. Off, there is no
 * season at all, and everything that follows the seasons keeps the game's own way.
 */
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>The four seasons, turned by the world's day count.</summary>
    internal static class Seasons
    {
        /// <summary>In the order they come; survival reads summer as 1 and winter as 3.</summary>
        internal enum Season { Spring, Summer, Autumn, Winter }

        /// <summary>The Seasons switch.</summary>
        internal static Synced<bool> Enabled;

        /// <summary>How many in-game days each season lasts; 10 while unbound, and never below 1.</summary>
        internal static Synced<int> Length;

        internal static bool Active
        {
            get { return Enabled != null && Enabled.Value; }
        }

        /// <summary>The season of the world's current day; spring before the world is up.</summary>
        internal static Season Current
        {
            get
            {
                int days = Length != null ? Mathf.Max(1, Length.Value) : 10;
                int day = EnvMan.instance != null ? EnvMan.instance.GetDay() : 1;
                // With 10 days a season, day 1 to 10 is spring, 11 to 20 summer, and day 41 is
                // spring again.
                return (Season)((Mathf.Max(0, day - 1) / days) % 4);
            }
        }

        /// <summary>Whether a feature's switch is on and the seasons are in the given one.</summary>
        internal static bool Is(Synced<bool> setting, Season season)
        {
            return setting != null && setting.Value && Active && Current == season;
        }
    }
}
