/*
 * A road between two towns or starts of the Great Tree, straight, or bowed round a centre.
 */
namespace CysaRa.Content
{
    /// <summary>A road of the tree.</summary>
    internal sealed class TreeEdgeDef
    {
        internal string A = "";
        internal string B = "";

        /// <summary>True when the road bows round the point Cx, Cy.</summary>
        internal bool Arc;
        internal float Cx;
        internal float Cy;
    }
}
