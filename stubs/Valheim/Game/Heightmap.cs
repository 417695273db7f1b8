// Stand-in for the game's Heightmap: the ground of one zone as a grid of vertex heights, the
// world's untouched height plus the edits its TerrainComp keeps; also the Biome enum.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 0x10,
        AshLands = 0x20,
        DeepNorth = 0x40,
        Ocean = 0x100,
        Mistlands = 0x200,
        All = 0x37F
    }

    [Flags]
    public enum BiomeArea
    {
        Edge = 1,
        Median = 2,
        Everything = 3
    }

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    public bool m_isDistantLod;

    private List<float> m_heights = new List<float>();
    private int m_pokeFrames = -1;

    private void Awake()
    {
        if (!m_isDistantLod) s_heightmaps.Add(this);
        Regenerate();
    }

    private void OnDestroy() { s_heightmaps.Remove(this); }

    private void Update()
    {
        if (m_pokeFrames < 0) return;
        if (m_pokeFrames-- == 0) Regenerate();
    }

    public static List<Heightmap> GetAllHeightmaps() { return s_heightmaps; }

    // Rebuilds the vertex heights: the untouched ground plus the terrain edits of this zone.
    public void Regenerate()
    {
        // Only the list of heights is built; the game's Heightmap also rebuilds its mesh and
        // collider here, so in this stub nothing is drawn and nothing collides with the ground.
        int side = m_width + 1;
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        m_heights.Clear();
        for (int y = 0; y < side; y++)
            for (int x = 0; x < side; x++)
            {
                float height = GetBaseHeight(x, y);
                if (comp != null) height += comp.GetHeightDelta(y * side + x);
                m_heights.Add(height);
            }
    }

    // Asks for the heights to be rebuilt, now or that many frames later when delayed.
    public void Poke(int frames, bool delayed)
    {
        if (delayed) m_pokeFrames = Mathf.Max(0, frames);
        else Regenerate();
    }

    internal Vector3 VertexToWorld(int x, int y)
    {
        return transform.position + new Vector3((x - m_width / 2) * m_scale, 0f, (y - m_width / 2) * m_scale);
    }

    // The height the world generator gives this vertex, before any edit.
    internal float GetBaseHeight(int x, int y)
    {
        Vector3 at = VertexToWorld(x, y);
        return WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(at.x, at.z) : transform.position.y;
    }

    public float GetHeight(int x, int y)
    {
        int side = m_width + 1;
        x = Mathf.Clamp(x, 0, m_width);
        y = Mathf.Clamp(y, 0, m_width);
        return m_heights.Count == side * side ? m_heights[y * side + x] : GetBaseHeight(x, y);
    }

    public void WorldToVertex(Vector3 worldPos, out int x, out int y)
    {
        Vector3 local = worldPos - transform.position;
        x = Mathf.FloorToInt(local.x / m_scale + 0.5f) + m_width / 2;
        y = Mathf.FloorToInt(local.z / m_scale + 0.5f) + m_width / 2;
    }

    public bool IsPointInside(Vector3 point, float radius = 0f)
    {
        float half = m_width * m_scale * 0.5f;
        Vector3 p = transform.position;
        return point.x + radius >= p.x - half && point.x - radius <= p.x + half && point.z + radius >= p.z - half && point.z - radius <= p.z + half;
    }

    // The ground height at a world point, blended between the four vertices around it.
    public bool GetWorldHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        if (!IsPointInside(worldPos)) return false;
        Vector3 local = worldPos - transform.position;
        float fx = local.x / m_scale + m_width / 2, fy = local.z / m_scale + m_width / 2;
        int x0 = Mathf.Clamp(Mathf.FloorToInt(fx), 0, m_width - 1), y0 = Mathf.Clamp(Mathf.FloorToInt(fy), 0, m_width - 1);
        float tx = Mathf.Clamp01(fx - x0), ty = Mathf.Clamp01(fy - y0);
        float low = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x0 + 1, y0), tx);
        float high = Mathf.Lerp(GetHeight(x0, y0 + 1), GetHeight(x0 + 1, y0 + 1), tx);
        height = Mathf.Lerp(low, high, ty);
        return true;
    }

    public Biome GetBiome(Vector3 point)
    {
        return WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Biome.Meadows;
    }

    // Ground painted as cultivated by a terrain edit.
    public bool IsCultivated(Vector3 worldPos)
    {
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        if (comp == null) return false;
        WorldToVertex(worldPos, out int x, out int y);
        return comp.GetPaint(x, y).g > 0.5f;
    }

    public TerrainComp GetAndCreateTerrainCompiler()
    {
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        if (comp != null) return comp;
        GameObject go = Instantiate(ZNetScene.instance.GetPrefab("_TerrainCompiler"), transform.position, Quaternion.identity);
        go.SetActive(true);
        return go.GetComponent<TerrainComp>();
    }

    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (Heightmap map in s_heightmaps)
            if (map.IsPointInside(point)) return map;
        return null;
    }

    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap map in s_heightmaps)
            if (map.IsPointInside(point, radius)) heightmaps.Add(map);
    }

    public static Biome FindBiome(Vector3 point)
    {
        Heightmap map = FindHeightmap(point);
        return map != null ? map.GetBiome(point) : (WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Biome.None);
    }
}
