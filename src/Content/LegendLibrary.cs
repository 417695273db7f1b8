/*
 * Every supporter legendary and the tuning of its powers, as a table in code. Each legend is found
 * by its item prefab (ByPrefab) and each power by its name (StateOf). Powers whose tuning is fixed
 * once made (readonly fields) are filled through With, which sets the named fields.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Holds the fixed set of legendaries, each built once by its own maker when the class is first
    /// used, and answers lookups against it. ByPrefab finds a legend by item prefab name, and
    /// StateOf then reads one of its powers by key and type. Every maker starts from Make and adds
    /// power objects under their keys, using With where fields are set by name through reflection.
    /// An exception thrown while building stops the class from initialising, so every later use of
    /// it fails too.
    /// </summary>
    internal static class LegendLibrary
    {
        /// <summary>
        /// Order sets lookup priority: ByPrefab returns the first legend whose prefab matches, so a
        /// repeated prefab name would hide the later entry.
        /// </summary>
        internal static readonly Legend[] All =
        {
            MakeStormwing(), MakeStormgrinder(), MakeZero(), MakeTwinAxes(), MakeDainsleif(), MakeHornswoggler()
        };

        // The power of that name on the legend, when it has one of that kind.
        internal static T StateOf<T>(Legend legend, string name) where T : class
        {
            object state;
            // A null legend or name, or a key the legend lacks, gives null rather than throwing.
            if (legend == null || name == null || !legend.Powers.TryGetValue(name, out state)) return null;
            // The as cast gives null when the stored power is of another type, e.g.
            // StateOf<StormCall>(stormgrinder, "worthy") is null because that key holds a
            // WorthRule.
            return state as T;
        }

        internal static Legend ByPrefab(string prefab)
        {
            // Null or empty prefab names end the search at once.
            if (string.IsNullOrEmpty(prefab)) return null;
            // A straight scan; == on strings is ordinal, so case must match exactly.
            foreach (Legend legend in All)
                if (legend.Prefab == prefab) return legend;
            return null;
        }

        // Sets the named fields of a power, read-only ones included, from name and value pairs.
        private static T With<T>(T state, params object[] pairs)
        {
            // Walks the pairs two at a time; a trailing name without a value is skipped, e.g.
            // With(x, "Count", 6, "Spread") sets Count and ignores Spread.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                // AccessTools.Field finds the field by name whatever its access; the name must be
                // a string, or the cast throws.
                FieldInfo field = AccessTools.Field(typeof(T), (string)pairs[i]);
                // A misspelled field name throws here rather than being ignored, so a typo in a
                // table entry stops the whole library from loading.
                if (field == null) throw new MissingFieldException(typeof(T).Name, (string)pairs[i]);
                // Reflection writes read-only fields as well; a value whose type does not fit the
                // field makes SetValue throw.
                field.SetValue(state, pairs[i + 1]);
            }
            return state;
        }

        /// <summary>
        /// Every legend gets exactly two tints, its own colour then the glow, the glow doubling as
        /// its halo colour, and all take models from the same bundle.
        /// </summary>
        private static Legend Make(string id, string prefab, HitData.DamageType element, Color tint, Color glow, int step)
        {
            return new Legend
            {
                Id = id,
                Prefab = prefab,
                Element = element,
                Tints = new[] { tint, glow },
                ModelBundle = "cysara_legends.bundle",
                HaloColour = glow,
                Step = step
            };
        }

        // A winged blade of the storm.
        private static Legend MakeStormwing()
        {
            // This one colour serves as the legend's tint and, further down, as the feathers'
            // skin.
            Color sky = new Color(0.55f, 0.75f, 1f, 1f);
            // Step 4 goes into Legend.Step, which sets how strong the halo shell is drawn.
            Legend legend = Make("stormwing", "MP_Stormwing", HitData.DamageType.Lightning, sky, new Color(0.75f, 0.9f, 1f, 1f), 4);
            // Keyed by the power's own Name constant, so StateOf with that constant finds it.
            legend.Powers[LegendWingBeat.Name] = new LegendWingBeat
            {
                Share = 0.35f, Distance = 8f, Lane = 1.5f, Push = 40f, Stagger = 1.5f, Stamina = 25f, Cooldown = 6f, Rush = 0.25f,
                Start = "vfx_lightning_start", Sound = "sfx_lightning_hit", Land = "vfx_lightning_hit", Hit = "vfx_HitSparks",
                Element = HitData.DamageType.Lightning
            };
            legend.Powers[LegendRollingThunder.Name] = new LegendRollingThunder
            {
                Links = 4, Gap = 0.15f, Range = 14f, Angle = 30f, Rays = 3, Width = 1.2f, Share = 0.25f, Push = 20f, Speed = 30f,
                Sparks = 6, Look = "vfx_lightning_hit", Sound = "sfx_lightning_hit", Spark = "vfx_HitSparks",
                Element = HitData.DamageType.Lightning, Chain = 3
            };
            // The named fields go through With as alternating name and value; the fields after it
            // are assigned plainly.
            LegendFeathers feathers = With(new LegendFeathers(), "Source", "bow_projectile", "Count", 6, "Spread", 25f,
                "Speed", 40f, "Range", 30f, "Lightning", 0.4f, "Pierce", 0.25f, "Push", 15f);
            feathers.Element = HitData.DamageType.Lightning;
            feathers.Second = HitData.DamageType.Pierce;
            feathers.Skin = sky;
            feathers.Core = new Color(1.2f, 1.8f, 3f, 1f);
            feathers.Hits = new[] { "vfx_HitSparks", "sfx_lightning_hit" };
            legend.Powers[LegendFeathers.Name] = feathers;
            legend.Powers[LegendEyeBeam.Name] = With(new LegendEyeBeam(), "Source", "staff_lightning_projectile", "Bolts", 6,
                "Gap", 0.15f, "Speed", 60f, "Spread", 3f, "Fire", 0.15f, "Lightning", 0.3f, "Push", 10f, "Storm", true);
            return legend;
        }

        // Thor's hammer: the storm call, its wrath, and the thunderclap of a full bar.
        private static Legend MakeStormgrinder()
        {
            Legend legend = Make("stormgrinder", "MP_Stormgrinder", HitData.DamageType.Lightning,
                new Color(0.7f, 0.55f, 1f, 1f), new Color(0.8f, 0.7f, 1f, 1f), 4);
            // These three powers use literal keys, so StateOf must be called with exactly these
            // strings; the dictionary compares them ordinally, case included.
            legend.Powers["worthy"] = new WorthRule { Key = "defeated_eikthyr" };
            legend.Powers["storm_call"] = new StormCall();
            legend.Powers["thunder_wrath"] = new ThunderWrath();
            // With fills the source and the numbers; element, burst, hit effects and colours
            // follow as plain assignments.
            LegendThunderclap clap = With(new LegendThunderclap(), "Source", "lightningAOE", "Share", 0.6f, "Radius", 6f,
                "Push", 60f);
            clap.Element = HitData.DamageType.Lightning;
            clap.BurstBrightness = 2f;
            clap.BurstScale = 1f;
            clap.Hits = new[] { "vfx_HitSparks" };
            clap.Skin = new Color(0.7f, 0.55f, 1f, 1f);
            clap.Core = new Color(1.6f, 1.2f, 3f, 1f);
            legend.Powers[LegendThunderclap.Name] = clap;
            LegendStormNova nova = With(new LegendStormNova(), "Source", "aoe_nova", "Share", 0.5f, "Life", 6f, "Radius", 8f,
                "Every", 1f);
            nova.Element = HitData.DamageType.Lightning;
            legend.Powers[LegendStormNova.Name] = nova;
            legend.Powers[LegendAegis.Name] = With(new LegendAegis(), "Source", "staff_shield_aoe", "Status", "Staff_shield",
                "Share", 0.5f, "PerSkill", 2f, "Cooldown", 30f, "Life", 15f);
            return legend;
        }

        // The frost bow.
        private static Legend MakeZero()
        {
            Legend legend = Make("zero", "MP_ZeroBow", HitData.DamageType.Frost,
                new Color(0.45f, 0.85f, 1f, 1f), new Color(0.7f, 0.95f, 1f, 1f), 4);
            // The frost bow's powers are made with their own defaults; no tuning is given here.
            legend.Powers["frost_arrows"] = new FrostArrows();
            legend.Powers["frost_wolves"] = new FrostWolves();
            legend.Powers["hoarfrost"] = new Hoarfrost();
            legend.Powers["blizzard_volley"] = new BlizzardVolley();
            legend.Powers["ice_lance"] = new IceLance();
            return legend;
        }

        // Ember and Rime, the twin axes of fire and frost.
        private static Legend MakeTwinAxes()
        {
            Legend legend = Make("zero_twinaxes", "MP_ZeroTwinAxes", HitData.DamageType.Fire,
                new Color(1f, 0.45f, 0.1f, 1f), new Color(0.45f, 0.85f, 1f, 1f), 4);
            // Only this legend sets Lit; the others keep the default zero alpha, which leaves
            // HaloColour to stand for their glow.
            legend.Lit = new Color(1f, 0.4f, 0.1f, 1f);
            legend.Powers["twin_blades"] = new TwinBlades
            {
                Skin = "MP_EmberRime", EmberHalo = new Color(1f, 0.45f, 0.1f, 1f), RimeHalo = new Color(0.45f, 0.85f, 1f, 1f),
                Strip = new[] { "fx_Berserkir_fire", "fx_Berserkir_frost" }
            };
            legend.Powers["twin_throw"] = new TwinThrow
            {
                Range = 18f, Speed = 24f, BackSpeed = 30f, BackShare = 0.5f, Radius = 0.6f, Stamina = 15f, Angle = 12f,
                Share = 0.8f, Spin = 900f, Meet = 1.5f, Carrier = "bow_projectile", EmberLook = "vfx_FireballHit",
                RimeLook = "fx_iceshard_hit", EmberGlow = new Color(1f, 0.45f, 0.1f, 1f), RimeGlow = new Color(0.45f, 0.85f, 1f, 1f)
            };
            legend.Powers["twin_beam"] = new TwinBeam
            {
                Low = 4, High = 6, Hold = 0.5f, Window = 6f, Rule = new BeamRule()
            };
            legend.Powers["twin_echo"] = new TwinEcho
            {
                Ground = "fx_fire_ground", Lance = "staff_iceshard_projectile", Fire = 0.2f, Frost = 0.2f, Radius = 4f,
                Lances = 6, Height = 12f, Spread = 3f, Gap = 0.1f, Speed = 30f, Push = 20f
            };
            return legend;
        }

        // The blade that cannot be sheathed without blood.
        private static Legend MakeDainsleif()
        {
            Legend legend = Make("dainsleif", "MP_Dainsleif", HitData.DamageType.Spirit,
                new Color(0.6f, 0.1f, 0.12f, 1f), new Color(0.9f, 0.2f, 0.2f, 1f), 4);
            legend.Powers["unclosing_cut"] = new UnclosingCut();
            legend.Powers["hjadningavig"] = new Hjadningavig();
            legend.Powers["hognis_oath"] = new HognisOath();
            legend.Powers["wound_ledger"] = new WoundLedger();
            return legend;
        }

        // The jester's lance, all pink and sparkle.
        private static Legend MakeHornswoggler()
        {
            Color pink = new Color(1f, 0.42f, 0.78f, 1f);
            // Step 3, one below every other legend here, gives this one a different halo shell
            // strength.
            Legend legend = Make("hornswoggler", "MP_Hornswoggler", HitData.DamageType.Lightning, pink,
                new Color(1f, 0.7f, 0.9f, 1f), 3);
            legend.Powers["fourth_wall_poke"] = new FourthWallPoke();
            legend.Powers["glitter_storm"] = new GlitterStorm();
            legend.Powers["hornswoggle"] = new Hornswoggle();
            legend.Powers["shiny_finish"] = new ShinyFinish();
            legend.Powers["unicorn_herd"] = new UnicornHerd();
            return legend;
        }
    }
}
