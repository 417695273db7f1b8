/*
 * Dainsleif's effects: the game's effect of a name, shown at a point.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class Dainsleif
    {
        internal static GameObject Show(string name, Vector3 at)
        {
            return OdinsTwinBlades.Show(name, at, 1f);
        }
    }
}
