// Stand-in for UnityEngine: ParticleSystem with the modules the code sets (settings are kept; nothing is simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        internal sealed class MainData
        {
            public float duration = 5f, gravityModifier, startSizeMultiplier = 1f, startLifetimeMultiplier = 1f, startSpeedMultiplier = 1f, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f), startSpeed = new MinMaxCurve(5f), startSize = new MinMaxCurve(1f), startRotation = new MinMaxCurve(0f), startDelay = new MinMaxCurve(0f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemCullingMode cullingMode;
            public int maxParticles = 1000;
        }

        internal sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f), rateOverDistance = new MinMaxCurve(0f);
            public List<Burst> bursts = new List<Burst>();
        }

        internal sealed class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, radiusThickness = 1f, angle = 25f, arc = 360f;
            public Vector3 rotation;
        }

        internal sealed class ColorData { public bool enabled; public MinMaxGradient color = new MinMaxGradient(Color.white); }
        internal sealed class SizeData { public bool enabled; public MinMaxCurve size = new MinMaxCurve(1f); public float sizeMultiplier = 1f; }

        internal sealed class VelocityData
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve orbitalY;
        }

        internal sealed class EnabledData { public bool enabled; }

        MainData m_main = new MainData();
        EmissionData m_emission = new EmissionData();
        ShapeData m_shape = new ShapeData();
        ColorData m_color = new ColorData();
        SizeData m_size = new SizeData();
        VelocityData m_velocity = new VelocityData();
        EnabledData m_noise = new EnabledData(), m_trails = new EnabledData(), m_lights = new EnabledData();
        [NonSerialized] bool m_playing, m_paused;
        [NonSerialized] int m_count;

        public MainModule main { get { return new MainModule(m_main); } }
        public EmissionModule emission { get { return new EmissionModule(m_emission); } }
        public ShapeModule shape { get { return new ShapeModule(m_shape); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(m_color); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(m_size); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(m_velocity); } }

        /// <summary>
        /// A plain stored value that only changes when set; in Unity, time is the playback position
        /// and the simulation moves it forward.
        /// </summary>
        public float time { get; set; }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                p.m_playing = true;
                p.m_paused = false;
                int burst = 0;
                // Unity emits a burst at its time as the simulation runs; here each call to Play,
                // even on a system that is already playing, at once adds every burst's constantMax
                // (truncated), capped by maxParticles. Example: bursts of 30 and of 5 to 20 on an
                // empty system give 30 + 20 = 50.
                foreach (var b in p.m_emission.bursts) burst += (int)b.count.constantMax;
                p.m_count = Math.Min(p.m_main.maxParticles, p.m_count + burst);
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Systems(withChildren))
            {
                p.m_playing = false;
                // Unity lets particles that are already alive die out over their lifetime after
                // StopEmitting; here the count stays the same until Clear or StopEmittingAndClear.
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_count = 0;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) p.m_paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var p in Systems(withChildren)) p.m_count = 0; }
        public void Emit(int count) { m_count = Math.Min(m_main.maxParticles, m_count + count); }

        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve, curveMin, curveMax;

            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curveMultiplier = 1f; curve = curveMin = curveMax = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curve = curveMin = curveMax = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; curveMin = null; curveMax = curve; }

            public float constant { get { return constantMax; } set { constantMax = value; constantMin = value; } }

            public float Evaluate(float time)
            {
                return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax;
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient, gradientMin, gradientMax;

            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; this.color = color; colorMin = colorMax = color; gradient = gradientMin = gradientMax = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; gradient = gradientMin = gradientMax = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; color = colorMin = colorMax = Color.white; this.gradient = gradient; gradientMin = null; gradientMax = gradient; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float repeatInterval, probability;

            public Burst(float time, short count) { this.time = time; this.count = new MinMaxCurve(count); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float time, short minCount, short maxCount) { this.time = time; count = new MinMaxCurve(minCount, maxCount); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float time, float count) { this.time = time; this.count = new MinMaxCurve(count); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }

            public short minCount { get { return (short)count.constantMin; } set { count.constantMin = value; } }
            public short maxCount { get { return (short)count.constantMax; } set { count.constantMax = value; } }
        }

        public struct MainModule
        {
            readonly MainData d;
            internal MainModule(MainData d) { this.d = d; }
            public float duration { get { return d.duration; } set { d.duration = value; } }
            public bool loop { get { return d.loop; } set { d.loop = value; } }
            public bool prewarm { get { return d.prewarm; } set { d.prewarm = value; } }
            public bool playOnAwake { get { return d.playOnAwake; } set { d.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return d.startLifetime; } set { d.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return d.startLifetimeMultiplier; } set { d.startLifetimeMultiplier = value; } }
            public MinMaxCurve startSpeed { get { return d.startSpeed; } set { d.startSpeed = value; } }
            public float startSpeedMultiplier { get { return d.startSpeedMultiplier; } set { d.startSpeedMultiplier = value; } }
            public MinMaxCurve startSize { get { return d.startSize; } set { d.startSize = value; } }
            public float startSizeMultiplier { get { return d.startSizeMultiplier; } set { d.startSizeMultiplier = value; } }
            public MinMaxCurve startRotation { get { return d.startRotation; } set { d.startRotation = value; } }
            public MinMaxCurve startDelay { get { return d.startDelay; } set { d.startDelay = value; } }
            public MinMaxGradient startColor { get { return d.startColor; } set { d.startColor = value; } }
            /// <summary>
            /// Only constantMax is stored, so a curve or a two-constant value set here comes back
            /// as a single constant; Unity's gravityModifier keeps the whole MinMaxCurve.
            /// </summary>
            public MinMaxCurve gravityModifier { get { return new MinMaxCurve(d.gravityModifier); } set { d.gravityModifier = value.constantMax; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return d.simulationSpace; } set { d.simulationSpace = value; } }
            public float simulationSpeed { get { return d.simulationSpeed; } set { d.simulationSpeed = value; } }
            public ParticleSystemCullingMode cullingMode { get { return d.cullingMode; } set { d.cullingMode = value; } }
            public int maxParticles { get { return d.maxParticles; } set { d.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly EmissionData d;
            internal EmissionModule(EmissionData d) { this.d = d; }
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public MinMaxCurve rateOverTime { get { return d.rateOverTime; } set { d.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return d.rateOverDistance; } set { d.rateOverDistance = value; } }
            public int burstCount { get { return d.bursts.Count; } }
            public void SetBursts(Burst[] bursts) { d.bursts = new List<Burst>(bursts); }
            public void SetBursts(Burst[] bursts, int size) { d.bursts = new List<Burst>(bursts).GetRange(0, size); }
            public Burst GetBurst(int index) { return d.bursts[index]; }
            public void SetBurst(int index, Burst burst) { d.bursts[index] = burst; }
        }

        public struct ShapeModule
        {
            readonly ShapeData d;
            internal ShapeModule(ShapeData d) { this.d = d; }
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public ParticleSystemShapeType shapeType { get { return d.shapeType; } set { d.shapeType = value; } }
            public float radius { get { return d.radius; } set { d.radius = value; } }
            public float radiusThickness { get { return d.radiusThickness; } set { d.radiusThickness = value; } }
            public float angle { get { return d.angle; } set { d.angle = value; } }
            public float arc { get { return d.arc; } set { d.arc = value; } }
            public Vector3 rotation { get { return d.rotation; } set { d.rotation = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ColorData d;
            internal ColorOverLifetimeModule(ColorData d) { this.d = d; }
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public MinMaxGradient color { get { return d.color; } set { d.color = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly SizeData d;
            internal SizeOverLifetimeModule(SizeData d) { this.d = d; }
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public MinMaxCurve size { get { return d.size; } set { d.size = value; } }
            public float sizeMultiplier { get { return d.sizeMultiplier; } set { d.sizeMultiplier = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly VelocityData d;
            internal VelocityOverLifetimeModule(VelocityData d) { this.d = d; }
            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
            public ParticleSystemSimulationSpace space { get { return d.space; } set { d.space = value; } }
            public MinMaxCurve orbitalY { get { return d.orbitalY; } set { d.orbitalY = value; } }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
