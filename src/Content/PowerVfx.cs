/*
 * Plays short particle bodies at a point, optionally riding along under a transform, for fainting,
 * weather and status moments and for elemental accents over spawned effects. Play first settles
 * expired bodies back into per-key pools and refuses far or excess requests. It then takes a
 * template (a registered prefab, a pack bundle asset or one assembled here from Add and Ring),
 * reuses or clones it, rescales it through VfxBody for the chosen size and starts it. Templates,
 * pools and running bodies are static state shared by every caller, and a body returns to its pool
 * only during a later Play call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

namespace CysaRa.Content
{
    // Short particle bodies over characters, out of a small pool, each one made of a handful of particles.
    [HarmonyPatch]
    internal static class PowerVfx
    {
        // The sizes a body can be played at: Tame, Calm, Normal, Big, Epic.
        internal static readonly string[] Sizes = new[] { "Tame", "Calm", "Normal", "Big", "Epic" };

        // Per size: factors on a body's particle count, particle size and brightness.
        private static readonly float[] CountBy = { 1.0f, 1.4f, 2.0f, 3.0f, 4.5f };
        /// <summary>
        /// These tables are indexed by Step or a level, so they must stay the same length as Sizes.
        /// At Normal a body gets twice the particles, 1.35 times the size and 1.35 times the alpha.
        /// </summary>
        private static readonly float[] SizeBy = { 1.0f, 1.15f, 1.35f, 1.7f, 2.1f };
        private static readonly float[] BrightBy = { 1.0f, 1.15f, 1.35f, 1.6f, 1.9f };

        /// <summary>
        /// These are null until assigned. StatusOn and AccentsOn treat null as off, and Step treats
        /// a null Size as Tame.
        /// </summary>
        internal static PlayerOption<bool> Status;
        internal static PlayerOption<bool> Accents;   // the body on a spawned effect when someone wears a legendary
        internal static ConfigEntry<string> Size;

        /// <summary>
        /// At most 12 bodies run at once and Play refuses beyond that. The poison and spirit rings
        /// also use this value as their burst count.
        /// </summary>
        internal const int MostLive = 12;
        /// <summary>
        /// Bodies farther than 40 units from the main camera are not played; the distance is
        /// compared squared, against 1600.
        /// </summary>
        private const float FarAway = 40f;
        private const string PackBundle = "cysara_vfxpacks.bundle";

        // Per size: the camera shake when a player faints; none below Big.
        private static readonly float[] ShakeBy = { 0.0f, 0.0f, 0.0f, 0.012f, 0.030f };

        /// <summary>
        /// Turns the configured name into an index into the size tables: Big gives 3, and an
        /// unknown or mistyped name falls back to 0, Tame.
        /// </summary>
        internal static int Step
        {
            get
            {
                string v = Size != null ? Size.Value : "Tame";
                for (int i = 0; i < Sizes.Length; i++) if (Sizes[i] == v) return i;
                return 0;
            }
        }

        internal static float OverrideStep = -1f;

        /// <summary>
        /// Both switches also turn off while LegendFx.Blind is set.
        /// </summary>
        internal static bool StatusOn { get { return Status != null && Status.Value && !LegendFx.Blind; } }
        internal static bool AccentsOn { get { return Accents != null && Accents.Value && !LegendFx.Blind; } }

        // --- the materials the bodies are drawn with, built once -----------------------------------------------

        private static Material _soft, _star;
        private static Texture2D _dot;

        private static float _nextNeed;
        private static float _nextRegen;
        private static float _nextAccent;

        // A soft round dot, the material every built body draws with.
        private static Material Soft()
        {
            // The material is built on first use and cached, so every built body shares one
            // material and one texture.
            if (_soft != null) return _soft;
            if (_dot == null)
            {
                _dot = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // d is the distance from the texel centre as a fraction of the radius: 0 at
                    // the middle and 1 at the rim.
                    float d = Mathf.Sqrt(((x - 15.5f) * (x - 15.5f)) + ((y - 15.5f) * (y - 15.5f))) / 15.5f;
                    // edge rises from 0 at the rim to 1 at half the radius and is smoothstepped
                    // into alpha, so the outer half fades softly while the inner half stays
                    // opaque.
                    float edge = Mathf.Clamp01((1f - d) / 0.5f);
                    float v = edge * edge * (3f - (2f * edge));
                    // body is 1 inside 0.4 of the radius and 0 beyond 0.9. The grey therefore dims
                    // towards 0.42 outward, and tinting keeps a brighter core.
                    float body = Mathf.Clamp01((1f - d - 0.1f) / 0.5f);
                    float b = Mathf.Lerp(.42f, 1f, body * body);
                    _dot.SetPixel(x, y, new Color(b, b, b, v));
                }
                // Passing true to Apply uploads the pixels and frees the CPU copy, so the texture
                // cannot be written again.
                _dot.Apply(false, true);
            }
            _soft = new Material(Shader.Find("Sprites/Default")) { mainTexture = _dot, name = "MP_VfxSoft" };
            return _soft;
        }

        // A star with four thin arms, for the ring of stars about a dizzy head.
        private static Material Star()
        {
            if (_star != null) return _star;
            var tex = new Texture2D(48, 48, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < 48; y++)
            for (int x = 0; x < 48; x++)
            {
                // Summing the square roots keeps arm below 1 only near the two axes, which gives
                // four thin arms. Arm is 0 at the centre, and along a diagonal it reaches 1 a
                // quarter of the way out.
                float dx = Mathf.Abs(x - 23.5f) / 23.5f, dy = Mathf.Abs(y - 23.5f) / 23.5f;
                float arm = Mathf.Sqrt(dx) + Mathf.Sqrt(dy);
                // Alpha fades while arm runs from 0.75 to 1, so the arms have soft edges.
                float v = Mathf.Clamp01((1f - arm) / 0.25f);
                float c = Mathf.Lerp(.55f, 1f, Mathf.Clamp01((1f - arm) / 0.6f));
                tex.SetPixel(x, y, new Color(c, c, c, v));
            }
            tex.Apply(false, true);
            _star = new Material(Shader.Find("Sprites/Default")) { mainTexture = tex, name = "MP_VfxStar" };
            return _star;
        }

        // ------------------------------------------------------------------ what a body is made of

        // One particle system under the body: a single burst plus a rate, fading in and out and shrinking away.
        private static ParticleSystem Add(GameObject parent, string name, Color tint, int burst, float rate, float life,
                                          float speed, float size, float gravity, float radius, float alpha)
        {
            // Every part is drawn at 1.5 times the size passed and 1.35 times as opaque, capped at
            // 0.9. Size 0.12 with alpha .45 gives 0.18 and about 0.61.
            size *= 1.5f;
            alpha = Mathf.Min(0.9f, alpha * 1.35f);

            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // A newly added system may already be playing, and Unity does not accept a new
            // duration on a playing system. It is therefore stopped and cleared before main is set
            // up.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.duration = life;
            main.loop = false;
            // Lifetimes, speeds and sizes are each picked between a fraction of the given value
            // (60, 50 and 60 percent) and the value itself.
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.gravityModifier = gravity;
            // World space leaves emitted particles where they were born while a body follows a
            // moving character.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // The cap leaves room for the burst, the rate over the whole life and 2 spare, and is
            // never under 8: a burst of 14 at rate 0 gives 16.
            main.maxParticles = Mathf.Max(8, burst + Mathf.CeilToInt(rate * life) + 2);
            main.startColor = new Color(tint.r, tint.g, tint.b, alpha);
            main.cullingMode = ParticleSystemCullingMode.Pause;
            // Nothing plays until VfxBody.Run, which Play calls after the size has been applied.
            main.playOnAwake = false;

            var emission = ps.emission;
            emission.rateOverTime = rate;
            // VfxBody reads this first burst back as the base count it scales.
            if (burst > 0)
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)burst) });

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = radius;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var fade = new Gradient();
            // The alpha keys multiply the start colour: invisible at birth, full at a fifth of the
            // life, and gone at its end.
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
            col.color = fade;

            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            // Particles start at 60 percent size, reach full size at 30 percent of their life and
            // shrink to 20 percent.
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.2f)));

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = Soft();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return ps;
        }

        /// <summary>
        /// Gives how long a kind's built body emits and how long Play keeps it running; kinds not
        /// listed get 2 seconds.
        /// </summary>
        private static float Length(VfxKind kind)
        {
            switch (kind)
            {
                case VfxKind.Faint:      return 4.0f;
                case VfxKind.Dizzy:      return 1.6f;
                case VfxKind.Drowsy:     return 3.0f;
                default:                 return 2.0f;
            }
        }

        // The body the pack bundle carries for a kind, if the bundle is there.
        private static GameObject Pack(VfxKind kind)
        {
            // Without the bundle the pack body is null, and Build falls back to making one.
            if (!Bundles.Present(PackBundle)) return null;
            AssetBundle b = Bundles.Open(PackBundle);
            return b != null ? b.LoadAsset<GameObject>("MP_Vfx_" + kind) : null;
        }

        // A registered prefab first, then the pack's when asked for, else one built here.
        private static GameObject Build(VfxKind kind, bool pack)
        {
            // A prefab registered as MP_Vfx_ plus the kind takes precedence over both the pack and
            // the built body.
            GameObject p = PrefabManager.Instance != null ? PrefabManager.Instance.GetPrefab("MP_Vfx_" + kind) : null;
            if (p == null && pack) p = Pack(kind);
            if (p != null) return p;

            var root = new GameObject("MP_Vfx_" + kind + "_built");
            // The template is kept inactive so it never shows or plays. Its clones start inactive
            // too, until Play activates them.
            root.SetActive(false);
            // The template is cached in _templates, so it is kept across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(root);

            float life = Length(kind);
            switch (kind)
            {
                case VfxKind.Faint:
                    // Every body here has rate 0 and only a burst, so each part fires once per
                    // Run. The arguments follow Add's order: burst, rate, life, speed, size,
                    // gravity, radius, alpha.
                    Add(root, "motes",  new Color(0.78f, 0.74f, 0.90f), 14, 0f, life,   0.5f, 0.12f, -.05f, 0.5f,  .45f);
                    Add(root, "ring",   new Color(0.90f, 0.80f, 0.60f), 10, 0f, 1.6f,  1.1f,  0.14f,  0f,   0.15f, .30f);
                    break;
                case VfxKind.Chilled:
                    Add(root, "breath", new Color(0.80f, 0.90f, 1.00f),  5, 0f, 1.4f,  0.35f, 0.30f, -.03f, 0.05f, .28f);
                    Add(root, "rime",   new Color(0.70f, 0.85f, 1.00f),  3, 0f, 1.6f,  0.1f,  0.05f,  .05f, 0.5f,  .55f);
                    break;
                case VfxKind.Swelter:
                    Add(root, "sweat",  new Color(0.75f, 0.88f, 0.95f),  3, 0f, 1.2f,  0.1f,  0.05f,  .8f,  0.25f, .6f);
                    break;
                case VfxKind.Sear:
                    Add(root, "sweat",  new Color(0.75f, 0.88f, 0.95f),  4, 0f, 1.2f,  0.1f,  0.05f,  .8f,  0.30f, .6f);
                    Add(root, "warm",   new Color(1.00f, 0.60f, 0.30f),  5, 0f, 1.8f,  0.3f,  0.10f, -.1f,  0.4f,  .28f);
                    break;
                case VfxKind.Drowsy:
                    Add(root, "motes",  new Color(0.62f, 0.58f, 0.85f),  4, 0f, life,   0.2f,  0.14f, -.05f, 0.3f,  .40f);
                    break;
                case VfxKind.Regen:
                    Add(root, "leaves", new Color(0.50f, 0.85f, 0.45f),  8, 0f, 1.8f,  0.4f,  0.09f, -.12f, 0.5f,  .50f);
                    break;
                case VfxKind.Fear:
                    Add(root, "sweat",  new Color(0.80f, 0.90f, 1.00f),  3, 0f, 0.9f,  0.5f,  0.07f,  .6f,  0.2f,  .6f);
                    Add(root, "shiver", new Color(0.85f, 0.85f, 0.80f),  3, 0f, 0.7f,  0.2f,  0.12f,  0f,   0.5f,  .2f);
                    break;
                case VfxKind.Dizzy:
                    // a ring of stars about the head rather than a drift: the game's own idiom for a blow that
                    // left the player shaken
                    var stars = Add(root, "stars", new Color(1.00f, 0.80f, 0.25f),  4, 0f, life,   0.02f, 0.8f,  0f,    0.55f, .9f);
                    // The Dizzy stars take the star material in place of the soft dot.
                    stars.GetComponent<ParticleSystemRenderer>().sharedMaterial = Star();
                    var sh = stars.shape;
                    // A flat circle emitting only from its rim places the stars on a horizontal
                    // ring of radius 0.55.
                    sh.shapeType = ParticleSystemShapeType.Circle;
                    sh.rotation = new Vector3(90f, 0f, 0f);
                    sh.radiusThickness = 0f;
                    var vel = stars.velocityOverLifetime;
                    vel.enabled = true;
                    vel.space = ParticleSystemSimulationSpace.Local;
                    // Orbital velocity about the local vertical axis turns the ring. The start
                    // speed of 0.02 barely moves the stars outward, so they circle instead of
                    // drifting.
                    vel.orbitalY = new ParticleSystem.MinMaxCurve(2.5f);
                    // a point growing and dying rather than the dot a breath carries
                    var sol = stars.sizeOverLifetime;
                    // This replaces the curve Add set, on the module Add already enabled.
                    sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                        new Keyframe(0f, 0.8f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0.7f)));
                    break;

                // ---- the accents, one per element a worn legendary can have
                case VfxKind.AccentFire:
                    // Each accent is a burst of particles, a ring pushed out flat, and three
                    // large, slow glow particles.
                    Add(root, "embers", new Color(1.00f, 0.50f, 0.15f), 16, 0f, 1.2f,  1.4f,  0.10f, -.25f, 0.5f,  .70f);
                    Ring(root, new Color(1.00f, 0.55f, 0.20f), 14, 2.4f,  0.12f, .6f);
                    Add(root, "glow", new Color(1.00f, 0.45f, 0.10f), 3, 0f, 1.1f,  0.1f,  0.5f,   -.05f, 0.3f,  .30f);
                    break;
                case VfxKind.AccentFrost:
                    // Frost: flakes and a rim.
                    Add(root, "flakes", new Color(0.55f, 0.80f, 1.00f), 16, 0f, 1.4f,  1.0f,  0.10f,  .1f,  0.6f,  .70f);
                    Ring(root, new Color(0.60f, 0.85f, 1.00f), 14, 2.2f,  0.11f,  .6f);
                    Add(root, "glow", new Color(0.50f, 0.78f, 1.00f), 3, 0f, 1.2f,  0.1f,  0.5f,   0f,   0.3f,  .30f);
                    break;
                case VfxKind.AccentLightning:
                    Add(root, "sparks", new Color(0.30f, 0.50f, 1.00f), 18, 0f, 0.7f, 2.8f, 0.13f, 0f, 0.3f, .90f);
                    Ring(root, new Color(0.35f, 0.55f, 1.00f), 14, 3.2f, 0.12f, .8f);
                    Add(root, "glow", new Color(0.35f, 0.50f, 1.00f), 3, 0f, 0.8f, 0.1f, 0.55f, 0f, 0.2f, .35f);
                    break;
                case VfxKind.AccentPoison:
                    Add(root, "spores", new Color(0.40f, 0.80f, 0.20f), 16, 0f, 1.6f,  0.7f,  0.12f, -.08f, 0.6f, .65f);
                    // The poison and spirit rings burst MostLive, 12, which is two fewer than the
                    // fire, frost and lightning rings.
                    Ring(root, new Color(0.45f, 0.80f, 0.25f), MostLive, 1.8f,  0.13f,  .55f);
                    Add(root, "glow", new Color(0.35f, 0.75f, 0.15f), 3, 0f, 1.4f,  0.1f,  0.55f,  -.05f, 0.3f,  .30f);
                    break;
                case VfxKind.AccentSpirit:
                    Add(root, "wisps", new Color(0.60f, 0.40f, 0.90f), 16, 0f, 1.6f,  0.7f,  0.12f, -.1f,  0.6f,  .65f);
                    Ring(root, new Color(0.65f, 0.45f, 0.95f), MostLive, 2.0f,  0.12f,  .55f);
                    Add(root, "glow", new Color(0.55f, 0.35f, 0.90f), 3, 0f, 1.4f,  0.1f,  0.55f, -.1f,   0.3f,  .30f);
                    break;
            }
            return root;
        }

        // A flat ring pushed out from the middle of the body.
        private static void Ring(GameObject parent, Color tint, int burst, float speed, float size, float alpha)
        {
            // Every ring part lives 0.9 seconds, ignores gravity and starts from a circle of
            // radius 0.25.
            var shape = Add(parent, "ring", tint, burst, 0f, 0.9f, speed, size, 0f, 0.25f, alpha).shape;
            shape.shapeType = ParticleSystemShapeType.Circle;       // a ring pushed out of the circle
            shape.rotation = new Vector3(90f, 0f, 0f);                // lying flat, not an upright edge
            shape.radiusThickness = 0f;                               // only from the rim outward
        }

        /// <summary>
        /// Numbers clones only for their names, so copies of one template are told apart.
        /// </summary>
        private static int _made;

        /// <summary>
        /// Walking backwards lets RemoveAt leave the unvisited entries in place.
        /// </summary>
        private static void Settle()
        {
            for (int i = _running.Count - 1; i >= 0; i--)
            {
                Live v = _running[i];
                // A body that still exists and is inside its time is kept. One past Until goes to
                // the pool, and one already destroyed is simply dropped.
                if (v.Body != null && Time.time < v.Until) continue;
                _running.RemoveAt(i);
                if (v.Body == null) continue;
                // The body is unparented first, so when pooled it no longer rides on, or is
                // destroyed with, the object it followed.
                v.Body.transform.SetParent(null, false);
                v.Body.SetActive(false);
                Stack<GameObject> pool;
                if (!_idle.TryGetValue(v.Key, out pool)) { pool = new Stack<GameObject>(4); _idle[v.Key] = pool; }
                // Each key keeps at most 4 idle bodies, and any further returning body is
                // destroyed.
                if (pool.Count < 4) pool.Push(v.Body);
                else UnityEngine.Object.Destroy(v.Body);
            }
        }

        /// <summary>
        /// Holds templates by key (see Play for how the key is made). A destroyed template reads as
        /// null and is built again.
        /// </summary>
        private static readonly Dictionary<int, GameObject> _templates = new Dictionary<int, GameObject>();
        /// <summary>
        /// Holds idle, inactive bodies, one stack per key, so a body is only reused for the kind
        /// and source it was cloned for.
        /// </summary>
        private static readonly Dictionary<int, Stack<GameObject>> _idle = new Dictionary<int, Stack<GameObject>>();
        /// <summary>
        /// Holds the bodies playing now, with the time each one ends; its Count is what MostLive
        /// limits.
        /// </summary>
        private static readonly List<Live> _running = new List<Live>(MostLive);

        // level picks a size other than the configured one; source 1 asks for the pack's body, 0 for the built
        // one, and a negative source leaves it to PackKinds
        internal static bool Play(VfxKind kind, Vector3 at, Transform follow = null, float scale = 1f,
                                   int level = -1, int source = -1)
        {
            // While LegendFx.Blind is set nothing plays, and nothing is settled either.
            if (LegendFx.Blind) return false;
            // Settling first frees the slots of expired bodies before the MostLive check.
            Settle();

            Camera cam = Camera.main;
            // Without a main camera the distance check is skipped.
            if (cam != null && (cam.transform.position - at).sqrMagnitude > FarAway * FarAway) return false;
            if (_running.Count >= MostLive) return false;

            // A source of 1 forces the pack and 0 forces the built body; only a negative source
            // consults PackKinds.
            bool pack = source == 1 || (source < 0 && PackKinds.Contains(kind));
            // Two keys per kind keep pack and built bodies apart: a kind whose value is 5 uses key
            // 10 when built and 11 from the pack.
            int key = (int)kind * 2 + (pack ? 1 : 0);
            GameObject template;
            if (!_templates.TryGetValue(key, out template) || template == null)
            {
                template = Build(kind, pack);
                _templates[key] = template;
            }

            GameObject body = null;
            Stack<GameObject> pool;
            // A pooled body is taken before any new clone is made.
            if (_idle.TryGetValue(key, out pool) && pool.Count > 0) body = pool.Pop();
            if (body == null)
            {
                body = UnityEngine.Object.Instantiate(template);
                body.name = template.name + "_" + (++_made);
            }

            // Parenting comes before the world position is set, so the body lands at at whether or
            // not it follows something; with follow null it sits at the root.
            body.transform.SetParent(follow, false);
            body.transform.position = at;
            body.SetActive(true);

            var pv = body.GetComponent<VfxBody>();
            // A body first gets a VfxBody here, and Capture records the template's own values,
            // which stay the base for every later size.
            if (pv == null) { pv = body.AddComponent<VfxBody>(); pv.Capture(); }
            // A negative or out-of-range level falls back to the configured Step.
            int l = level >= 0 && level < Sizes.Length ? level : Step;
            // For the scale below, at Epic with scale 1 the body grows to 1 + 1.1 * 0.5 = 1.55,
            // and the result is held between 0.3 and 3.
            pv.Apply(CountBy[l], SizeBy[l], BrightBy[l]);
            // the whole body grows with the size only half as fast as its particles do
            body.transform.localScale = Vector3.one * Mathf.Clamp(scale * (1f + (SizeBy[l] - 1f) * .5f), 0.3f, 3f);
            pv.Run();

            // The body is kept 0.6 seconds past its Length before Settle pools it; a Faint body is
            // held 4.6 seconds.
            _running.Add(new Live { Body = body, Key = key, Until = Time.time + Length(kind) + 0.6f });
            // Counts only plays that actually started.
            Played++;
            return true;
        }

        // ------------------------------------------------------------------ onto a kind of moment

        internal static int Played;

        // A player going down: stars when forced, drifting motes otherwise, and a camera shake at the larger sizes.
        internal static void Faint(Player player, bool forced)
        {
            // Nothing happens unless StatusOn holds, and that includes the shake.
            if (StatusOn && player != null)
            {
                // The body appears 0.8 units above the player and does not follow them.
                Play(forced ? VfxKind.Dizzy : VfxKind.Faint, player.transform.position + Vector3.up * 0.8f);
                // The shake always uses the configured Step: Big gives 0.012 and Epic 0.030 within
                // radius 6, and smaller sizes skip it.
                float amp = ShakeBy[Step];
                if (amp > 0f && GameCamera.instance != null)
                    GameCamera.instance.AddShake(player.transform.position, 6f, amp, false);
            }
        }

        private static readonly ConditionalWeakTable<Character, Stamp> Stamps = new ConditionalWeakTable<Character, Stamp>();

        private sealed class Stamp { internal float Fear, Dizzy; }

        private sealed class Live
        {
            internal GameObject Body;
            internal int Key;
            internal float Until;
        }

        // kinds played from the pack bundle unless asked otherwise
        internal static readonly HashSet<VfxKind> PackKinds = new HashSet<VfxKind> { VfxKind.AccentLightning };

        private static readonly AccessTools.FieldRef<SEMan, Character> OwnerOf =
            SafeAccess.FieldRef<SEMan, Character>("m_character");

        // What a prefab's name says it is. Deliberately loose.
        private static string FamilyOf(string name)
        {
            // Checks run in order and the first match wins. A name holding both thunder and ice
            // counts as lightning, fire_ice counts as frost, and no match gives plain.
            name = name.ToLowerInvariant();
            if (name.Contains("lightning") || name.Contains("eikthyr") || name.Contains("thunder")) return "lightning";
            if (name.Contains("ice") || name.Contains("frost") || name.Contains("frozen")) return "frost";
            if (name.Contains("fire") || name.Contains("cinder") || name.Contains("lava") || name.Contains("imp_")
                || name.Contains("ember")) return "fire";
            if (name.Contains("poison") || name.Contains("blob") || name.Contains("bonemass")) return "poison";
            if (name.Contains("ghost") || name.Contains("spirit") || name.Contains("dvergermage")
                || name.Contains("eitr")) return "spirit";
            return "plain";
        }

        // The worn legendary's element over an effect that was just made, unless the effect is of that element already.
        internal static void Accent(GameObject made, string prefabName)
        {
            // Accents are spaced at least 0.25 seconds apart. Names starting MP_, which the bodies
            // built here carry, never get one.
            if (!AccentsOn || made == null || string.IsNullOrEmpty(prefabName) || Time.time < _nextAccent
                || prefabName.StartsWith("MP_")) return;

            Legend legend = LegendFx.Wearing != null ? SupporterLegendaries.Of(LegendFx.Wearing) : null;
            if (legend == null) return;

            // The element's lowercased name is compared with FamilyOf's word for the effect, so a
            // fire legendary adds nothing to a fire effect.
            string element = legend.Element.ToString().ToLowerInvariant();
            if (element == FamilyOf(prefabName)) return;

            VfxKind kind;
            switch (element)
            {
                case "fire":      kind = VfxKind.AccentFire; break;
                case "frost":     kind = VfxKind.AccentFrost; break;
                case "lightning": kind = VfxKind.AccentLightning; break;
                case "poison":    kind = VfxKind.AccentPoison; break;
                case "spirit":    kind = VfxKind.AccentSpirit; break;
                // An element without a listed accent gets none, and the throttle is not started.
                default:          return;
            }

            // The throttle starts only once an accent has actually been chosen.
            _nextAccent = Time.time + 0.25f;
            // The scale comes from the effect's x scale, held to 0.5–1.5, times 1.8: an effect at
            // scale 1 gives 1.8. Play then multiplies that by the size factor and holds it at 3.
            Play(kind, made.transform.position + Vector3.up * 0.2f, null,
                 Mathf.Clamp(made.transform.localScale.x, 0.5f, 1.5f) * 1.8f);
        }
    }
}
