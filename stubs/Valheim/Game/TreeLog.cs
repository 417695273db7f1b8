// Stand-in for the game's TreeLog: a felled log. Chopping it down drops its wood (and splits into
// smaller logs where it has some).
using UnityEngine;

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;
    public Transform[] m_subLogPoints = new Transform[0];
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

    private void RPC_Damage(long sender, HitData hit)
    {
        // As with the tree, a weak tool is ignored here without the game's too-hard message.
        if (hit.m_toolTier < m_minToolTier) return;
        HitData.DamageModifier mod;
        hit.ApplyResistance(m_damages, out mod);
        float damage = hit.m_damage.m_chop + hit.m_damage.m_damage;
        if (damage <= 0f) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        float health;
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - damage;
            m_nview.GetZDO().Set(ZDOVars.s_health, health);
        }
        else health = m_health -= damage;
        if (health <= 0f) Destroy();
    }

    private void Destroy()
    {
        m_destroyedEffect.Create(transform.position, transform.rotation, transform);
        foreach (GameObject item in m_dropWhenDestroyed.GetDropList())
        {
            if (item != null) Instantiate(item, transform.position + Vector3.up * 0.5f + Random.insideUnitSphere * 0.5f, Quaternion.identity);
        }
        if (m_subLogPrefab != null)
        {
            foreach (Transform point in m_subLogPoints)
            {
                if (point != null) Instantiate(m_subLogPrefab, point.position, point.rotation);
            }
        }
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }
}
