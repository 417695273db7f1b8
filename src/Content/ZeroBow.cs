/*
 * Holds the tuning for a legendary frost bow's powers and times how long the local player keeps
 * that bow at full draw. The power classes are settings holders fetched from a legend by name
 * through LegendLibrary.StateOf. A non-null Made marks a power whose prefab exists. ZeroBow.Tick
 * has to run every frame: it stamps _fullSince when the draw first reaches full and clears it as
 * soon as the draw drops or the weapon stops qualifying. Because of this, Held and HoldMarks read
 * a hold time that only grows during one unbroken full draw. Hush wraps a strike so that _quiet is
 * set only for its duration.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class FrostArrows
    {
        internal GameObject Made;
        internal int Shards = 5;
        internal float Share = 0.15f;
        internal float Cone = 28f;
        internal float Speed = 30f;
        internal float Life = 1.05f;
        internal float Draw = 0.5f;
        internal float Push = 10f;
        internal string Source = "staff_iceshard_projectile";
        internal string Hit = "fx_iceshard_hit";
    }

    internal sealed class FrostWolves
    {
        internal GameObject Made;
        internal float ReadyAt;
        internal int Wolves = 3;
        internal int GrownWolves = 4;
        internal float Range = 45f;
        internal float Share = 0.45f;
        internal float Speed = 18f;
        internal float Turn = 4f;
        internal float Burst = 3f;
        internal float BurstShare = 0.2f;
        internal float Stamina = 20f;
        internal float Cooldown = 7f;
        internal string Source = "hatchling_cold_projectile";
        internal string Howl = "sfx_fenring_howl";
        internal string Bite = "vfx_frostarrow_hit";
        internal string Slow = "Frost";
    }

    internal sealed class Hoarfrost
    {
        internal int Hits = 3;
        internal float Window = 4f;
        internal int Shards = 8;
        internal float Share = 0.2f;
        internal float Speed = 26f;
        internal float Life = 1.35f;
        internal float Hold = 1.5f;
        internal string Freeze = "Immobilized";
        internal string Look = "fx_fenring_icenova";
        internal string Sound = "sfx_ice_destroyed";
        /// <summary>
        /// Per-foe records keyed by the Character struck, each holding a hit tally and a time.
        /// </summary>
        readonly Dictionary<Character, RimeFoe> _rimed = new Dictionary<Character, RimeFoe>();
    }

    /// <summary>
    /// One foe's entry in Hoarfrost's map.
    /// </summary>
    internal sealed class RimeFoe
    {
        internal int Hits;
        internal float Until;
    }

    internal sealed class BlizzardVolley
    {
        internal GameObject Made;
        internal float ReadyAt;
        /// <summary>
        /// A ReadyAt left at its default 0 is ready at once; the volley is held back only while
        /// ReadyAt lies ahead of Time.time.
        /// </summary>
        internal bool Ready { get { return Time.time >= ReadyAt; } }
        internal float Hold = 0.9f;
        internal float Cooldown = 8f;
        internal int Shards = 30;
        internal float Radius = 11f;
        internal float Range = 70f;
        internal float Share = 0.14f;
        internal float Blast = 1.6f;
        internal float Lasts = 2.5f;
        internal float Height = 18f;
        internal float Speed = 40f;
        internal string Slow = "Frost";
        internal string Source = "staff_iceshard_projectile";
        internal string Ring = "fx_fenring_frost_hand_aoestart";
        internal string Sound = "sfx_dragon_coldbreath_start";
    }

    internal sealed class IceLance
    {
        internal GameObject Made;
        internal float Hold = 1.8f;
        internal float Share = 1.4f;
        internal float Range = 110f;
        internal float Speed = 70f;
        internal float Scale = 2.4f;
        internal int Shards = 4;
        internal float Nova = 9f;
        internal float NovaShare = 0.6f;
        internal string Freeze = "ImmobilizedLong";
        internal string Source = "bow_projectile_frost";
        internal string Launch = "fx_iceshard_launch";
        internal string Sound = "sfx_icestaff_start";
        internal string Burst = "fx_fenring_icenova";

        // Follows the lance while it flies and bursts where it was last seen
        IEnumerator Follow(Player player, ItemDrop.ItemData item, GameObject made, bool[] burst)
        {
            // Seeding last before the loop means a lance destroyed before the first frame still
            // bursts at its starting point.
            Vector3 last = made.transform.position;
            // Unity's overloaded null check turns true once the lance is destroyed, which ends the
            // loop. last then holds its position from the final frame it existed.
            while (made != null)
            {
                last = made.transform.position;
                yield return null;
            }
            // burst is a one-element array shared by reference with the caller, so the nova fires
            // at most once per lance. A dead or missing archer cancels it.
            if (burst[0] || player == null || player.IsDead())
            {
                yield break;
            }
            burst[0] = true;
            Detonate(player, item, last);
        }

        /// <summary>
        /// Damage is LegendKit.Roll at NovaShare 0.6, and the radius is Nova 9 times
        /// LegendGrowth.Reach, so a Reach of 1.5 gives 13.5.
        /// </summary>
        void Detonate(Player player, ItemDrop.ItemData item, Vector3 at)
        {
            OdinsTwinBlades.Show(Burst, at, LegendFx.Big(0.7f, 1f));
            var frost = new HitData.DamageTypes();
            frost.m_frost = LegendKit.Roll(player, item, NovaShare);
            // Filled by OdinsTwinBlades.Around; 16 is only the starting capacity.
            var foes = new List<Character>(16);
            OdinsTwinBlades.Around(player, at, Nova * LegendGrowth.Reach(item), foes);
            foreach (var foe in foes)
            {
                // Each foe is hit through Hush with push 50, aimed from the burst centre out to
                // the foe, and then given the Frost ailment.
                ZeroBow.Hush(player, item, foe, frost, 50f, foe.transform.position - at);
                OdinsTwinBlades.Ail(foe, "Frost");
            }
            Plugin.Detail("Supporter legendaries: the ice lance burst over " + foes.Count + ".");
        }
    }

    [HarmonyPatch]
    internal static class ZeroBow
    {
        internal const string ShardTail = "_Shard";
        internal const string LanceTail = "_IceLance";
        internal const string HailTail = "_Hail";
        internal const string WolfTail = "_FrostWolf";
        /// <summary>
        /// Draw fraction treated as full; a reading a hair under 1 still counts.
        /// </summary>
        const float Full = 0.999f;
        const float Stale = 2.5f;

        /// <summary>
        /// True only while a Hush strike is running.
        /// </summary>
        static bool _quiet;

        /// <summary>
        /// -1 means no full draw is being timed; otherwise this is the Time.time when the draw
        /// first reached Full.
        /// </summary>
        static float _fullSince = -1f;
        /// <summary>
        /// Each announcement fires once per full draw; both flags reset when the draw falls below
        /// Full.
        /// </summary>
        static bool _saidLance;
        static bool _saidBlizzard;

        static float _nextAt = -100f;
        enum Shot
        {
            Plain,
            Lance,
            Blizzard
        }
        static Shot _next;
        static float _draw;

        /// <summary>
        /// Callers treat a null result as the legend lacking that power.
        /// </summary>
        static T Power<T>(Legend legend, string name) where T : class
        {
            return LegendLibrary.StateOf<T>(legend, name);
        }

        // The local player's drawn bow carrying at least one of the frost powers
        static bool Mine(Player player, out ItemDrop.ItemData held, out Legend legend)
        {
            held = null;
            legend = null;
            // Only the local player's own bow counts
            if (player == null || player != Player.m_localPlayer)
            {
                return false;
            }
            // A bow is recognised by its attack's m_bowDraw flag, so any drawn weapon that
            // SupporterLegendaries.Of resolves to a legend can qualify.
            held = player.GetCurrentWeapon();
            legend = held != null ? SupporterLegendaries.Of(held) : null;
            if (legend == null || held.m_shared == null || held.m_shared.m_attack == null || !held.m_shared.m_attack.m_bowDraw)
            {
                return false;
            }
            // Any one of the five powers is enough; whether its prefab exists is checked later, by
            // the callers.
            return Power<FrostArrows>(legend, "frost_arrows") != null || Power<FrostWolves>(legend, "frost_wolves") != null
                || Power<Hoarfrost>(legend, "hoarfrost") != null || Power<BlizzardVolley>(legend, "blizzard_volley") != null
                || Power<IceLance>(legend, "ice_lance") != null;
        }

        // Strikes a foe with the quiet flag set, restoring it afterwards
        internal static void Hush(Player player, ItemDrop.ItemData item, Character who, HitData.DamageTypes bite, float push, Vector3 away)
        {
            // Any null argument, or a target LegendPowers.Foe rejects, returns without striking.
            if (player == null || item == null || who == null || !LegendPowers.Foe(player, who))
            {
                return;
            }
            // The previous value is saved rather than false written back, so a nested Hush cannot
            // clear the flag early. finally restores it even if Strike throws.
            var was = _quiet;
            _quiet = true;
            try
            {
                OdinsTwinBlades.Strike(player, item, who, bite, push, away);
            }
            finally
            {
                _quiet = was;
            }
        }

        /// <summary>
        /// Seconds spent at full draw, or 0 when no timer runs or the draw has slipped below Full.
        /// For example, _fullSince 10.0 at Time.time 12.0 gives 2.0, which is past both
        /// IceLance.Hold 1.8 and BlizzardVolley.Hold 0.9.
        /// </summary>
        static float Held(Player player)
        {
            return _fullSince >= 0 && player.GetAttackDrawPercentage() >= Full ? Time.time - _fullSince : 0;
        }

        // The hold times at which the charged shots become ready, for the
        // held-bow readout
        internal static bool HoldMarks(Player player, out float held, out float lance, out float volley)
        {
            // -1 marks a charged shot that is not on offer: no power, no prefab, or not yet ready.
            held = 0;
            lance = -1;
            volley = -1;
            Legend legend;
            ItemDrop.ItemData item;
            if (!Mine(player, out item, out legend))
            {
                return false;
            }
            var ice = Power<IceLance>(legend, "ice_lance");
            var blizzard = Power<BlizzardVolley>(legend, "blizzard_volley");
            // The lance waits on LegendCharge.Ready, while the volley uses its own ReadyAt
            // cooldown.
            if (ice != null && ice.Made != null && LegendCharge.Ready)
            {
                lance = ice.Hold;
            }
            if (blizzard != null && blizzard.Made != null && blizzard.Ready)
            {
                volley = blizzard.Hold;
            }
            // With neither shot on offer the result is false, so no readout is drawn even
            // mid-draw.
            if (lance < 0 && volley < 0)
            {
                return false;
            }
            held = Held(player);
            return true;
        }

        // Announces once per full draw when a charged shot is ready
        internal static void Tick()
        {
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            Legend legend;
            ItemDrop.ItemData item;
            // Leaving the bow drops the timer but keeps the said flags; those clear only when a
            // qualifying bow's draw falls below Full.
            if (!Mine(player, out item, out legend))
            {
                _fullSince = -1;
                return;
            }
            if (player.GetAttackDrawPercentage() < Full)
            {
                _fullSince = -1;
                _saidLance = false;
                _saidBlizzard = false;
                return;
            }
            // Stamped only on the first full-draw frame, so held keeps growing while the draw
            // stays full.
            if (_fullSince < 0)
            {
                _fullSince = Time.time;
            }
            var held = Time.time - _fullSince;
            var lance = Power<IceLance>(legend, "ice_lance");
            var volley = Power<BlizzardVolley>(legend, "blizzard_volley");
            if (lance != null && lance.Made != null && !_saidLance && LegendCharge.Ready && held >= lance.Hold)
            {
                // The ice lance comes before the blizzard
                _saidLance = true;
                LegendKit.Shout(player, "legend_zero_lance_ready");
            }
            else if (volley != null && volley.Made != null && !_saidBlizzard && volley.Ready && held >= volley.Hold)
            {
                _saidBlizzard = true;
                LegendKit.Say(player, "legend_zero_blizzard_ready");
            }
        }
    }
}
