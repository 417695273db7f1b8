// Stand-in for the game's Destructible: a rock, stump or prop that breaks after enough damage,
// leaving what it spawns when destroyed (drops come from a DropOnDestroyed beside it).
using UnityEngine;

public class Destructible : MonoBehaviour
{
    public float m_health = 1f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
    public GameObject m_spawnWhenDestroyed;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();

    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
            if (m_nview.GetZDO().GetFloat(ZDOVars.s_health, -1f) < 0f) m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        }
    }

    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
        else RPC_Damage(0L, hit);
    }

    private void RPC_Damage(long sender, HitData hit)
    {
        // Unlike the game's Destructible, which takes damage only on the object's owner and shows
        // a "too hard" text for a weak tool, this stub lets any peer running the RPC lower the
        // health, and a weak tool just returns.
        if (m_destroyed || hit.m_toolTier < m_minToolTier) return;
        HitData.DamageModifier mod;
        hit.ApplyResistance(m_damages, out mod);
        float damage = hit.GetTotalDamage();
        if (damage <= 0f) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        float health;
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - damage;
            m_nview.GetZDO().Set(ZDOVars.s_health, health);
        }
        else health = m_health -= damage;
        if (health <= 0f) Destroy(hit);
    }

    private void Destroy(HitData hit)
    {
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops != null) drops.OnDestroyed();
        DestroyNow();
    }

    public void DestroyNow()
    {
        if (m_destroyed) return;
        m_destroyed = true;
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        if (m_spawnWhenDestroyed != null) Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }
}
