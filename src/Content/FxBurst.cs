/*
 * Keeps a burst of light in its place. Calm holds the lights of an effect that was just made to a
 * reach and a brightness, and its sounds to a share of their volume. Quiet gives the effect list for
 * a power's hits, made from quietened copies of the game's effects when a brightness is given.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class FxBurst
    {
        // The brightness a calmed burst's lights go no higher than when none is given.
        internal const float Bright = 1.5f;

        // The lights reach no farther than reach and shine no brighter than bright; the sounds
        // play at volume times their own.
        internal static void Calm(GameObject made, float reach, float bright = Bright, float volume = 1f)
        {
            if (made == null) return;
            foreach (Light light in made.GetComponentsInChildren<Light>(true))
            {
                FxCalm.Calm(light);
                light.range = Mathf.Min(light.range, reach);
                light.intensity = Mathf.Min(light.intensity, bright);
            }
            foreach (AudioSource sound in made.GetComponentsInChildren<AudioSource>(true))
                sound.volume *= volume;
        }

        // The named effects as one list. With a brightness above zero each one is a copy of the
        // game's, made once under the name plus _Quiet, whose lights are held to that brightness.
        internal static EffectList Quiet(string[] names, float brightness)
        {
            if (brightness <= 0f || names == null) return StormwingPowers.Effects(names);
            var quiet = new List<string>();
            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name)) continue;
                string copy = name + "_Quiet";
                if (Jotunn.Managers.PrefabManager.Instance.GetPrefab(copy) == null)
                {
                    GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(name);
                    if (source == null) continue;
                    GameObject made = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(copy, source);
                    if (made == null) continue;
                    Calm(made, float.MaxValue, brightness);
                    Jotunn.Managers.PrefabManager.Instance.AddPrefab(new Jotunn.Entities.CustomPrefab(made, false));
                }
                quiet.Add(copy);
            }
            return StormwingPowers.Effects(quiet.ToArray());
        }
    }
}
