/*
 * The placement grid of the admin building tools. adminbuild grid switches it; while it is on,
 * the tick snaps the piece being placed to a grid of World grid size metres on the ground plane.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class WorldGrid
    {
        internal static bool On { get; private set; }

        /// <summary>
        /// The server's World grid setting decides; the add-on on its own has no such setting, so
        /// there the admin building tools' own gate is enough.
        /// </summary>
        internal static bool Allowed { get { return Plugin.WorldGridEnabled == null || Plugin.WorldGridEnabled.Value; } }

        internal static void Toggle() { On = !On; }

        /// <summary>
        /// The player's private placement ghost; null when it cannot be resolved, and then the grid
        /// snaps nothing.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, GameObject> Ghost =
            SafeAccess.FieldRef<Player, GameObject>("m_placementGhost");

        internal static void Tick()
        {
            if (!On || Ghost == null || Player.m_localPlayer == null) return;
            GameObject ghost = Ghost(Player.m_localPlayer);
            if (ghost == null || !ghost.activeSelf) return;
            // One metre when the size setting does not exist, as adminbuild grid reports it.
            float step = Plugin.WorldGridSize != null ? Plugin.WorldGridSize.Value : 1f;
            Vector3 at = ghost.transform.position;
            ghost.transform.position = new Vector3(Mathf.Round(at.x / step) * step, at.y, Mathf.Round(at.z / step) * step);
        }
    }
}
