// Stand-in for the game's WearNTear: a built piece's health. Rain wears an unroofed piece down,
// hits damage it, repair restores it, and at no health (or when removed) it breaks, giving back
// its materials and what its DropOnDestroyed drops.
using System.Collections.Generic;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    public enum MaterialType
    {
        Wood,
        Stone,
        Iron,
        HardWood,
        Marble,
        Ashstone,
        Ancient
    }

    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public MaterialType m_materialType;
    /// <summary>
    /// Nothing here reads m_supports or works out structural support, unlike the game, where pieces
    /// without enough support lose stability and break.
    /// </summary>
    public bool m_supports = true;
    public bool m_noRoofWear = true;
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();

    private ZNetView m_nview;
    private Piece m_piece;
    private float m_lastWearTime = -1f;

    private void Awake()
    {
        s_allInstances.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
            m_nview.Register("RPC_Remove", RPC_Remove);
            if (m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f) m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
        InvokeRepeating("UpdateWearTick", 1f, 1f);
    }

    private void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    public static List<WearNTear> GetAllInstances()
    {
        return s_allInstances;
    }

    private void UpdateWearTick()
    {
        UpdateWear(Time.time);
    }

    // Rain on a piece with no roof over it takes a little health each second (when it wears in rain).
    private void UpdateWear(float time)
    {
        float dt = m_lastWearTime < 0f ? 0f : time - m_lastWearTime;
        m_lastWearTime = time;
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || dt <= 0f) return;
        if (!m_noRoofWear && EnvMan.IsWet() && !HaveRoof())
            ApplyDamage(m_health * 0.01f * dt);
    }

    public bool HaveRoof()
    {
        return Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.up, 100f);
    }

    public float GetHealth()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;
    }

    public float GetHealthPercentage()
    {
        return m_health > 0f ? Mathf.Clamp01(GetHealth() / m_health) : 0f;
    }

    private void SetHealth(float health)
    {
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set(ZDOVars.s_health, health);
    }

    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
        else RPC_Damage(0L, hit);
    }

    private void RPC_Damage(long sender, HitData hit)
    {
        HitData.DamageModifier mod;
        hit.ApplyResistance(m_damages, out mod);
        float damage = hit.GetTotalDamage();
        if (damage <= 0f) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        ApplyDamage(damage);
    }

    public bool ApplyDamage(float damage)
    {
        float health = GetHealth();
        if (health <= 0f) return false;
        health -= damage;
        SetHealth(health);
        if (health <= 0f) Destroy();
        return true;
    }

    // Back to full health; false when it was whole already.
    public bool Repair()
    {
        if (GetHealth() >= m_health) return false;
        SetHealth(m_health);
        return true;
    }

    public void Remove(bool blockDrop = false)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Remove");
        else Destroy();
    }

    private void RPC_Remove(long sender)
    {
        Destroy();
    }

    private void Destroy()
    {
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        if (m_piece != null) m_piece.DropResources();
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops != null) drops.OnDestroyed();
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }
}
