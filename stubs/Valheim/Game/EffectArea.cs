// Stand-in for the game's EffectArea: a marked sphere around a fire, a workbench or a base, asked
// whether a point lies inside one of a kind.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    private static readonly List<EffectArea> m_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;
    public float m_radius = 5f;

    private void Awake()
    {
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (EffectArea area in m_allAreas)
        {
            if (area == null || !area.isActiveAndEnabled || (area.m_type & type) == 0) continue;
            if (Vector3.Distance(area.transform.position, p) <= area.m_radius + radius) return area;
        }
        return null;
    }
}
