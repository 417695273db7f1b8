/*
 * Holds one character's saved tree and respec counters for one host; TreeRecords fills it from
 * JSON, writes it back and merges progress between copies.
 */
using System;
using System.Collections.Generic;

namespace CysaRa.Content
{
    /// <summary>One character's tree on one server.</summary>
    internal sealed class TreeRecord
    {
        /// <summary>
        /// Key of the record in TreeRecords tables; Parse skips entries whose id reads as 0.
        /// </summary>
        public long Id;
        public string Name = "";
        public string Host = "";
        public int Level;
        public int Deeds;
        /// <summary>
        /// Loaded without empty entries or repeats, each entry clipped to TreeRecords.MaxIdLength,
        /// in file order.
        /// </summary>
        public readonly List<string> Nodes = new List<string>();

        /// <summary>When each town was taken, in ticks.</summary>
        public readonly Dictionary<string, long> TakenAt = new Dictionary<string, long>(StringComparer.Ordinal);

        /// <summary>Deeds counted per key.</summary>
        public readonly Dictionary<string, int> Sources = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>The Midgard bosses this character has beaten.</summary>
        public readonly HashSet<string> MidgardBosses = new HashSet<string>(StringComparer.Ordinal);
        public int Resets;

        /// <summary>When the build was last reset, free or paid, in ticks.</summary>
        public long ResetAt;

        /// <summary>The towns of the build before a respec, and what you started at.</summary>
        public readonly List<string> OldBuild = new List<string>();
        public string Start = "";
        public int Migrated;

        /// <summary>
        /// Nonzero makes TreeRecords.PageBuild report the page settled even when it has no nodes.
        /// </summary>
        public int Seeded;
        public int Moved;
        /// <summary>
        /// Read back clamped to 0..10, like FreeMoves.
        /// </summary>
        public int FreeResets;
        public int FreeMoves;
    }
}
