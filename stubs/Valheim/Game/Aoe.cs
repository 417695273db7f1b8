// Stand-in for the game's Aoe: an area that hits the characters inside its radius, once or every
// m_hitInterval seconds, for m_ttl seconds.
using System.Collections.Generic;
using UnityEngine;

public class Aoe : MonoBehaviour
{
    public string m_name = "";
    public bool m_useAttackSettings = true;
    public HitData.DamageTypes m_damage;
    public HitData.DamageTypes m_damagePerLevel;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public string m_statusEffect = "";
    public string m_statusEffectIfBoss = "";
    public string m_statusEffectIfPlayer = "";
    public bool m_hitOwner;
    public bool m_hitSame;
    public bool m_hitFriendly = true;
    public bool m_hitEnemy = true;
    public bool m_hitCharacters = true;
    public bool m_hitProps = true;
    public bool m_hitTerrain;
    public bool m_useTriggers;
    public bool m_canRaiseSkill = true;
    public float m_radius = 4f;
    public float m_ttl = 4f;
    public float m_ttlMax;
    public float m_hitInterval = 1f;
    public EffectList m_hitEffects = new EffectList();

    private Character m_owner;
    private int m_level;
    private float m_hitTimer;
    private readonly List<Character> m_hitList = new List<Character>();

    /// <summary>
    /// Only the owner and the hit's damage are taken here. The velocity, hitNoise, item and ammo
    /// arguments are ignored.
    /// </summary>
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        if (hitData != null && m_useAttackSettings) m_damage = hitData.m_damage;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        m_hitTimer -= dt;
        if (m_hitTimer <= 0f)
        {
            m_hitTimer = m_hitInterval;
            CheckHits();
        }
        m_ttl -= dt;
        if (m_ttl <= 0f) Destroy(gameObject);
    }

    private void CheckHits()
    {
        // Only characters are hit. m_hitProps, m_hitTerrain and m_useTriggers are never read,
        // whereas the game's Aoe also damages destructible props found by a physics overlap.
        if (!m_hitCharacters) return;
        foreach (Character c in new List<Character>(Character.GetAllCharacters()))
        {
            if (c == null || c.IsDead()) continue;
            if (c == m_owner && !m_hitOwner) continue;
            if (!m_hitSame && m_hitList.Contains(c)) continue;
            if (Vector3.Distance(c.transform.position, transform.position) > m_radius) continue;
            m_hitList.Add(c);
            HitData hit = new HitData();
            hit.m_damage = m_damage;
            if (m_level > 1) hit.m_damage.Add(m_damagePerLevel, m_level - 1);
            hit.m_point = c.GetCenterPoint();
            hit.m_dir = (c.transform.position - transform.position).normalized;
            hit.m_pushForce = m_attackForce;
            hit.m_dodgeable = m_dodgeable;
            hit.m_blockable = m_blockable;
            hit.m_statusEffect = c.IsBoss() && !string.IsNullOrEmpty(m_statusEffectIfBoss) ? m_statusEffectIfBoss
                : c.IsPlayer() && !string.IsNullOrEmpty(m_statusEffectIfPlayer) ? m_statusEffectIfPlayer : m_statusEffect;
            hit.SetAttacker(m_owner);
            c.Damage(hit);
            m_hitEffects.Create(hit.m_point, Quaternion.identity);
        }
    }
}
