// Stand-in for the game's Attack: one swing or shot of a weapon. OnAttackTrigger is the moment it
// lands: melee hits what is in reach ahead, a ranged attack looses its projectile; either way the
// weapon wears down.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile
    }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_damageMultiplier = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackAngle = 90f;
    public float m_attackDuration = 0.5f;
    public float m_attackStamina = 20f;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public int m_projectiles = 1;
    public bool m_hitTerrain = true;

    [NonSerialized]
    private Humanoid m_character;
    [NonSerialized]
    private ItemDrop.ItemData m_weapon;
    [NonSerialized]
    private ItemDrop.ItemData m_ammoItem;
    [NonSerialized]
    private VisEquipment m_visEquipment;
    [NonSerialized]
    private float m_time;
    [NonSerialized]
    private bool m_triggered;
    [NonSerialized]
    private bool m_active;

    public Attack Clone()
    {
        return (Attack)MemberwiseClone();
    }

    /// <summary>
    /// previousAttack and target are ignored, so attacks never chain into combos, unlike the game's
    /// Attack, which uses the previous attack to continue a chain.
    /// </summary>
    public bool Start(Humanoid character, VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack, Character target)
    {
        m_character = character;
        m_visEquipment = visEquipment;
        m_weapon = weapon;
        if (!string.IsNullOrEmpty(weapon.m_shared.m_ammoType))
        {
            m_ammoItem = FindAmmo(character, weapon);
            if (m_ammoItem == null) return false;
        }
        Player player = character as Player;
        if (player != null) player.UseStamina(m_attackStamina);
        ZSyncAnimation zanim = character.GetZAnim();
        if (zanim != null && !string.IsNullOrEmpty(m_attackAnimation)) zanim.SetTrigger(m_attackAnimation);
        m_time = 0f;
        m_triggered = false;
        m_active = true;
        return true;
    }

    private static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        foreach (ItemDrop.ItemData item in character.GetInventory().GetAllItems())
        {
            if (item.m_shared.m_ammoType == weapon.m_shared.m_ammoType && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo)
                return item;
        }
        return null;
    }

    public bool IsActive()
    {
        return m_active;
    }

    // Halfway through the swing it lands; at the end the attack is over.
    public void Update(float dt)
    {
        if (!m_active) return;
        m_time += dt;
        if (!m_triggered && m_time >= m_attackDuration * 0.5f)
        {
            m_triggered = true;
            OnAttackTrigger();
        }
        if (m_time >= m_attackDuration) m_active = false;
    }

    /// <summary>
    /// Here only Update calls this, once per attack at half of m_attackDuration. The game instead
    /// fires the trigger from an event in the swing animation.
    /// </summary>
    public void OnAttackTrigger()
    {
        if (m_character == null || m_weapon == null) return;
        if (m_attackType == AttackType.Projectile || m_attackProjectile != null) FireProjectileBurst();
        else DoMeleeAttack();
        if (m_weapon.m_shared.m_useDurability && m_character.IsPlayer())
            m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
        m_weapon.m_shared.m_triggerEffect.Create(m_character.transform.position, m_character.transform.rotation);
    }

    private HitData MakeHit()
    {
        HitData hit = new HitData();
        hit.m_damage = m_weapon.GetDamage();
        hit.m_damage.Modify(m_damageMultiplier);
        hit.m_pushForce = m_weapon.m_shared.m_attackForce;
        hit.m_dodgeable = m_weapon.m_shared.m_dodgeable;
        hit.m_blockable = m_weapon.m_shared.m_blockable;
        hit.m_backstabBonus = m_weapon.m_shared.m_backstabBonus;
        hit.m_toolTier = (short)m_weapon.m_shared.m_toolTier;
        hit.m_skill = m_weapon.m_shared.m_skillType;
        hit.SetAttacker(m_character);
        return hit;
    }

    /// <summary>
    /// Melee reaches only characters whose centre lies within m_attackRange plus 0.5 of a point
    /// m_attackHeight above the feet and inside half of m_attackAngle on either side of forward.
    /// The game's melee also hits props and terrain found by physics casts, and m_hitTerrain is
    /// never read here.
    /// </summary>
    private void DoMeleeAttack()
    {
        Vector3 origin = m_character.transform.position + Vector3.up * m_attackHeight;
        Vector3 forward = m_character.transform.forward;
        foreach (Character other in new List<Character>(Character.GetAllCharacters()))
        {
            if (other == null || other == m_character || other.IsDead()) continue;
            Vector3 to = other.GetCenterPoint() - origin;
            if (to.magnitude > m_attackRange + 0.5f || Vector3.Angle(forward, to) > m_attackAngle * 0.5f) continue;
            HitData hit = MakeHit();
            hit.m_point = other.GetCenterPoint();
            hit.m_dir = to.normalized;
            other.Damage(hit);
        }
    }

    private void FireProjectileBurst()
    {
        GameObject prefab = m_attackProjectile;
        if (m_ammoItem != null)
        {
            ItemDrop.ItemData ammo = m_ammoItem;
            m_character.GetInventory().RemoveItem(ammo, 1);
            if (prefab == null && ammo.m_shared.m_attack != null) prefab = ammo.m_shared.m_attack.m_attackProjectile;
        }
        if (prefab == null) return;
        Vector3 origin = m_character.transform.position + Vector3.up * 1.5f;
        Vector3 dir = m_character.GetAimDir(origin);
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.LookRotation(dir));
            Projectile projectile = go.GetComponent<Projectile>();
            if (projectile != null) projectile.Setup(m_character, dir * m_projectileVel, -1f, MakeHit(), m_weapon, m_ammoItem);
        }
    }
}
