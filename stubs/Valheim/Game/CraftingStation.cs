// Stand-in for the game's CraftingStation: a workbench, forge and the like (its name and icon), and
// the pieces that need one are built within its build range.
using System.Collections.Generic;
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public Sprite m_icon;
    public float m_rangeBuild = 20f;

    private void Awake()
    {
        m_allStations.Add(this);
    }

    private void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    // The station of that name whose build range reaches the point; null when there is none.
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station != null && station.m_name == name && Vector3.Distance(station.transform.position, point) < station.m_rangeBuild) return station;
        }
        return null;
    }
}
