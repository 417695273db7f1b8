/*
 * Holds the settings and actions of four legendary powers: wing beat, rolling thunder, parry
 * feathers and eye beam. Each scales its damage from StormwingPowers.Might of the wielded item
 * times a share, rounded to whole points. The feather and eye-beam powers each clone one of the
 * game's projectile prefabs once in Setup, strip its own damage and side effects, register it with
 * Jotunn, and keep it in Made for firing. Eye beam's Open starts a coroutine that looses Bolts
 * shots from the player's eye and aims each one anew.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class LegendWingBeat
    {

        internal const string Name = "wing_beat";
        internal float Share;
        internal float Distance;
        internal float Lane;
        internal float Push;
        internal float Stagger;
        internal float Stamina;
        internal float Cooldown;
        internal float Rush;
        internal string Start;
        internal string Sound;
        internal string Land;
        internal string Hit;
        internal HitData.DamageType Element;
        internal float ReadyAt;

        /// <summary>
        /// Might times Share, rounded to whole points; might 120 with Share 0.35 gives 42.
        /// </summary>
        internal float Bite(ItemDrop.ItemData item)
        {
            return Mathf.Round(StormwingPowers.Might(item) * Share);
        }

        /// <summary>
        /// Each number is rounded to an integer before it fills the localized line, and
        /// LegendCharge.Key picks the key from the legend and the two names given.
        /// </summary>
        internal string Describe(ItemDrop.ItemData item, Legend legend)
        {
            return Loc.T(LegendCharge.Key(legend, "_power_wing_beat", "legend_power_wing_beat"),
                Mathf.RoundToInt(Distance), Mathf.RoundToInt(Bite(item)),
                Mathf.RoundToInt(Stamina), Mathf.RoundToInt(Cooldown));
        }
    }

    internal sealed class LegendRollingThunder
    {

        internal const string Name = "rolling_thunder";
        internal int Links;
        internal float Gap;
        internal float Range;
        internal float Angle;
        internal int Rays;
        internal float Width;
        internal float Share;
        internal float Push;
        internal float Speed;
        internal int Sparks;
        internal string Look;
        internal string Sound;
        internal string Spark;
        internal HitData.DamageType Element;
        internal int Chain;
        internal float LastAt;

        /// <summary>
        /// Same formula as the wing beat, so both read the same might from the item.
        /// </summary>
        internal float Bite(ItemDrop.ItemData item)
        {
            return Mathf.Round(StormwingPowers.Might(item) * Share);
        }
    }

    /// <summary>
    /// A perfect parry looses these.
    /// </summary>
    internal sealed class LegendFeathers
    {

        internal const string Name = "parry_feathers";

        /// <summary>
        /// Appended to the legend's prefab name, this gives each legend its own feather clone.
        /// </summary>
        internal const string Tail = "_Feather";

        internal readonly string Source;
        internal readonly int Count;
        internal readonly float Spread;
        internal readonly float Speed;
        internal readonly float Range;
        internal readonly float Lightning;
        internal readonly float Pierce;
        internal readonly float Push;
        internal HitData.DamageType Element;
        internal HitData.DamageType Second;
        internal Color Skin;
        internal Color Core;
        internal string[] Hits;
        internal GameObject Made;

        /// <summary>
        /// Reuses a clone already registered under the same name, so a second Setup does not clone
        /// again. Returns false and leaves Made unset when the source is missing or has no
        /// Projectile, or when cloning fails.
        /// </summary>
        internal bool Setup(Legend legend)
        {
            string prefab = legend.Prefab + Tail;
            GameObject clone = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefab);
            if (clone == null)
            {
                GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Source);
                if (source == null || source.GetComponent<Projectile>() == null)
                {
                    Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Source
                        + " to make " + legend.Prefab + "'s parry shots from, so a perfect"
                        + " parry looses none. Everything else is unaffected.");
                    return false;
                }
                clone = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(prefab, source);
                if (clone == null) return false;
                Projectile shot = clone.GetComponent<Projectile>();
                // The prefab deals nothing by itself; the real damage comes per shot from Bite,
                // which scales with the item.
                shot.m_damage = new HitData.DamageTypes();
                shot.m_aoe = 0f;
                // Light gravity gives the feathers a slight drop, unlike the straight eye-beam
                // bolts.
                shot.m_gravity = 1.2f;
                shot.m_drag = 0f;
                // Lifetime is the travel time over Range plus 0.3 s; Range 30 at Speed 40 gives
                // 1.05 s. Speed is floored at 1 so a zero or negative speed cannot divide by zero
                // or give a negative lifetime.
                shot.m_ttl = Range / Mathf.Max(Speed, 1f) + 0.3f;
                shot.m_hitOwner = false;
                shot.m_hitFriendly = false;
                shot.m_noDamageFriendly = true;
                shot.m_dodgeable = true;
                shot.m_blockable = true;
                shot.m_attackForce = Push;
                // Clears the source's status effect, spawns and item drops, so a shot only deals
                // its own hit and plays the Hits effects.
                shot.m_statusEffect = "";
                shot.m_spawnOnHit = null;
                shot.m_randomSpawnOnHit = new System.Collections.Generic.List<GameObject>();
                shot.m_respawnItemOnHit = false;
                shot.m_spawnItem = null;
                shot.m_canHitWater = false;
                shot.m_hitEffects = StormwingPowers.Effects(Hits);
                // A small shadowless point light, 2.4 m in range, in a lamp shade derived from
                // Skin.
                Light lamp = FxCalm.Calm(clone.AddComponent<Light>());
                lamp.type = LightType.Point;
                lamp.color = StormwingPowers.Lamp(Skin);
                lamp.range = 2.4f;
                lamp.intensity = 1.8f;
                lamp.shadows = LightShadows.None;
                StormwingPowers.Tint(clone, Skin, Core);
                // Once registered, the GetPrefab lookup at the top finds this clone on later
                // calls.
                Jotunn.Managers.PrefabManager.Instance.AddPrefab(
                    new Jotunn.Entities.CustomPrefab(clone, false));
            }
            Made = clone;
            return true;
        }

        /// <summary>
        /// Two elements are added together, each rounded separately; might 100 with Lightning 0.4
        /// and Pierce 0.25 gives 40 of Element plus 25 of Second.
        /// </summary>
        internal HitData.DamageTypes Bite(ItemDrop.ItemData item)
        {
            float might = StormwingPowers.Might(item);
            HitData.DamageTypes bite = JarlPowers.Of(Element, Mathf.Round(might * Lightning));
            bite.Add(JarlPowers.Of(Second, Mathf.Round(might * Pierce)));
            return bite;
        }
    }

    internal sealed class LegendEyeBeam
    {

        internal const string Name = "eye_beam";
        internal const string Tail = "_EyeBeam";

        /// <summary>
        /// Multiplies the source projectile's own lifetime, so a bolt lives 1.6 times as long as
        /// the original shot.
        /// </summary>
        private const float Reach = 1.6f;
        internal readonly string Source;
        internal readonly int Bolts;
        internal readonly float Gap;
        internal readonly float Speed;
        internal readonly float Spread;
        internal readonly float Fire;
        internal readonly float Lightning;
        internal readonly float Push;
        internal readonly bool Storm;
        internal GameObject Made;

        internal bool Setup(Legend legend)
        {
            string prefab = legend.Prefab + Tail;
            GameObject clone = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefab);
            if (clone == null)
            {
                GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Source);
                if (source == null || source.GetComponent<Projectile>() == null)
                {
                    Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Source
                        + " to make " + legend.Prefab + "'s Eye of the Storm from, so"
                        + " the eye stays shut. Everything else is unaffected.");
                    return false;
                }
                clone = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(prefab, source);
                if (clone == null) return false;
                Projectile shot = clone.GetComponent<Projectile>();
                shot.m_damage = new HitData.DamageTypes();
                shot.m_aoe = 0f;
                // No gravity, so the bolts fly straight along their heading.
                shot.m_gravity = 0f;
                shot.m_drag = 0f;
                shot.m_hitOwner = false;
                shot.m_hitFriendly = false;
                shot.m_noDamageFriendly = true;
                shot.m_dodgeable = true;
                shot.m_blockable = true;
                shot.m_attackForce = Push;
                shot.m_statusEffect = "";
                shot.m_spawnOnHit = null;
                shot.m_randomSpawnOnHit = new System.Collections.Generic.List<GameObject>();
                shot.m_respawnItemOnHit = false;
                shot.m_spawnItem = null;
                // Scales the lifetime the clone took over from the source, rather than setting a
                // fixed one.
                shot.m_ttl *= Reach;
                // The core colour is above 1 in every channel, an HDR value that glows brighter
                // than plain white.
                if (Storm)
                {
                    StormwingPowers.Tint(clone, new Color(0.7f, 0.86f, 1f, 1f),
                        new Color(1.3f, 2.2f, 3.6f, 1f), StormwingPowers.Lamp(StormwingPowers.StormSkin));
                }
                Jotunn.Managers.PrefabManager.Instance.AddPrefab(
                    new Jotunn.Entities.CustomPrefab(clone, false));
            }
            Made = clone;
            return true;
        }

        /// <summary>
        /// The bite of a single bolt; the driver looses more than one.
        /// </summary>
        internal HitData.DamageTypes Bite(ItemDrop.ItemData item)
        {
            float might = StormwingPowers.Might(item);
            // Fire and lightning come from separate shares of the same might, each rounded on its
            // own.
            return new HitData.DamageTypes
            {
                m_fire = Mathf.Round(might * Fire),
                m_lightning = Mathf.Round(might * Lightning)
            };
        }

        internal void Open(Player player, ItemDrop.ItemData item)
        {
            // Nothing happens before Setup has made the prefab, so a missing source quietly leaves
            // the power off.
            if (Made == null || player == null || item == null) return;
            StormwingPowers.Run(Stream(player, item));
        }

        private IEnumerator Stream(Player player, ItemDrop.ItemData item)
        {
            // Damage is fixed once at the start, so every bolt in the burst bites the same.
            HitData.DamageTypes bite = Bite(item);
            // One flare and sound at the eye for the whole burst, not one per bolt.
            GameObject[] flare = StormwingPowers.Effects(new string[] { "sfx_goblinking_beam" })
                .Create(StormwingPowers.EyeOf(player), player.transform.rotation);
            LegendSound.Tune(flare);
            for (int i = 0; i < Bolts; i++)
            {
                // Checked before every bolt, so death or a destroyed player ends the burst early.
                if (player == null || player.IsDead()) yield break;
                Vector3 origin = StormwingPowers.EyeOf(player);
                Vector3 ahead = player.GetAimDir(origin);
                // Falls back to the facing direction when the aim is near zero length, since
                // LookRotation needs a non-zero vector.
                if (ahead.sqrMagnitude < 0.01f) ahead = player.transform.forward;
                // A random point in a disc of radius Spread becomes pitch (y) and yaw (x) degrees
                // around the aim; Spread 3 lets a bolt stray up to 3 degrees.
                Vector2 jitter = Random.insideUnitCircle * Spread;
                Vector3 heading =
                    Quaternion.LookRotation(ahead.normalized)
                    * Quaternion.Euler(jitter.y, jitter.x, 0f) * Vector3.forward;
                StormwingPowers.Shoot(Made, player, item, origin, heading, Speed, bite, Push);
                // Also waits after the last bolt, so the coroutine runs about Bolts times Gap
                // seconds.
                yield return new WaitForSeconds(Gap);
            }
        }

        /// <summary>
        /// The found description's slot, with the burst naming its own count and tempo.
        /// </summary>
        internal string Describe(ItemDrop.ItemData item, Legend legend)
        {
            // The second slot is the burst's length, Bolts times Gap, with at most one decimal in
            // invariant culture; 6 bolts at 0.15 s reads 0.9.
            HitData.DamageTypes bite = Bite(item);
            return Loc.T(LegendCharge.Key(legend, "_power_eye_beam", "legend_power_eye_beam"),
                Bolts, (Bolts * Gap).ToString("0.#", CultureInfo.InvariantCulture),
                Mathf.RoundToInt(bite.m_fire), Mathf.RoundToInt(bite.m_lightning));
        }
    }
}
