/*
 * Holds the tuning values and a little runtime state for several legendary weapon abilities.
 * UnclosingCut and WoundLedger carry settings only. Hjadningavig and HognisOath also keep timers
 * and a live object, and their Tick methods take the wielding player, close an expired field or
 * oath and tell the player the outcome. HognisOath.Weight scales a blow by its target while an
 * oath runs.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Settings for a weapon's cutting projectile: its share of the blow, speed, range,
    /// cooldown, and the effects it plays.
    /// </summary>
    internal sealed class UnclosingCut
    {
        internal GameObject Made;

        internal float Share = 0.12f;
        internal float Speed = 46f, Range = 18f, Cooldown = 0.35f;
        internal int Wounds = 1;
        internal float Push = 6f;
        internal string Source = "bow_projectile";
        internal string Cast = "sfx_knife_swing";
        internal string Hit = "vfx_BloodHit";
        internal string Sound = "sfx_weapons_blood_impact";
        internal float Width = 0.05f, Length = 1.4f;

        private float _next;
    }

    /// <summary>
    /// A field opened around its owner for a while. When its time is up the field closes
    /// and the owner is told how much it fed on.
    /// </summary>
    internal sealed class Hjadningavig
    {
        internal int Wounds = 3;
        internal float Radius = 12f, Lasts = 8f;
        internal float Feed = 1.5f;
        internal float Most = 18f, Share = 0.6f;
        internal float Gain = 0.12f;
        internal float Reach = 7f;
        internal float Push = 30f, Stagger = 2f;
        internal float Cooldown = 25f;
        internal string Open = "vfx_corpse_destruction_large";
        internal string Rise = "vfx_DraugrSpawn";
        internal string Strike = "vfx_FallenWarrior_hit";
        internal string Sound = "sfx_Bonemass_spawn_draugr_start";
        internal string Fall = "sfx_fallenwarrior_death";

        private float _readyAt, _openedAt, _until;
        private int _fed;
        private Vector3 _centre;
        private DainnField _field;

        /// <summary>
        /// Does nothing while no field is open or its end time is still ahead. Once due, it closes
        /// the field and clears it, so a second Tick does nothing.
        /// </summary>
        internal void Tick(Player player)
        {
            if (_field == null) return;
            if (Time.time < _until) return;
            _field.Close();
            _field = null;
            // The fed count is reported only to a living player; the field closes either way.
            if (player != null && !player.IsDead())
                LegendKit.Say(player, "legend_dainsleif_field_done", _fed);
        }
    }

    /// <summary>
    /// An oath sworn against one enemy for a limited time. While it runs, blows against the
    /// sworn foe gain weight and blows against anyone else are cut. It is kept when the foe
    /// dies and lapses when time runs out.
    /// </summary>
    internal sealed class HognisOath
    {
        /// <summary>
        /// Needs a sworn foe who is alive and a time before the end. A dead foe or an expired timer
        /// stops the weight change at once, before Tick tidies up.
        /// </summary>
        internal bool Running => _sworn != null && !_sworn.IsDead() && Time.time < _until;

        internal float Reach = 9f, Pull = 7f, Lasts = 6f;
        internal float Gain = 0.45f;
        internal float Cut = 0.5f;
        internal float Share = 0.9f;
        internal int Wounds = 1;
        internal float Push = 40f, Stagger = 2.5f;
        internal string Bind = "vfx_BloodHit";
        internal string Look = "vfx_FallenWarrior_hit";
        internal string Sound = "sfx_frozenking_attackmelee_single_chainback";
        internal string Kept = "sfx_weapons_blood_enable";
        internal float Stamina = 12f;
        internal float Cooldown = 10f;

        private float _readyAt, _until;
        private Character _sworn;
        private DainnOath _thread;

        internal void Forget()
        {
            // Destroys the visible thread object and clears the foe and the timer, so Running
            // turns false and Tick becomes a no-op.
            if (_thread != null) UnityEngine.Object.Destroy(_thread.gameObject);
            _thread = null; _sworn = null; _until = 0f;
        }

        /// <summary>The weight of a blow against this target: raised against the sworn foe,
        /// cut against anyone else, and even while no oath runs.</summary>
        internal float Weight(Character who)
        {
            if (!Running || who == null) return 1f;
            // Example with Gain 0.45 and Cut 0.5: the sworn foe takes weight 1.45 and anyone else
            // 0.5. A negative Gain counts as 0, and a Cut above 1 gives weight 0.
            return who == _sworn ? 1f + Mathf.Max(0f, Gain) : Mathf.Clamp01(1f - Cut);
        }

        internal void Tick(Player player)
        {
            if (_sworn == null) return;
            // Death is checked before time, so a foe who dies as the oath expires counts as kept.
            if (_sworn.IsDead())
            {
                Dainsleif.Show(Kept, player.GetCenterPoint());
                LegendKit.Say(player, "legend_dainsleif_oath_kept");
                Forget();
                return;
            }
            // A lapsed oath goes through Forget as well, after the player is told.
            if (Time.time >= _until) { LegendKit.Say(player, "legend_dainsleif_oath_lapsed"); Forget(); }
        }
    }

    /// <summary>
    /// Settings for stacking wounds: how many may build up, what each one cuts and shares,
    /// and the effects played.
    /// </summary>
    internal sealed class WoundLedger
    {
        internal int Most = 10;
        internal float Cut = 0.08f;
        internal float Share = 0.3f;
        internal float Push = 60f, Stagger = 4f;
        internal string Look = "vfx_BloodDeath";
        internal string Sound = "sfx_backstab";
        internal string Full = "sfx_weapons_blood_enable";
    }
}
