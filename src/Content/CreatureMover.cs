/*
 * Teleports a creature so that its local body and its networked record agree on where it is. Move
 * first makes this client own the network object, then sets the transform, then the rigidbody
 * position with its velocity cleared, then the ZDO position and rotation. It returns false and
 * changes nothing when the creature has no valid network view.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class CreatureMover
    {
        /// <summary>
        /// Moves a creature together with its ZDO, claiming ownership first, so the new
        /// position and rotation are kept rather than written back over the body.
        /// </summary>
        internal static bool Move(Character character, Vector3 position, Quaternion rotation)
        {
            if (character == null) return false;
            var netView = character.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid() || netView.GetZDO() == null) return false;
            if (!netView.IsOwner()) netView.ClaimOwnership();
            character.transform.SetPositionAndRotation(position, rotation);
            var body = character.GetComponent<Rigidbody>();
            // Clearing velocity stops leftover physics motion from carrying the body away from the
            // new spot.
            if (body != null) { body.position = position; body.linearVelocity = Vector3.zero; }
            netView.GetZDO().SetPosition(position);
            netView.GetZDO().SetRotation(rotation);
            return true;
        }
    }
}
