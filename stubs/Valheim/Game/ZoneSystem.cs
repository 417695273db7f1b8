// Stand-in for the game's ZoneSystem: the world in 64 m zones. It makes the zones around the
// player (their ground and spawners, from the zone prefab), places the world's locations (where
// each kind goes is worked out from the seed, and a location is built when its zone is made),
// answers ground heights and keeps the global keys. A zone can be made anew, and a zone's location
// set down again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public enum SpawnMode
    {
        Full,
        Client,
        Ghost
    }

    [Serializable]
    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
        public GameObject m_prefab;
        public Location m_location;
        public int m_hash;
        public Heightmap.Biome m_biome = Heightmap.Biome.All;
        public int m_quantity;
        public bool m_prioritized;
        public bool m_centerFirst;
        public bool m_unique;
        public bool m_randomRotation = true;
        public float m_minDistance;
        public float m_maxDistance;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        public float m_exteriorRadius = 10f;
        public float m_interiorRadius = 10f;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public static ZoneSystem instance;

    public const float m_zoneSize = 64f;
    public int m_activeArea = 2;
    public float m_waterLevel = 30f;
    public GameObject m_zonePrefab;
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public Dictionary<Vector2s, LocationInstance> m_locationInstances = new Dictionary<Vector2s, LocationInstance>();

    private float m_timeSlicedGenerationTimeBudget = 0.01f;
    private readonly Dictionary<Vector2s, GameObject> m_zones = new Dictionary<Vector2s, GameObject>();
    private readonly HashSet<Vector2s> m_generatedZones = new HashSet<Vector2s>();
    private readonly HashSet<ZoneLocation> m_generatedLocations = new HashSet<ZoneLocation>();
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake()
    {
        instance = this;
        SetupLocations();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Names the locations and links their Location components.
    public void SetupLocations()
    {
        foreach (ZoneLocation location in m_locations)
        {
            if (location.m_prefab != null && string.IsNullOrEmpty(location.m_prefabName)) location.m_prefabName = location.m_prefab.name;
            if (location.m_prefab != null && location.m_location == null) location.m_location = location.m_prefab.GetComponent<Location>();
            location.m_hash = location.m_prefabName.GetStableHashCode();
        }
    }

    private void Update()
    {
        if (ZNet.instance != null && ZNet.instance.IsServer()) GenerateLocationsIfNeeded();
        CreateLocalZones(ZNet.instance != null ? ZNet.instance.GetReferencePosition() : Vector3.zero);
    }

    // Location kinds added since the last look (a mod may add some at any time) are placed now.
    private void GenerateLocationsIfNeeded()
    {
        foreach (ZoneLocation location in m_locations.ToArray())
        {
            if (location == null || m_generatedLocations.Contains(location)) continue;
            IEnumerator steps = GenerateLocationsTimeSliced(location, Stopwatch.StartNew(), null);
            while (steps.MoveNext()) { }
        }
    }

    // Finds places for every instance of one location kind: a free zone at the right distance from
    // the centre and in the right biome. The stand-in's ground is near-flat, so altitude is not asked.
    private IEnumerator GenerateLocationsTimeSliced(ZoneLocation location, Stopwatch timeSliceStopwatch, ZPackage iterationsPkg)
    {
        m_generatedLocations.Add(location);
        if (location.m_hash == 0) location.m_hash = location.m_prefabName.GetStableHashCode();
        if (!location.m_enable || location.m_quantity <= 0) yield break;
        System.Random random = new System.Random((ZNet.World != null ? ZNet.World.m_seed : 0) + location.m_hash);
        float maxDistance = location.m_maxDistance > 0f ? location.m_maxDistance : 10000f;
        int placed = 0;
        for (int attempt = 0; attempt < 100000 && placed < location.m_quantity; attempt++)
        {
            Vector2s zone;
            if (location.m_centerFirst && attempt == 0) zone = new Vector2s(0, 0);
            else
            {
                float angle = (float)random.NextDouble() * Mathf.PI * 2f;
                float distance = Mathf.Lerp(location.m_minDistance, maxDistance, (float)random.NextDouble());
                zone = GetZone(new Vector3(Mathf.Cos(angle) * distance, 0f, Mathf.Sin(angle) * distance));
            }
            if (m_locationInstances.ContainsKey(zone)) continue;
            float edge = Mathf.Max(0f, m_zoneSize / 2f - location.m_exteriorRadius);
            Vector3 point = GetZonePos(zone) + new Vector3(((float)random.NextDouble() * 2f - 1f) * edge, 0f, ((float)random.NextDouble() * 2f - 1f) * edge);
            if (location.m_centerFirst && attempt == 0) point = GetZonePos(zone);
            float distanceFromCenter = Utils.LengthXZ(point);
            if (distanceFromCenter < location.m_minDistance || distanceFromCenter > maxDistance) continue;
            if (WorldGenerator.instance != null && (WorldGenerator.instance.GetBiome(point) & location.m_biome) == Heightmap.Biome.None) continue;
            point.y = WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(point.x, point.z) : 0f;
            RegisterLocation(location, point, false);
            placed++;
            if (timeSliceStopwatch.Elapsed.TotalSeconds > m_timeSlicedGenerationTimeBudget) yield return null;
        }
        if (placed < location.m_quantity) UnityEngine.Debug.LogWarning("Could only place " + placed + " of " + location.m_quantity + " " + location.m_prefabName);
    }

    public void RegisterLocation(ZoneLocation location, Vector3 pos, bool generated)
    {
        m_locationInstances[GetZone(pos)] = new LocationInstance { m_location = location, m_position = pos, m_placed = generated };
    }

    public ZoneLocation GetLocation(int hash)
    {
        foreach (ZoneLocation location in m_locations)
            if (location.m_hash == hash) return location;
        return null;
    }

    public ZoneLocation GetLocation(string name) { return GetLocation(name.GetStableHashCode()); }

    public bool FindClosestLocation(string name, Vector3 point, out LocationInstance closest)
    {
        closest = default(LocationInstance);
        float best = float.MaxValue;
        foreach (LocationInstance instance in m_locationInstances.Values)
        {
            if (instance.m_location == null || instance.m_location.m_prefabName != name) continue;
            float distance = Vector3.Distance(instance.m_position, point);
            if (distance < best) { best = distance; closest = instance; }
        }
        return best < float.MaxValue;
    }

    // ---- zones ----

    public static Vector2s GetZone(Vector3 point)
    {
        return new Vector2s(Mathf.FloorToInt((point.x + m_zoneSize / 2f) / m_zoneSize), Mathf.FloorToInt((point.z + m_zoneSize / 2f) / m_zoneSize));
    }

    public static Vector3 GetZonePos(Vector2s id) { return new Vector3(id.x * m_zoneSize, 0f, id.y * m_zoneSize); }

    public bool IsZoneGenerated(Vector2s zoneID) { return m_generatedZones.Contains(zoneID); }

    public bool IsZoneLoaded(Vector3 point) { return m_zones.ContainsKey(GetZone(point)); }

    // Makes every zone within the active area around the point, and removes the ground of zones
    // left well behind (what stands in them stays).
    public void CreateLocalZones(Vector3 refPoint)
    {
        Vector2s center = GetZone(refPoint);
        for (int y = center.y - m_activeArea; y <= center.y + m_activeArea; y++)
            for (int x = center.x - m_activeArea; x <= center.x + m_activeArea; x++)
            {
                Vector2s zone = new Vector2s(x, y);
                if (!m_zones.ContainsKey(zone)) SpawnZone(zone);
            }
        List<Vector2s> far = new List<Vector2s>();
        foreach (Vector2s zone in m_zones.Keys)
            if (Mathf.Max(Mathf.Abs(zone.x - center.x), Mathf.Abs(zone.y - center.y)) > m_activeArea + 1) far.Add(zone);
        foreach (Vector2s zone in far)
        {
            Destroy(m_zones[zone]);
            m_zones.Remove(zone);
        }
    }

    private void SpawnZone(Vector2s zoneID)
    {
        Vector3 pos = GetZonePos(zoneID);
        GameObject root;
        if (m_zonePrefab != null) root = Instantiate(m_zonePrefab, pos, Quaternion.identity);
        else
        {
            root = new GameObject();
            root.transform.position = pos;
            root.AddComponent<Heightmap>();
        }
        root.name = "Zone " + zoneID.x + "," + zoneID.y;
        m_zones[zoneID] = root;
        if (m_generatedZones.Add(zoneID)) PlaceLocation(zoneID);
    }

    // Makes a zone anew, as the first time: its ground is made again and its location set down again.
    public void ResetZone(Vector2s zoneID)
    {
        GameObject root;
        if (m_zones.TryGetValue(zoneID, out root))
        {
            Destroy(root);
            m_zones.Remove(zoneID);
        }
        m_generatedZones.Remove(zoneID);
        LocationInstance location;
        if (m_locationInstances.TryGetValue(zoneID, out location)) RegisterLocation(location.m_location, location.m_position, false);
        SpawnZone(zoneID);
    }

    // Builds the location waiting in a zone (not placed yet) when the zone is first made, or when
    // it is set down again.
    public void PlaceLocation(Vector2s zoneID)
    {
        LocationInstance location;
        if (!m_locationInstances.TryGetValue(zoneID, out location) || location.m_placed) return;
        location.m_placed = true;
        location.m_position.y = GetGroundHeight(location.m_position);
        m_locationInstances[zoneID] = location;
        GameObject prefab = location.m_location.m_prefab;
        if (prefab == null) return;
        System.Random random = new System.Random(location.m_location.m_hash ^ zoneID.GetHashCode());
        Quaternion rotation = location.m_location.m_randomRotation ? Quaternion.Euler(0f, (float)random.NextDouble() * 360f, 0f) : Quaternion.identity;
        Instantiate(prefab, location.m_position, rotation);
    }

    // ---- heights ----

    // The ground under a point: the zone's heightmap where it is made, else the untouched ground.
    public float GetGroundHeight(Vector3 p)
    {
        Heightmap map = Heightmap.FindHeightmap(p);
        float height;
        if (map != null && map.GetWorldHeight(p, out height)) return height;
        return WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(p.x, p.z) : p.y;
    }

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = GetGroundHeight(p);
        return true;
    }

    // The highest thing to stand on under a point: the ground, or a collider above it.
    public float GetSolidHeight(Vector3 p)
    {
        float ground = GetGroundHeight(p);
        RaycastHit hit;
        if (Physics.Raycast(new Vector3(p.x, ground + 200f, p.z), Vector3.down, out hit, 200f) && hit.point.y > ground) return hit.point.y;
        return ground;
    }

    // ---- global keys ----

    public void SetGlobalKey(string name) { m_globalKeys.Add(name.ToLowerInvariant()); }
    public bool GetGlobalKey(string name) { return m_globalKeys.Contains(name.ToLowerInvariant()); }
    public void RemoveGlobalKey(string name) { m_globalKeys.Remove(name.ToLowerInvariant()); }
    public List<string> GetGlobalKeys() { return new List<string>(m_globalKeys); }
    public void ResetGlobalKeys() { m_globalKeys.Clear(); }

    // ---- save ----

    public void PrepareSave()
    {
    }

    // Writes the made zones, the global keys and the location instances.
    public void SaveASync(BinaryWriter writer)
    {
        writer.Write(m_generatedZones.Count);
        foreach (Vector2s zone in m_generatedZones) { writer.Write((int)zone.x); writer.Write((int)zone.y); }
        writer.Write(m_globalKeys.Count);
        foreach (string key in m_globalKeys) writer.Write(key);
        writer.Write(m_locationInstances.Count);
        foreach (LocationInstance location in m_locationInstances.Values)
        {
            writer.Write(location.m_location != null ? location.m_location.m_prefabName : "");
            writer.Write(location.m_position.x);
            writer.Write(location.m_position.y);
            writer.Write(location.m_position.z);
            writer.Write(location.m_placed);
        }
    }
}
