/*
 * What Ember and Rime, the twin axes, share: Burn and Chill shape a thrown axe's hit (half of its
 * cut becomes fire or frost), Struck counts the axes' strikes until the beam of fire and frost is
 * on offer, and Tame strips the game's own damage and side effects from a cloned area or shot.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class ZeroTwinAxes
    {
        internal static void Burn(HitData hit)
        {
            if (hit == null) return;
            float half = hit.m_damage.m_slash * 0.5f;
            hit.m_damage.m_slash -= half;
            hit.m_damage.m_fire += half;
        }

        internal static void Chill(HitData hit)
        {
            if (hit == null) return;
            float half = hit.m_damage.m_slash * 0.5f;
            hit.m_damage.m_slash -= half;
            hit.m_damage.m_frost += half;
        }

        // Every strike counts. Once the count reaches the number wanted (drawn between Low and
        // High), the beam is warm for Window seconds and the count starts again.
        internal static void Struck(Player owner, ItemDrop.ItemData item, Character who)
        {
            TwinBeam beam = LegendLibrary.StateOf<TwinBeam>(SupporterLegendaries.Of(item), "twin_beam");
            if (beam == null || who == null) return;
            if (beam.Wants <= 0) beam.Wants = Random.Range(beam.Low, beam.High + 1);
            beam.Swings++;
            if (beam.Swings < beam.Wants) return;
            beam.Swings = 0;
            beam.Wants = 0;
            beam.Warm = Time.time + beam.Window;
            beam.Pressed = 0f;
            beam.Tried = false;
        }

        internal static void Tame(Aoe area, string name)
        {
            if (area == null) return;
            area.m_name = name;
            area.m_useAttackSettings = false;
            area.m_damage = new HitData.DamageTypes();
            area.m_damagePerLevel = new HitData.DamageTypes();
            area.m_hitOwner = false;
            area.m_hitFriendly = false;
            area.m_canRaiseSkill = false;
            area.m_statusEffect = "";
            area.m_statusEffectIfBoss = "";
            area.m_statusEffectIfPlayer = "";
        }

        internal static void Tame(Projectile shot)
        {
            if (shot == null) return;
            shot.m_damage = new HitData.DamageTypes();
            shot.m_aoe = 0f;
            shot.m_hitOwner = false;
            shot.m_hitFriendly = false;
            shot.m_statusEffect = "";
            shot.m_spawnOnHit = null;
            shot.m_randomSpawnOnHit = new System.Collections.Generic.List<GameObject>();
            shot.m_respawnItemOnHit = false;
            shot.m_spawnItem = null;
        }
    }
}
