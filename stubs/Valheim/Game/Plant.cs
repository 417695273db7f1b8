// Stand-in for the game's Plant: a sapling or crop that grows, after its grow time, into one of its
// grown prefabs (when it is in a biome it may grow in).
using UnityEngine;

public class Plant : MonoBehaviour
{
    public string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround;
    public bool m_destroyIfCantGrow;
    public bool m_tolerateHeat;
    public bool m_tolerateCold;
    public Heightmap.Biome m_biome;
    public EffectList m_growEffect = new EffectList();

    private ZNetView m_nview;
    private float m_updateTime;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.GetZDO() != null && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, 0L) == 0L)
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.instance != null ? ZNet.instance.GetTime().Ticks : 0L);
    }

    private void FixedUpdate()
    {
        m_updateTime -= Time.fixedDeltaTime;
        if (m_updateTime > 0f) return;
        m_updateTime = 1f;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        if (TimeSincePlanted() >= GetGrowTime())
        {
            if (CanGrow()) Grow();
            else if (m_destroyIfCantGrow) Destroy();
        }
    }

    private double TimeSincePlanted()
    {
        if (m_nview == null || m_nview.GetZDO() == null || ZNet.instance == null) return 0.0;
        long planted = m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        return (ZNet.instance.GetTime() - new System.DateTime(planted)).TotalSeconds;
    }

    // Between m_growTime and m_growTimeMax, fixed per plant by its position.
    private float GetGrowTime()
    {
        Random.State state = Random.state;
        Random.InitState((int)(transform.position.x * 10f + transform.position.z * 100f));
        float t = Random.value;
        Random.state = state;
        return Mathf.Lerp(m_growTime, m_growTimeMax, t);
    }

    /// <summary>
    /// Only the biome is checked in this stub, so the m_growRadius, m_needCultivatedGround,
    /// m_tolerateHeat and m_tolerateCold fields change nothing. In the game, a plant also fails to
    /// grow without free space around it, without open sky above it, in heat or cold it does not
    /// tolerate, and, where it needs one, off cultivated ground.
    /// </summary>
    private bool CanGrow()
    {
        Heightmap.Biome biome = Heightmap.FindBiome(transform.position);
        return m_biome == Heightmap.Biome.All || m_biome == Heightmap.Biome.None || (m_biome & biome) != 0;
    }

    // Replaces the plant with one of its grown prefabs, scaled a little at random.
    public void Grow()
    {
        if (m_grownPrefabs == null || m_grownPrefabs.Length == 0) return;
        GameObject prefab = m_grownPrefabs[Random.Range(0, m_grownPrefabs.Length)];
        if (prefab == null) return;
        Quaternion rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        GameObject grown = Instantiate(prefab, transform.position, rotation);
        float scale = Random.Range(m_minScale, m_maxScale);
        grown.transform.localScale = Vector3.one * scale;
        ZNetView view = grown.GetComponent<ZNetView>();
        if (view != null && view.IsValid()) view.SetLocalScale(grown.transform.localScale);
        m_growEffect.Create(transform.position, rotation);
        Destroy();
    }

    private void Destroy()
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }
}
