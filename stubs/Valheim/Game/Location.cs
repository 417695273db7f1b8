// Stand-in for the game's Location: a placed location (altar, camp, dungeon entrance...) and the
// area it covers, so a point can be told to lie inside it.
using System.Collections.Generic;
using UnityEngine;

public class Location : MonoBehaviour
{
    private static readonly List<Location> s_allLocations = new List<Location>();

    public float m_exteriorRadius = 20f;
    public bool m_clearArea = true;
    public bool m_noBuild = true;
    public bool m_applyRandomDamage;
    public bool m_hasInterior;
    public float m_interiorRadius = 20f;

    private void Awake() { s_allLocations.Add(this); }

    private void OnDestroy() { s_allLocations.Remove(this); }

    public bool IsInside(Vector3 point, float radius)
    {
        return Utils.DistanceXZ(transform.position, point) < m_exteriorRadius + radius;
    }

    // The location whose area holds the point; with checkDungeons, an interior counts too.
    public static Location GetLocation(Vector3 point, bool checkDungeons = true)
    {
        foreach (Location location in s_allLocations)
        {
            if (location.IsInside(point, 0f)) return location;
            if (checkDungeons && location.m_hasInterior && Vector3.Distance(location.transform.position, point) < location.m_interiorRadius) return location;
        }
        return null;
    }

    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in s_allLocations)
            if (location.m_noBuild && location.IsInside(point, 0f)) return true;
        return false;
    }
}
