// Stand-in for the game's WorldGenerator: the world's untouched ground height and biome at any
// point, worked out from the seed. The ground is gentle rolling land around the 30 m water level;
// biomes lie in rings around the centre as in the game (Meadows first, the Ashlands far south,
// the Deep North far north).
using UnityEngine;

public class WorldGenerator
{
    public const float waterEdge = 30f;

    private static WorldGenerator m_instance;
    private readonly World m_world;
    private readonly float m_offset0;
    private readonly float m_offset1;

    public static WorldGenerator instance { get { return m_instance; } }

    private WorldGenerator(World world)
    {
        m_world = world;
        System.Random random = new System.Random(world.m_seed);
        m_offset0 = random.Next(-10000, 10000);
        m_offset1 = random.Next(-10000, 10000);
    }

    public static void Initialize(World world) { m_instance = new WorldGenerator(world); }

    public static void Deitialize() { m_instance = null; }

    public Heightmap.Biome GetBiome(Vector3 point) { return GetBiome(point.x, point.z); }

    public Heightmap.Biome GetBiome(float wx, float wy)
    {
        float distance = Mathf.Sqrt(wx * wx + wy * wy);
        if (distance > 10500f) return Heightmap.Biome.Ocean;
        if (wy < -6000f) return Heightmap.Biome.AshLands;
        if (wy > 6000f) return Heightmap.Biome.DeepNorth;
        // Each ring is split into sectors by angle, turned by the seed.
        float angle = Mathf.Atan2(wy, wx) * Mathf.Rad2Deg + 180f + m_offset0;
        bool odd = ((int)(angle / 45f) & 1) == 1;
        if (distance < 1000f) return Heightmap.Biome.Meadows;
        if (distance < 2500f) return odd ? Heightmap.Biome.Swamp : Heightmap.Biome.BlackForest;
        if (distance < 4500f) return odd ? Heightmap.Biome.Mountain : Heightmap.Biome.Plains;
        return Heightmap.Biome.Mistlands;
    }

    // The ground before any terrain edit: a few metres above the water, softly rolling.
    public float GetHeight(float wx, float wy)
    {
        float x = wx + m_offset1, y = wy + m_offset1;
        return waterEdge + 4f + 1.5f * Mathf.Sin(x * 0.011f) * Mathf.Cos(y * 0.013f) + 0.5f * Mathf.Sin((x + y) * 0.031f);
    }
}
