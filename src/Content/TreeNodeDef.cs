/*
 * One town of the Great Tree as the definition gives it: where it sits on the map, what it costs,
 * what it asks for before it can be taken, and the lines it shows.
 */
using System.Collections.Generic;

namespace CysaRa.Content
{
    /// <summary>A town of the tree.</summary>
    internal sealed class TreeNodeDef
    {
        internal string Id = "";
        internal string Name = "";
        internal string Gloss = "";

        /// <summary>"small", "notable" or "keystone"; the map draws each kind in its own shape.</summary>
        internal string Kind = "small";
        internal string Region = "";

        /// <summary>Never null, so it can be looked up in TreeDef.Clusters as it is.</summary>
        internal string Cluster = "";
        internal float MapX;
        internal float MapY;

        /// <summary>Points it takes to hold the town.</summary>
        internal int Cost = 1;

        /// <summary>A world key that must be set before the town can be taken, or empty.</summary>
        internal string Needs = "";

        /// <summary>How many of the world's bosses must be beaten before the town can be taken.</summary>
        internal int Bosses;

        /// <summary>What the town gives, and what it costs you, one line each.</summary>
        internal readonly List<string> Stats = new List<string>();
        internal readonly List<string> Drawbacks = new List<string>();

        /// <summary>Towns joined to this one by a straight road that no edge draws.</summary>
        internal readonly List<string> Links = new List<string>();
    }
}
