// Stand-in for the game's EffectList: prefabs (sounds, particles) spawned together at a point.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// The variant argument is ignored in this stub, so every enabled effect spawns; the game's
    /// EffectList uses it to choose which effects spawn.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var made = new List<GameObject>();
        if (m_effectPrefabs == null) return made.ToArray();
        foreach (EffectData data in m_effectPrefabs)
        {
            if (data == null || !data.m_enabled || data.m_prefab == null) continue;
            GameObject go = UnityEngine.Object.Instantiate(data.m_prefab, basePos, baseRot);
            if (data.m_scale) go.transform.localScale = data.m_prefab.transform.localScale * scale;
            if (data.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            made.Add(go);
        }
        return made.ToArray();
    }

}
