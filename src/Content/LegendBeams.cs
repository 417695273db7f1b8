/*
 * Draws one marker per legendary cache, keyed by the cache's id. Place builds a beam on first
 * sight with Make: a root kept across scene loads, holding two LineRenderers and a point light.
 * After that, Place restates the beam through Set and Paint only when its place, colour or day
 * dimming has changed. Keep drops the ids no longer wanted and Clear drops them all. One shared
 * material is made on first need; a missing shader or any error while placing sets _failed, and
 * from then on Place draws nothing for the rest of the session.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CysaRa.Content
{
    // Beams of light drawn over a legendary cache, in the colour of
    // its element, so that it can be found from afar.
    internal static class LegendBeams
    {
        // The colour a cache's light is drawn in, by what it is made
        // to cast.
        internal static Color ColourOf(Legend legend)
        {
            // A null legend counts as Physical, which has no case of its own and takes the default
            // colour.
            switch (legend == null
                ? HitData.DamageType.Physical
                : legend.Element)
            {
                case HitData.DamageType.Fire:
                    return new Color(1.00f, 0.45f, 0.10f);
                case HitData.DamageType.Frost:
                    return new Color(0.45f, 0.85f, 1.00f);
                case HitData.DamageType.Lightning:
                    return new Color(0.70f, 0.55f, 1.00f);
                case HitData.DamageType.Poison:
                    return new Color(0.45f, 1.00f, 0.30f);
                case HitData.DamageType.Spirit:
                    return new Color(1.00f, 0.95f, 0.75f);
                default:
                    return new Color(1.00f, 0.78f, 0.30f);
            }
        }

        // Puts one cache's beam up, or moves and recolours it when its
        // place, colour or dimming has changed.
        internal static bool Place(string id, Vector3 at, Color colour)
        {
            // An empty id, or any earlier failure, gives false without drawing.
            if (string.IsNullOrEmpty(id) || _failed) return false;
            try
            {
                Beam beam;
                // Also rebuilt when the old root has been destroyed elsewhere, which Unity's null
                // check reports as null.
                if (!Beams.TryGetValue(id, out beam) || beam.Root == null)
                {
                    beam = Make(id, colour);
                    if (beam == null) return false;
                    Beams[id] = beam;
                }
                float dim = Dim();
                // 0.01 is a squared distance, so a move under 0.1 units does not restate the beam.
                // A new beam's -1 colour and dim always fail these tests, so its first Place
                // always calls Set.
                if ((beam.At - at).sqrMagnitude > 0.01f
                    || beam.Colour != colour
                    || !Mathf.Approximately(beam.Dim, dim))
                    Set(beam, at, colour, dim);
                return true;
            }
            catch (Exception e)
            {
                // An error clears every beam and blocks all later Place calls.
                _failed = true;
                Plugin.Log.LogWarning(
                    "Legendary caches: the beam of light over a cache "
                    + "could not be drawn, so caches go without it this "
                    + "session. " + e.Message);
                Clear();
                return false;
            }
        }

        // Fainter by day.
        internal static float Dim()
        {
            // By day the beam runs at 45%; at night, or with no EnvMan, at full strength.
            return EnvMan.instance != null && EnvMan.IsDay()
                ? DayDim : 1f;
        }

        // Taken down once remembered but no longer on offer, without
        // touching the ones still there.
        internal static void Keep(HashSet<string> wanted)
        {
            if (Beams.Count == 0) return;
            // Ids are gathered first because Beams cannot be changed while it is being walked;
            // Gone is reused rather than made anew each call.
            Gone.Clear();
            foreach (KeyValuePair<string, Beam> pair in Beams)
                if (wanted == null || !wanted.Contains(pair.Key)
                    || pair.Value.Root == null)
                    Gone.Add(pair.Key);
            foreach (string id in Gone) Drop(id);
            Gone.Clear();
        }

        // Takes every beam down.
        internal static void Clear()
        {
            Gone.Clear();
            Gone.AddRange(Beams.Keys);
            foreach (string id in Gone) Drop(id);
            Gone.Clear();
        }

        private static void Drop(string id)
        {
            Beam beam;
            if (!Beams.TryGetValue(id, out beam)) return;
            // The entry is removed whether or not its root still exists.
            if (beam.Root != null) UnityEngine.Object.Destroy(beam.Root);
            Beams.Remove(id);
        }

        // A beam is two lines: a bright core inside a wider, dimmer
        // glow, fading towards the sky, and a light at its foot so the
        // same colour is put down on the ground too.
        private static Beam Make(string id, Color colour)
        {
            Material material = Material();
            // No material means no beam, and Place returns false.
            if (material == null) return null;
            GameObject root = new GameObject(
                "CysaRa_LegendBeam_" + id);
            // Kept through scene loads, so a beam goes away only through Drop or Clear.
            UnityEngine.Object.DontDestroyOnLoad(root);
            Beam beam = new Beam
            {
                Root = root,
                Core = Line(root, "Core", material, 0.7f),
                Glow = Line(root, "Glow", material, 4.6f)
            };
            GameObject lamp = new GameObject("Lamp");
            lamp.transform.SetParent(root.transform, false);
            lamp.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            // The light passes through FxCalm.Calm before its type, range and strength are set.
            beam.Lamp = FxCalm.Calm(lamp.AddComponent<Light>());
            beam.Lamp.type = LightType.Point;
            beam.Lamp.range = LampRange;
            beam.Lamp.intensity = LampNight;
            beam.Lamp.shadows = LightShadows.None;
            // Values no real colour or dim takes, so the first Place always finds a change.
            beam.Colour = new Color(-1f, -1f, -1f);
            beam.Dim = -1f;
            return beam;
        }

        private static LineRenderer Line(
            GameObject root, string name, Material material, float width)
        {
            GameObject holder = new GameObject(name);
            holder.transform.SetParent(root.transform, false);
            LineRenderer line = holder.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.widthMultiplier = width;
            line.numCapVertices = 0;
            // View alignment keeps each flat line turned to the camera.
            line.alignment = LineAlignment.View;
            line.shadowCastingMode =
                UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            // sharedMaterial, so every beam uses the one material from Material().
            line.sharedMaterial = material;
            return line;
        }

        private static void Set(
            Beam beam, Vector3 at, Color colour, float dim)
        {
            beam.At = at;
            beam.Colour = colour;
            beam.Dim = dim;
            beam.Root.transform.position = at;
            // The core is lifted 30% towards white. By day its foot alpha is 0.75 × 0.45 ≈ 0.34
            // and the lamp strength 2.2 × 0.45 = 0.99.
            Paint(beam.Core, at, Color.Lerp(colour, Color.white, 0.3f),
                0.75f * dim, 0.1f * dim);
            Paint(beam.Glow, at, colour, 0.28f * dim, 0f);
            if (beam.Lamp != null)
            {
                beam.Lamp.color = colour;
                beam.Lamp.intensity = LampNight * dim;
            }
        }

        private static void Paint(
            LineRenderer line, Vector3 at, Color colour,
            float bottom, float top)
        {
            if (line == null) return;
            // From just above the ground to 320 units up, in world space.
            line.SetPosition(0, at + Vector3.up * 0.2f);
            line.SetPosition(1, at + Vector3.up * Height);
            Gradient gradient = new Gradient();
            // Alpha holds at the foot value, falls to 80% of it halfway up and reaches the top
            // value at the end; the colour is the same all the way.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(colour, 0f),
                    new GradientColorKey(colour, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(bottom, 0f),
                    new GradientAlphaKey(bottom * 0.8f, 0.5f),
                    new GradientAlphaKey(top, 1f)
                });
            line.colorGradient = gradient;
        }

        private static Material Material()
        {
            if (_material != null) return _material;
            // Sprites/Default is a built-in Unity shader; when it cannot be found, the failure is
            // kept in _failed.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                _failed = true;
                Plugin.Log.LogWarning(
                    "Legendary caches: the beam shader could not be "
                    + "found, so caches go without their beam of light.");
                return null;
            }
            // Queue 3100 comes after Unity's transparent queue of 3000, so the beams draw after
            // ordinary see-through objects.
            _material = new Material(shader)
            {
                name = "CysaRa_LegendBeam",
                renderQueue = 3100
            };
            return _material;
        }

        private const float Height = 320f;
        internal const float LampRange = 8f;
        internal const float LampNight = 2.2f;
        internal const float DayDim = 0.45f;

        private static readonly Dictionary<string, Beam> Beams =
            new Dictionary<string, Beam>(StringComparer.Ordinal);
        private static readonly List<string> Gone = new List<string>();
        private static Material _material;
        private static bool _failed;

        private sealed class Beam
        {
            internal GameObject Root;
            internal LineRenderer Core;
            internal LineRenderer Glow;
            internal Light Lamp;
            // What each one was last made for, so it is only
            // restated when the cache moves or the hour does.
            internal Vector3 At;
            internal Color Colour;
            internal float Dim;
        }
    }
}
