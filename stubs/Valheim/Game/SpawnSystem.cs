// Stand-in for the game's SpawnSystem: every few seconds it spawns creatures from its spawn lists
// around the players in its zone, as each entry allows (biome, day or night, the interval since
// the last spawn, how many are already near, the chance); a spawned creature gets its level here.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every four seconds, on the owner, walks each shared spawn list for entries whose key,
/// environment, time of day, interval, chance and nearby count allow a spawn, then places a group
/// near a random player in this zone.
/// </summary>
public class SpawnSystem : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public float m_spawnDistance = 10f;
        public float m_spawnRadiusMin;
        public float m_spawnRadiusMax;
        public string m_requiredGlobalKey = "";
        public List<string> m_requiredEnvironments = new List<string>();
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public float m_groupRadius = 3f;
        public bool m_spawnAtNight = true;
        public bool m_spawnAtDay = true;
        public bool m_huntPlayer;
        public float m_groundOffset = 0.5f;
        public int m_maxLevel = 1;
        public int m_minLevel = 1;
        public float m_overrideLevelupChance = -1f;

        public SpawnData Clone() { return (SpawnData)MemberwiseClone(); }
    }

    public const float m_spawnDistanceMin = 40f;
    public const float m_spawnDistanceMax = 80f;
    public const float m_levelupChance = 10f;

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    private ZNetView m_nview;
    private Heightmap m_heightmap;
    private readonly List<Player> m_nearPlayers = new List<Player>();
    /// <summary>
    /// Last-try times live only in this dictionary, keyed by entry object, so they start over with
    /// each new spawn system; the game keeps them in the zone's ZDO.
    /// </summary>
    private readonly Dictionary<SpawnData, double> m_lastSpawn = new Dictionary<SpawnData, double>();

    private void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_heightmap = GetComponentInParent<Heightmap>();
        InvokeRepeating("UpdateSpawning", 4f, 4f);
    }

    public void UpdateSpawning()
    {
        if (m_nview != null && !m_nview.IsOwner()) return;
        if (Player.m_localPlayer == null) return;
        m_nearPlayers.Clear();
        foreach (Player player in Player.GetAllPlayers())
            if (InsideZone(player.transform.position)) m_nearPlayers.Add(player);
        if (m_nearPlayers.Count == 0) return;
        foreach (SpawnSystemList list in m_spawnLists)
            if (list != null) UpdateSpawnList(list.m_spawners, DateTime.UtcNow);
    }

    private bool InsideZone(Vector3 point)
    {
        return ZoneSystem.GetZone(point) == ZoneSystem.GetZone(transform.position);
    }

    private void UpdateSpawnList(List<SpawnData> spawners, DateTime currentTime)
    {
        for (int i = 0; i < spawners.Count; i++)
        {
            SpawnData critter = spawners[i];
            if (critter == null || !critter.m_enabled || critter.m_prefab == null) continue;
            if (!string.IsNullOrEmpty(critter.m_requiredGlobalKey) && (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(critter.m_requiredGlobalKey))) continue;
            if (critter.m_requiredEnvironments.Count > 0 && (EnvMan.instance == null || !critter.m_requiredEnvironments.Contains(EnvMan.instance.GetCurrentEnvironment().m_name))) continue;
            if (!critter.m_spawnAtDay && EnvMan.IsDay() || !critter.m_spawnAtNight && EnvMan.IsNight()) continue;
            // The interval counts from the last try of the entry (the first look starts it).
            double now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time;
            double last;
            if (!m_lastSpawn.TryGetValue(critter, out last)) { m_lastSpawn[critter] = now; continue; }
            if (now - last < critter.m_spawnInterval) continue;
            m_lastSpawn[critter] = now;
            if (UnityEngine.Random.Range(0f, 100f) > critter.m_spawnChance) continue;
            Player player = m_nearPlayers[UnityEngine.Random.Range(0, m_nearPlayers.Count)];
            if (GetNrOfInstances(critter.m_prefab, player.transform.position, m_spawnDistanceMax * 2f) >= critter.m_maxSpawned) continue;
            Vector3 spawnPoint;
            if (!FindBaseSpawnPoint(critter, player.transform.position, out spawnPoint)) continue;
            int count = UnityEngine.Random.Range(critter.m_groupSizeMin, critter.m_groupSizeMax + 1);
            for (int n = 0; n < count; n++)
            {
                Vector2 offset = UnityEngine.Random.insideUnitCircle * critter.m_groupRadius;
                Vector3 point = spawnPoint + new Vector3(offset.x, 0f, offset.y);
                point.y = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(point) + critter.m_groundOffset : point.y;
                if (!IsSpawnPointGood(critter, ref point)) continue;
                Spawn(critter, point, false);
            }
        }
    }

    // A point at spawn distance from the player, in the entry's biome.
    private bool FindBaseSpawnPoint(SpawnData critter, Vector3 center, out Vector3 point)
    {
        float min = critter.m_spawnRadiusMin > 0f ? critter.m_spawnRadiusMin : m_spawnDistanceMin;
        float max = critter.m_spawnRadiusMax > 0f ? critter.m_spawnRadiusMax : m_spawnDistanceMax;
        for (int i = 0; i < 10; i++)
        {
            Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
            point = center + dir * UnityEngine.Random.Range(min, max);
            Heightmap.Biome biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Heightmap.Biome.Meadows;
            if ((biome & critter.m_biome) == Heightmap.Biome.None) continue;
            point.y = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(point) : center.y;
            return true;
        }
        point = Vector3.zero;
        return false;
    }

    // Whether the entry may spawn at this point: the point must lie in one of the entry's biomes.
    private bool IsSpawnPointGood(SpawnData spawn, ref Vector3 spawnPoint)
    {
        // Checks only the biome; the game's spawn system also rejects points by altitude, slope,
        // ocean depth and forest.
        Heightmap.Biome biome = WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(spawnPoint) : Heightmap.Biome.Meadows;
        return (biome & spawn.m_biome) != Heightmap.Biome.None;
    }

    private static int GetNrOfInstances(GameObject prefab, Vector3 center, float maxRange)
    {
        int count = 0;
        foreach (Character character in Character.GetAllCharacters())
            if (Utils.GetPrefabName(character.gameObject) == prefab.name && Vector3.Distance(character.transform.position, center) < maxRange) count++;
        return count;
    }

    // Makes one creature of the entry; its level climbs from the least by the level-up chance.
    private void Spawn(SpawnData critter, Vector3 spawnPoint, bool eventSpawner)
    {
        GameObject made = Instantiate(critter.m_prefab, spawnPoint, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
        BaseAI ai = made.GetComponent<BaseAI>();
        if (critter.m_huntPlayer && ai is MonsterAI monster) monster.SetHuntPlayer(true);
        Character character = made.GetComponent<Character>();
        if (character == null) return;
        int level = critter.m_minLevel;
        float chance = critter.m_overrideLevelupChance >= 0f ? critter.m_overrideLevelupChance : m_levelupChance;
        while (level < critter.m_maxLevel && UnityEngine.Random.Range(0f, 100f) <= chance) level++;
        character.SetLevel(level);
    }
}

// Stand-in for the game's SpawnSystemList: one list of spawn entries the zones' spawn systems share.
public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}
