/*
 * Keeps sets of the fireplaces and smelters that have been registered, so other code can walk them
 * without searching the scene. The == null test also matches destroyed Unity objects. Destroyed
 * entries are pruned when a set reaches a threshold, and again each time the set is read.
 */
using System;
using System.Collections.Generic;

namespace CysaRa
{
    internal static class StationRegistry
    {
        private static readonly HashSet<Fireplace> FireSet = new HashSet<Fireplace>();
        private static readonly HashSet<Smelter> SmelterSet = new HashSet<Smelter>();
        private static readonly Predicate<Fireplace> FireGone = f => f == null;
        private static readonly Predicate<Smelter> SmelterGone = s => s == null;
        /// <summary>
        /// Prune points that move with the set size.
        /// </summary>
        private static int _firesPruneAt = 256;
        private static int _smeltersPruneAt = 256;

        internal static void Add(Fireplace fire)
        {
            if (fire != null)
                FireSet.Add(fire);
            if (FireSet.Count >= _firesPruneAt)
            {
                FireSet.RemoveWhere(FireGone);
                // The next prune comes at twice the live count, but never below 256. For example,
                // 300 live entries move it to 600, and 50 move it back to 256.
                _firesPruneAt = Math.Max(256, FireSet.Count * 2);
            }
        }

        internal static void Add(Smelter station)
        {
            if (station != null)
                SmelterSet.Add(station);
            if (SmelterSet.Count >= _smeltersPruneAt)
            {
                SmelterSet.RemoveWhere(SmelterGone);
                _smeltersPruneAt = Math.Max(256, SmelterSet.Count * 2);
            }
        }

        /// <summary>
        /// Returns the set itself after dropping destroyed entries, not a copy.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<Fireplace> Fires()
        {
            FireSet.RemoveWhere(f => f == null);
            return FireSet;
        }

        internal static System.Collections.Generic.IEnumerable<Smelter> Smelters()
        {
            SmelterSet.RemoveWhere(s => s == null);
            return SmelterSet;
        }
    }
}
