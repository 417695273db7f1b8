/*
 * Where a shot should land: LookedAt follows the camera's line from the eye and gives the first
 * thing it meets past the shoulder that is not the player, or a point far out along it.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class ArrowFlight
    {
        private const float Far = 1000f;

        internal static Vector3 LookedAt(Player player, Vector3 eye, Vector3 look, Vector3 from)
        {
            look = look.normalized;
            RaycastHit[] hits = Physics.RaycastAll(eye, look, Far);
            float best = float.MaxValue;
            Vector3 point = eye + look * Far;
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == null) continue;
                if (player != null && hit.collider.transform.IsChildOf(player.transform)) continue;
                // Something between the eye and the shoulder is not what is looked at.
                if (Vector3.Dot(hit.point - from, look) <= 0f) continue;
                if (hit.distance < best)
                {
                    best = hit.distance;
                    point = hit.point;
                }
            }
            return point;
        }
    }
}
