/*
 * Small lasting lights: Lamp puts a point light under a transform, and Puffs a slow drift of soft
 * particles, both in a given colour. A calm lamp goes through FxCalm; world puffs stay where they
 * were born while their holder moves.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LanternLooks
    {
        internal static Light Lamp(Transform parent, Vector3 at, Color colour, float range, float intensity, bool calm)
        {
            var go = new GameObject("MP_Lamp");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            Light light = go.AddComponent<Light>();
            if (calm) FxCalm.Calm(light);
            light.type = LightType.Point;
            light.color = colour;
            light.range = range;
            light.intensity = intensity;
            light.shadows = LightShadows.None;
            return light;
        }

        // life seconds each, drifting at speed, size across, alpha opaque, born within radius, at
        // most most at once, rate a second.
        internal static ParticleSystem Puffs(Transform parent, Vector3 at, Color colour, float life, float speed,
            float size, float alpha, float radius, int most, float rate, bool world)
        {
            var go = new GameObject("MP_Puffs");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            ParticleSystem puffs = go.AddComponent<ParticleSystem>();
            puffs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = puffs.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.7f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.7f, size);
            main.startColor = new Color(colour.r, colour.g, colour.b, alpha);
            main.maxParticles = most;
            main.simulationSpace = world ? ParticleSystemSimulationSpace.World : ParticleSystemSimulationSpace.Local;
            var emission = puffs.emission;
            emission.rateOverTime = rate;
            var shape = puffs.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = radius;
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            Shader shader = Shader.Find("Sprites/Default");
            if (renderer != null && shader != null)
            {
                renderer.sharedMaterial = new Material(shader) { name = "MP_Puffs" };
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
            puffs.Play();
            return puffs;
        }
    }
}
