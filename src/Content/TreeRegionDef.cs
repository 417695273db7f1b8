/*
 * One district of the Great Tree: its names, its colour and rune on the map, and the start its
 * towns grow from.
 */
namespace CysaRa.Content
{
    /// <summary>A district of the tree.</summary>
    internal sealed class TreeRegionDef
    {
        internal string Id = "";
        internal string Name = "";
        internal string Gloss = "";
        internal string Blurb = "";

        /// <summary>An HTML colour such as #c0563f.</summary>
        internal string Colour = "";
        internal string Rune = "";

        /// <summary>Id of the district's start; the root district's start is the tree's root.</summary>
        internal string Start = "";
    }
}
