/*
 * Tunes the sounds a legendary power makes so they sit under the game's own: each sound of the made
 * effects plays at Volume of its own loudness.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LegendSound
    {
        internal const float Volume = 0.7f;

        internal static void Tune(GameObject[] made)
        {
            if (made == null) return;
            foreach (GameObject go in made)
            {
                if (go == null) continue;
                foreach (AudioSource sound in go.GetComponentsInChildren<AudioSource>(true)) sound.volume *= Volume;
            }
        }
    }
}
