/*
 * Applies a warm status to the local player in summer, driven by repeated Tick calls. Each call
 * measures the time since the previous one and checks whether the player is cooled by water,
 * wetness or a potion. It then checks whether the player stands unshaded in a hot biome at midday,
 * and adds to static sun or shade counters. Enough sun adds a stamina-slowing SE_Stats that Made
 * builds once, while enough shade, cooling or the end of summer removes it.
 */
using System;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // In summer, around noon, staying in the sun in a hot land makes you warm.
    // Warm makes stamina regenerate 15% slower.
    // Shade under a roof, in a shelter or near a tree prevents it, and so does getting wet or
    // drinking a potion, which also keeps you cool for a while afterwards.
    internal static class SummerHeat
    {
        internal static Synced<bool> Enabled;

        /// <summary>
        /// Warm and Drop find the effect by this hash, so it must come from the same string as
        /// EffectName, the name Made gives the effect.
        /// </summary>
        private static readonly int StatusHash = EffectName.GetStableHashCode();
        internal const string EffectName = "MP_SummerWarm";
        /// <summary>
        /// Names of existing status effects, tried in order; the first one found with an icon lends
        /// that icon to the warm effect.
        /// </summary>
        private static readonly string[] IconFrom = { "Warm", "Burning", "Rested" };
        internal const float StaminaRegen = 0.85f;      // 15% slower there
        internal const float NoonFrom = 0.40f, NoonTo = 0.60f; // the middle of the day
        internal const float SunNeeded = 20f;           // seconds in the sun, in hot land
        internal const float ShadeNeeded = 8f;          // seconds out of it before it gives up
        internal const float CoolFor = 120f;            // one wet thing blocks summer for this long after
        private const float TreeShade = 3.5f;
        private static SE_Stats _made;
        private static bool _added;
        /// <summary>
        /// Kept between Tick calls: sun and shade seconds so far, and the Time.time until which
        /// cooling blocks heat.
        /// </summary>
        private static float _sun, _shade, _coolUntil;

        internal static bool Warm(Player player)
        {
            return player != null && player.GetSEMan() != null && player.GetSEMan().HaveStatusEffect(StatusHash);
        }

        internal static bool Noon(float fraction)
        {
            // Both ends count: a fraction of 0.40 or 0.60 is noon, 0.39 is not.
            return fraction >= NoonFrom && fraction <= NoonTo;
        }

        internal static bool HotLand(Heightmap.Biome biome)
        {
            return biome == Heightmap.Biome.Meadows || biome == Heightmap.Biome.Plains || biome == Heightmap.Biome.AshLands;
        }

        // Swimming, standing in water, being wet or having a potion effect cools you.
        internal static bool Cooled(Player player)
        {
            if (player.IsSwimming() || player.InWater()) { return true; }
            SEMan seman = player.GetSEMan();
            if (seman == null) { return false; }
            if (seman.HaveStatusEffect(SEMan.s_statusEffectWet)) { return true; }
            var list = seman.GetStatusEffects();
            for (int i = 0; i < list.Count; i++)
            {
                StatusEffect status = list[i];
                // Any effect whose object name begins with Potion_ counts, compared ordinally so
                // case matters.
                if (status != null && status.name != null && status.name.StartsWith("Potion_", StringComparison.Ordinal)) { return true; }
            }
            return false;
        }

        // Indoors, in a shelter, under something - or close to a tree
        private const int MaxTrees = 24;
        /// <summary>
        /// Reused buffer for the tree check; when more than 24 colliders are in range, only the
        /// first 24 returned are examined.
        /// </summary>
        private static readonly Collider[] Nearby = new Collider[MaxTrees];
        /// <summary>
        /// Time.time of the previous Tick, or -1 before the first call.
        /// </summary>
        private static float _last = -1f;
        private static int _roofMask = -1;
        private static int _treeMask = -1;

        internal static bool Shaded(Player player)
        {
            if (player.InInterior() || player.InShelter()) { return true; }
            if (_roofMask < 0)
            {
                _roofMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "vehicle");
                _treeMask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            }
            // Casts a sphere of radius NoonFrom, 0.4, straight up from 2 units above the player's
            // position for 60 units; any hit on the roof layers, built pieces and vehicles
            // included, counts as cover.
            if (Physics.SphereCast(player.transform.position + Vector3.up * 2f, NoonFrom, Vector3.up, out RaycastHit hit, 60f, _roofMask, QueryTriggerInteraction.Ignore))
            {
                return true;
            }
            // Without cover, any collider within TreeShade, 3.5 units, with a TreeBase in its
            // parent chain gives shade.
            int found = Physics.OverlapSphereNonAlloc(player.transform.position, TreeShade, Nearby, _treeMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < found; i++)
            {
                Collider c = Nearby[i];
                if (c != null && c.GetComponentInParent<TreeBase>() != null) { return true; }
            }
            return false;
        }

        internal static bool InTheSun(Player player)
        {
            if (player == null || player.IsDead() || EnvMan.instance == null) { return false; }
            if (!HotLand(player.GetCurrentBiome())) { return false; }
            if (!Noon(EnvMan.instance.GetDayFraction()) || EnvMan.IsWet() || !EnvMan.IsDaylight()) { return false; }
            return !Shaded(player);
        }

        // Counts the time spent in the sun and in the shade, and gives or drops the warm status.
        // The step between two calls is capped at five seconds.
        internal static void Tick(bool seasonsActive)
        {
            Player player = Player.m_localPlayer;
            float now = Time.time;
            // The first call counts as one second, and later gaps are clamped, so a 30 second
            // pause adds only 5.
            float dt = _last < 0f ? 1f : Mathf.Clamp(now - _last, 0f, 5f);
            // Updated before the player check, so time with no player is not carried into the next
            // step.
            _last = now;
            if (player == null) { return; }
            bool summer = seasonsActive && Seasons.Is(Enabled, Seasons.Season.Summer);
            // While Survival.HeatActive is set, this heat is treated as off and any warm status is
            // removed.
            if (Survival.HeatActive) { summer = false; }
            if (!summer)
            {
                _sun = 0f;
                Drop(player);
                return;
            }
            if (Cooled(player))
            {
                // Each cooled call restarts the window: cooled at 100 seconds, sun counting
                // resumes at 220 and, with steady sun, warm comes at about 240.
                _coolUntil = now + CoolFor;
                _sun = 0f;
                Drop(player);
                return;
            }
            if (now < _coolUntil) { _sun = 0f; return; }
            if (InTheSun(player))
            {
                _shade = 0f;
                _sun += dt;
                // Sun time must be unbroken, because any call out of the sun zeroes it; with
                // one-second calls, 20 sunny calls in a row give warm.
                if (_sun >= SunNeeded && !Warm(player)) { Give(player); }
            }
            else
            {
                _sun = 0f;
                _shade += dt;
                // Only a sunny call zeroes _shade, so it grows over shaded calls until the next
                // sun; eight one-second calls drop warm.
                if (_shade >= ShadeNeeded) { Drop(player); }
            }
        }

        private static void Drop(Player player)
        {
            if (Warm(player)) { player.GetSEMan().RemoveStatusEffect(StatusHash, true); }
        }

        private static void Give(Player player)
        {
            SE_Stats made = Made();
            if (made != null) { player.GetSEMan().AddStatusEffect(made, true); }
        }

        private static SE_Stats Made()
        {
            if (_made == null)
            {
                // Kept in a static field and reused, so later calls only fill in the icon and
                // registration.
                _made = ScriptableObject.CreateInstance<SE_Stats>();
                _made.name = EffectName;
                _made.m_name = Loc.Token("weather1125_warm");
                _made.m_tooltip = Loc.Token("weather1125_warm_tip");
                _made.m_startMessage = Loc.Token("weather1125_warm_start");
                _made.m_startMessageType = MessageHud.MessageType.TopLeft;
                _made.m_ttl = 0f; // no timeout
                _made.m_staminaRegenMultiplier = StaminaRegen;
            }
            ObjectDB db = ObjectDB.instance;
            if (db != null && db.m_StatusEffects != null)
            {
                if (_made.m_icon == null)
                {
                    foreach (string name in IconFrom)
                    {
                        StatusEffect src = db.GetStatusEffect(name.GetStableHashCode());
                        if (src != null && src.m_icon != null) { _made.m_icon = src.m_icon; break; }
                    }
                }
                // Added whenever the current ObjectDB's list lacks it, so a later ObjectDB
                // instance also gets it.
                if (!db.m_StatusEffects.Contains(_made)) { db.m_StatusEffects.Add(_made); }
            }
            if (!_added)
            {
                // Set before the attempt, so a failed Jotunn registration is logged once and never
                // retried.
                _added = true;
                try { ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(_made, false)); }
                catch (Exception ex) { Plugin.Log.LogWarning("Summer heat could not register its Warm status with Jotunn, it still works on this game: " + ex.Message); }
            }
            return _made;
        }
    }
}
