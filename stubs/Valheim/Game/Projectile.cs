// Stand-in for the game's Projectile: a shot flying under gravity and drag until it hits a
// character (or its time runs out), dealing its damage there.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the shot each physics step by gravity and drag, then tests only characters, by the
/// distance from each centre to that step's path. Unlike the game's projectile, this one never
/// stops on terrain or other objects, so a shot flies on until it meets a character or its time
/// runs out.
/// </summary>
public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public bool m_hitOwner;
    public bool m_hitFriendly = true;
    public bool m_noDamageFriendly;
    public bool m_canHitWater;
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_drag;
    public float m_rayRadius;
    public EffectList m_hitEffects = new EffectList();
    public GameObject m_spawnOnHit;
    public List<GameObject> m_randomSpawnOnHit = new List<GameObject>();
    public bool m_respawnItemOnHit = true;
    public GameObject m_spawnItem;

    private Character m_owner;
    private Vector3 m_vel = Vector3.zero;
    private ItemDrop.ItemData m_weapon;
    private ItemDrop.ItemData m_ammo;
    private HitData m_originalHitData;
    private bool m_didHit;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_weapon = item;
        m_ammo = ammo;
        m_originalHitData = hitData;
        if (hitData != null) m_damage.Add(hitData.m_damage);
        if (velocity.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(velocity);
    }

    private void FixedUpdate()
    {
        if (m_didHit) return;
        float dt = Time.fixedDeltaTime;
        Vector3 from = transform.position;
        m_vel += Vector3.down * (m_gravity * dt);
        m_vel -= m_vel * Mathf.Clamp01(m_drag * dt);
        Vector3 to = from + m_vel * dt;
        transform.position = to;
        if (m_vel.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(m_vel);
        Character target = FindTarget(from, to);
        if (target != null) OnHit(target, target.GetCenterPoint());
        m_ttl -= dt;
        if (m_ttl <= 0f && !m_didHit) Destroy(gameObject);
    }

    private Character FindTarget(Vector3 from, Vector3 to)
    {
        float reach = Mathf.Max(0.5f, m_rayRadius + 0.5f);
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c == null || c.IsDead()) continue;
            if (c == m_owner && !m_hitOwner) continue;
            Vector3 centre = c.GetCenterPoint();
            Vector3 seg = to - from;
            float t = seg.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(centre - from, seg) / seg.sqrMagnitude) : 0f;
            if (Vector3.Distance(from + seg * t, centre) <= reach) return c;
        }
        return null;
    }

    private void OnHit(Character target, Vector3 point)
    {
        m_didHit = true;
        HitData hit = new HitData();
        hit.m_damage = m_damage;
        hit.m_point = point;
        hit.m_dir = m_vel.normalized;
        hit.m_pushForce = m_attackForce;
        hit.m_dodgeable = m_dodgeable;
        hit.m_blockable = m_blockable;
        hit.m_statusEffect = m_statusEffect;
        hit.m_ranged = true;
        hit.SetAttacker(m_owner);
        if (m_originalHitData != null) hit.m_skill = m_originalHitData.m_skill;
        target.Damage(hit);
        m_hitEffects.Create(point, Quaternion.identity);
        if (m_spawnOnHit != null) Instantiate(m_spawnOnHit, point, Quaternion.identity);
        Destroy(gameObject);
    }
}
