/*
 * Two questions the world's looks ask before they spend any work: is there a screen to draw on at
 * all, and is the local player close enough to see this spot.
 */
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>When a look is worth drawing.</summary>
    internal static class VetrLooks
    {
        /// <summary>True on a game with no screen, such as a dedicated server.</summary>
        internal static bool Headless()
        {
            return GUIManager.IsHeadless();
        }

        /// <summary>Whether the local player stands within reach of the point; false with no player.</summary>
        internal static bool Near(Vector3 at, float reach)
        {
            Player player = Player.m_localPlayer;
            return player != null && (player.transform.position - at).sqrMagnitude <= reach * reach;
        }
    }
}
