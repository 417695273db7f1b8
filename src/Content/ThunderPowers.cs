/*
 * Two area powers, each cloning an area-effect game prefab once per legend and registering the
 * clone with Jotunn. Thunderclap is a burst of Radius that hits enemies only, with no repeat
 * interval and hit effects passed through FxBurst.Quiet. Storm nova is a ring that lasts Life
 * seconds and hits again every Every seconds. Both clear the prefab's own damage and take their
 * real damage from Might of the item times Share. Drop spawns the nova clone at the player through
 * StormwingPowers.Area.
 */
using System.Linq;
using UnityEngine;

namespace CysaRa.Content
{
    internal sealed class LegendThunderclap
    {

        internal const string Name = "thunderclap";
        internal const string Tail = "_Clap";
        internal readonly string Source;
        internal readonly float Share;
        internal readonly float Radius;
        internal readonly float Push;
        internal float Look;
        internal float BurstBrightness;
        internal float BurstScale;
        internal int Stage;
        internal HitData.DamageType Element;
        internal string[] Hits;
        internal Color Skin;
        internal Color Core;
        internal GameObject Made;

        /// <summary>
        /// Makes the blast once, from the game's own.
        /// </summary>
        internal bool Setup(Legend legend)
        {
            string prefab = legend.Prefab + Tail;
            GameObject clone = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefab);
            if (clone == null)
            {
                GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Source);
                if (source == null)
                {
                    Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Source
                        + " to make " + legend.Prefab + "'s thunderclap from, so a"
                        + " full bar only empties. Everything else is unaffected.");
                    return false;
                }
                clone = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(prefab, source);
                if (clone == null) return false;
                // Uses the source's own Aoe when it has one and adds a new one otherwise, so any
                // prefab can serve as the source.
                Aoe area = clone.GetComponent<Aoe>() ?? clone.AddComponent<Aoe>();
                area.m_name = prefab;
                area.m_useAttackSettings = false;
                // Base and per-level damage are both cleared, so the clone deals nothing of its
                // own.
                area.m_damage = new HitData.DamageTypes();
                area.m_damagePerLevel = new HitData.DamageTypes();
                area.m_radius = Radius;
                area.m_ttl = 3f;
                // No repeat interval, and hitSame is off, so a single target is not struck again
                // by the same blast.
                area.m_hitInterval = 0f;
                area.m_hitOwner = false;
                area.m_hitSame = false;
                area.m_hitFriendly = false;
                area.m_hitEnemy = true;
                area.m_hitCharacters = true;
                area.m_hitProps = false;
                area.m_hitTerrain = false;
                area.m_useTriggers = false;
                area.m_attackForce = Push;
                area.m_dodgeable = true;
                area.m_blockable = true;
                area.m_canRaiseSkill = false;
                area.m_statusEffect = "";
                // BurstBrightness goes to FxBurst.Quiet together with the hit effect names.
                area.m_hitEffects = FxBurst.Quiet(Hits, BurstBrightness);
                // Skin's alpha acts as the switch: a fully clear skin leaves the source's colours
                // as they are.
                if (Skin.a > 0f) StormwingPowers.Tint(clone, Skin, Core);
                Jotunn.Managers.PrefabManager.Instance.AddPrefab(
                    new Jotunn.Entities.CustomPrefab(clone, false));
            }
            Made = clone;
            return true;
        }

        internal float Bite(ItemDrop.ItemData item)
        {
            // Might 80 with Share 0.6 gives 48.
            return Mathf.Round(StormwingPowers.Might(item) * Share);
        }

        /// <summary>
        /// The found description's slot, reading what the burst deals and reaches.
        /// </summary>
        internal string Describe(ItemDrop.ItemData item, Legend legend)
        {
            // The slots are the rounded damage and the rounded radius, in that order.
            return Loc.T(LegendCharge.Key(legend, "_power_thunderclap", "legend_power_thunderclap"),
                Mathf.RoundToInt(Bite(item)), Mathf.RoundToInt(Radius));
        }
    }

    internal sealed class LegendStormNova
    {

        internal const string Name = "storm_nova";
        internal const string Tail = "_Nova";
        internal readonly string Source;
        internal readonly float Share;
        internal readonly float Life;
        internal readonly float Radius;
        internal readonly float Every;
        internal HitData.DamageType Element;
        internal Color Skin;
        internal Color Core;
        internal GameObject Made;

        /// <summary>
        /// Makes the blast once, from the game's own.
        /// </summary>
        internal bool Setup(Legend legend)
        {
            string prefab = legend.Prefab + Tail;
            GameObject clone = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefab);
            if (clone == null)
            {
                GameObject source = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Source);
                if (source == null)
                {
                    Plugin.Log.LogWarning("Supporter legendaries: the game has no " + Source
                        + " to make " + legend.Prefab + "'s Storm Nova from, so the"
                        + " thunderclap leaves no ring. Everything else is unaffected.");
                    return false;
                }
                clone = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(prefab, source);
                if (clone == null) return false;
                // The same source-or-new Aoe choice as the thunderclap.
                Aoe area = clone.GetComponent<Aoe>() ?? clone.AddComponent<Aoe>();
                TimedDestruction timer = clone.GetComponent<TimedDestruction>();
                // The clone's own timed destruction could remove it before the ring ends, so a
                // timeout shorter than Life is raised to Life plus 1 s; timeout 2 with Life 6
                // becomes 7.
                if (timer != null && timer.m_timeout < Life) timer.m_timeout = Life + 1f;
                area.m_name = prefab;
                area.m_useAttackSettings = false;
                area.m_damage = new HitData.DamageTypes();
                area.m_damagePerLevel = new HitData.DamageTypes();
                area.m_radius = Radius;
                area.m_ttl = Life;
                area.m_ttlMax = 0f;
                // Every sets the gap between damage ticks for as long as the ring lasts.
                area.m_hitInterval = Every;
                area.m_hitOwner = false;
                area.m_hitSame = false;
                area.m_hitFriendly = false;
                area.m_hitEnemy = true;
                area.m_hitCharacters = true;
                area.m_hitProps = false;
                area.m_hitTerrain = false;
                area.m_useTriggers = false;
                area.m_canRaiseSkill = false;
                area.m_statusEffect = "";
                // The boss and player variants are cleared as well, so no target gets a status
                // from the ring.
                area.m_statusEffectIfBoss = "";
                area.m_statusEffectIfPlayer = "";
                if (Skin.a > 0f) StormwingPowers.Tint(clone, Skin, Core);
                Jotunn.Managers.PrefabManager.Instance.AddPrefab(
                    new Jotunn.Entities.CustomPrefab(clone, false));
            }
            Made = clone;
            return true;
        }

        internal float Bite(ItemDrop.ItemData item)
        {
            return Mathf.Round(StormwingPowers.Might(item) * Share);
        }

        internal void Drop(Player player, ItemDrop.ItemData item)
        {
            // Without a made prefab, a player or an item, nothing is spawned.
            if (Made == null || player == null || item == null) return;
            // The whole bite goes into one element; might 100 with Share 0.5 gives 50 of Element.
            HitData.DamageTypes bite = JarlPowers.Of(Element, Bite(item));
            // Spawned at the player's position to last Life seconds, with the same Radius handed
            // to FxBurst.Calm.
            FxBurst.Calm(StormwingPowers.Area(Made, player, item,
                player.transform.position, bite, Life), Radius);
        }
    }
}
