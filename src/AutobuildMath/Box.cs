/*
 * The type of the boxes a merged contraption keeps. Autobuild, which fills them, is a part of the
 * full mod; the add-on only names the type.
 */
namespace AutobuildMath
{
    /// <summary>One box of a contraption whose touching parts were merged into fewer colliders.</summary>
    internal struct Box
    {
    }
}
