// Stand-in for the game's SpawnArea: a spawner object (a nest, a bone pile) that now and then
// spawns one creature, picked by weight, around itself while a player is near and too few
// creatures are about.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every m_spawnIntervalSec seconds, when the local player is within m_triggerDistance, counts
/// non-player characters within m_nearRadius and spawns one weighted pick if there are fewer than
/// m_maxNear.
/// </summary>
public class SpawnArea : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public GameObject m_prefab;
        public float m_weight = 1f;
        public int m_maxLevel = 1;
        public int m_minLevel = 1;
    }

    public List<SpawnData> m_prefabs = new List<SpawnData>();
    public float m_levelupChance = 15f;
    public float m_spawnIntervalSec = 30f;
    public float m_triggerDistance = 256f;
    public float m_spawnRadius = 2f;
    public float m_nearRadius = 10f;
    public int m_maxNear = 3;
    public int m_maxTotal = 20;

    private float m_spawnTimer;

    private void Update()
    {
        m_spawnTimer += Time.deltaTime;
        if (m_spawnTimer < m_spawnIntervalSec) return;
        m_spawnTimer = 0f;
        if (Player.m_localPlayer == null || Vector3.Distance(Player.m_localPlayer.transform.position, transform.position) > m_triggerDistance) return;
        int near = 0;
        foreach (Character character in Character.GetAllCharacters())
            if (!character.IsPlayer() && Vector3.Distance(character.transform.position, transform.position) < m_nearRadius) near++;
        // m_maxTotal is never checked, unlike the game's spawn area, which also caps the total.
        if (near < m_maxNear) SpawnOne();
    }

    private bool SpawnOne()
    {
        SpawnData picked = SelectWeightedPrefab();
        if (picked == null || picked.m_prefab == null) return false;
        Vector2 offset = UnityEngine.Random.insideUnitCircle * m_spawnRadius;
        Vector3 point = transform.position + new Vector3(offset.x, 0f, offset.y);
        if (ZoneSystem.instance != null) point.y = ZoneSystem.instance.GetGroundHeight(point);
        GameObject made = Instantiate(picked.m_prefab, point, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
        Character character = made.GetComponent<Character>();
        if (character != null)
        {
            int level = picked.m_minLevel;
            while (level < picked.m_maxLevel && UnityEngine.Random.Range(0f, 100f) <= m_levelupChance) level++;
            character.SetLevel(level);
        }
        return true;
    }

    private SpawnData SelectWeightedPrefab()
    {
        float total = 0f;
        foreach (SpawnData data in m_prefabs) total += data.m_weight;
        float roll = UnityEngine.Random.Range(0f, total);
        foreach (SpawnData data in m_prefabs)
        {
            if (roll <= data.m_weight) return data;
            roll -= data.m_weight;
        }
        return m_prefabs.Count > 0 ? m_prefabs[m_prefabs.Count - 1] : null;
    }
}
