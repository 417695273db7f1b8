/*
 * Marks an item stand as one seat of a trophy rack and leads back to the rack it belongs to. The
 * seat is its own object beside the rack, so the rack is not found among its parents.
 */
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>One seat of a trophy rack.</summary>
    internal sealed class TrophySlot : MonoBehaviour
    {
        /// <summary>The rack this seat was made for; null until the rack seats it.</summary>
        internal Piece Rack;

        /// <summary>The rack piece, or null when the seat has none or the rack is gone.</summary>
        internal Piece RackPiece()
        {
            return Rack != null ? Rack : null;
        }
    }
}
