// Stand-in for the game's CreatureSpawner: a spot that keeps one creature; when a player comes
// near and its creature is gone (and the respawn time has passed), it spawns a new one.
using UnityEngine;

public class CreatureSpawner : MonoBehaviour
{
    public GameObject m_creaturePrefab;
    public int m_maxLevel = 1;
    public int m_minLevel = 1;
    public float m_levelupChance = 10f;
    public float m_respawnTimeMinuts = 20f;
    public float m_triggerDistance = 60f;
    public bool m_spawnAtNight = true;
    public bool m_spawnAtDay = true;

    private ZNetView m_nview;
    private GameObject m_spawned;
    private float m_goneTime = -1f;
    private bool m_spawnedOnce;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        InvokeRepeating("UpdateSpawner", Random.Range(1f, 2f), 2f);
    }

    private void UpdateSpawner()
    {
        if (m_nview != null && !m_nview.IsOwner()) return;
        if (m_spawned != null) return;
        // The respawn time counts from when the last creature was found gone.
        if (m_spawnedOnce && m_goneTime < 0f) m_goneTime = Time.time;
        if (m_goneTime >= 0f && Time.time - m_goneTime < m_respawnTimeMinuts * 60f) return;
        if (!m_spawnAtDay && EnvMan.IsDay() || !m_spawnAtNight && EnvMan.IsNight()) return;
        if (Player.m_localPlayer == null || Vector3.Distance(Player.m_localPlayer.transform.position, transform.position) > m_triggerDistance) return;
        ZNetView made = Spawn();
        m_spawned = made != null ? made.gameObject : null;
        m_spawnedOnce = m_spawned != null;
        m_goneTime = -1f;
    }

    private ZNetView Spawn()
    {
        if (m_creaturePrefab == null) return null;
        Vector3 point = transform.position;
        if (ZoneSystem.instance != null) point.y = Mathf.Max(point.y, ZoneSystem.instance.GetGroundHeight(point));
        GameObject made = Instantiate(m_creaturePrefab, point, transform.rotation);
        Character character = made.GetComponent<Character>();
        if (character != null)
        {
            int level = m_minLevel;
            while (level < m_maxLevel && Random.Range(0f, 100f) <= m_levelupChance) level++;
            character.SetLevel(level);
        }
        return made.GetComponent<ZNetView>();
    }
}
