/*
 * A group of towns of the Great Tree with a name and an emblem.
 */
namespace CysaRa.Content
{
    /// <summary>A cluster of towns.</summary>
    internal sealed class TreeClusterDef
    {
        internal string Id = "";
        internal string Name = "";
        internal string Gloss = "";

        /// <summary>"skill:NAME", "item:PREFAB" or "se:NAME", or empty for no emblem.</summary>
        internal string Icon = "";
    }
}
