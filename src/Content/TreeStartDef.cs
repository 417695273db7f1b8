/*
 * A place a build can start from: the root at the centre, or the start of a district.
 */
namespace CysaRa.Content
{
    /// <summary>A start of the tree.</summary>
    internal sealed class TreeStartDef
    {
        internal string Id = "";
        internal string Region = "";
        internal string Kind = "start";
        internal float X;
        internal float Y;
    }
}
