// Stand-in for the game's Beehive: makes one unit of its honey item each m_secPerUnit seconds, up
// to m_maxHoney, while in its biome; the level lives in the ZDO. Looked at, it shows what it holds.
using UnityEngine;

public class Beehive : MonoBehaviour, Hoverable
{
    public string m_name = "";
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 10f;
    public Heightmap.Biome m_biome;
    public bool m_effectOnlyInDaylight = true;

    private static readonly int s_product = "product".GetStableHashCode();

    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        InvokeRepeating("UpdateBees", 0f, 1f);
    }

    public int GetHoneyLevel()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetInt(ZDOVars.s_level, 0) : 0;
    }

    // Its name, and what it holds or that it is empty.
    public string GetHoverText()
    {
        int level = GetHoneyLevel();
        string held = level > 0 && m_honeyItem != null ? m_honeyItem.m_itemData.m_shared.m_name + " x " + level : "$piece_container_empty";
        string text = m_name + " ( " + held + " )";
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    private void IncreseLevel(int i)
    {
        int level = Mathf.Clamp(GetHoneyLevel() + i, 0, m_maxHoney);
        m_nview.GetZDO().Set(ZDOVars.s_level, level);
    }

    // Time adds up toward the next unit while the hive is in a biome it likes.
    private void UpdateBees()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        if (m_biome != Heightmap.Biome.All && m_biome != Heightmap.Biome.None && (m_biome & Heightmap.FindBiome(transform.position)) == 0) return;
        float product = m_nview.GetZDO().GetFloat(s_product, 0f) + 1f;
        if (product >= m_secPerUnit)
        {
            product = 0f;
            IncreseLevel(1);
        }
        m_nview.GetZDO().Set(s_product, product);
    }

}
