/*
 * Records one respec: the points the old tree held and those kept, with Back giving their
 * difference floored at zero. For example, 12 old and 5 kept gives 7 back, while 3 old and 5 kept
 * gives 0.
 */
using System;
using System.Collections.Generic;

namespace CysaRa.Content
{
    /// <summary>The tree before a respec.</summary>
    internal sealed class TreeMove
    {
        /// <summary>Points a respec would keep of the tree it replaces.</summary>
        internal int KeptPoints;

        /// <summary>Points in the tree before the respec.</summary>
        internal int OldPoints;

        internal int Rebuilt;

        /// <summary>Points the respec gives back.</summary>
        internal int Back { get { return Math.Max(0, OldPoints - KeptPoints); } }

        /// <summary>The keys kept from the old tree.</summary>
        internal readonly List<string> Kept = new List<string>();

        /// <summary>The node marked as a start.</summary>
        internal string Start = "";
    }
}
