// Stand-in for the game's Floating: an object that floats on water (it is lifted to the surface
// when under it), and the liquid level lookup.
using UnityEngine;

public enum LiquidType
{
    Water,
    Tar,
    All = 10
}

public class Floating : MonoBehaviour
{
    public float m_waterLevelOffset;

    // The water surface (the world's sea level) at a point.
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.All)
    {
        return ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
    }

    private void FixedUpdate()
    {
        float surface = GetLiquidLevel(transform.position) + m_waterLevelOffset;
        if (transform.position.y < surface)
            transform.position = new Vector3(transform.position.x, surface, transform.position.z);
    }
}
