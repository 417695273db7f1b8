// Stand-in for the game's TreeBase: a standing tree. Chopping hits wear its health down; when it
// falls it drops its DropTable, leaves its stump and log, and is removed.
using UnityEngine;

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damageModifiers;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_stubPrefab;
    public GameObject m_logPrefab;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();

    private ZNetView m_nview;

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

    private float GetHealth()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;
    }

    private void SetHealth(float health)
    {
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set(ZDOVars.s_health, health);
        else m_health = health;
    }

    // Only chop damage from a good enough tool counts.
    private void RPC_Damage(long sender, HitData hit)
    {
        // A tool below the tier just does nothing here, while the game also tells the player the
        // tree is too hard.
        if (hit.m_toolTier < m_minToolTier) return;
        HitData.DamageModifier mod;
        hit.ApplyResistance(m_damageModifiers, out mod);
        float damage = hit.m_damage.m_chop + hit.m_damage.m_damage;
        if (damage <= 0f) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        float health = GetHealth() - damage;
        SetHealth(health);
        if (health <= 0f) Shatter();
    }

    private void Shatter()
    {
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        SpawnLog();
        foreach (GameObject item in m_dropWhenDestroyed.GetDropList())
        {
            if (item == null) continue;
            Vector3 at = transform.position + Vector3.up * 0.5f + Random.insideUnitSphere * 0.5f;
            Instantiate(item, at, Quaternion.identity);
        }
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }

    private void SpawnLog()
    {
        if (m_stubPrefab != null) Instantiate(m_stubPrefab, transform.position, transform.rotation);
        if (m_logPrefab != null) Instantiate(m_logPrefab, transform.position + Vector3.up * 2f, transform.rotation);
    }
}
