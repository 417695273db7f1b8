// Stand-in for the game's Fireplace: a fire that burns fuel (one unit each m_secPerFuel seconds)
// and is lit while it has some. The fuel lives in the ZDO.
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_startFuel = 3f;
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public bool m_infiniteFuel;
    public ItemDrop m_fuelItem;
    public GameObject m_enabledObject;
    public EffectList m_fuelAddedEffects = new EffectList();

    private static readonly int s_fuel = "fuel".GetStableHashCode();
    private static readonly int s_lastTime = "lastTime".GetStableHashCode();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        if (m_nview.IsOwner() && m_nview.GetZDO().GetFloat(s_fuel, -1f) < 0f) m_nview.GetZDO().Set(s_fuel, m_startFuel);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        InvokeRepeating("UpdateFireplace", 0f, 2f);
    }

    public float GetFuel()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetFloat(s_fuel, 0f) : 0f;
    }

    private bool IsBurning()
    {
        return m_infiniteFuel || GetFuel() > 0f;
    }

    public void AddFuel()
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_AddFuel");
    }

    private void RPC_AddFuel(long sender)
    {
        float fuel = GetFuel();
        if (fuel > m_maxFuel - 1f) return;
        m_nview.GetZDO().Set(s_fuel, Mathf.Clamp(fuel + 1f, 0f, m_maxFuel));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
    }

    // Burns the fuel for the time since the last look.
    private void UpdateFireplace()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        if (m_nview.IsOwner() && m_secPerFuel > 0f)
        {
            // Time.time starts again at zero each run, so a time stored in an earlier run can give
            // a negative gap, which the Max turns into no burn at all; the game's Fireplace
            // measures this gap on the network clock.
            float now = Time.time;
            float last = m_nview.GetZDO().GetFloat(s_lastTime, now);
            float elapsed = Mathf.Max(0f, now - last);
            m_nview.GetZDO().Set(s_lastTime, now);
            if (!m_infiniteFuel)
            {
                float fuel = GetFuel() - elapsed / m_secPerFuel;
                m_nview.GetZDO().Set(s_fuel, Mathf.Clamp(fuel, 0f, m_maxFuel));
            }
        }
        if (m_enabledObject != null) m_enabledObject.SetActive(IsBurning());
    }
}
