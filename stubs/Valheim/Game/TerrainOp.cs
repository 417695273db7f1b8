// Stand-in for the game's TerrainOp: a terrain edit (level, raise, smooth, paint) handed to the
// TerrainComp of every zone it reaches.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainOp : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public float m_levelOffset;
        public bool m_level;
        public float m_levelRadius = 2f;
        public bool m_square = true;
        public bool m_raise;
        public float m_raiseRadius = 2f;
        public float m_raisePower;
        public float m_raiseDelta;
        public bool m_smooth;
        public float m_smoothRadius = 2f;
        public float m_smoothPower = 3f;
        public bool m_paintCleared = true;
        public bool m_paintHeightCheck;
        public TerrainModifier.PaintType m_paintType;
        public float m_paintRadius = 2f;
        public bool m_halfOffset;

        public float GetRadius()
        {
            float radius = 0f;
            if (m_level) radius = Mathf.Max(radius, m_levelRadius);
            if (m_raise) radius = Mathf.Max(radius, m_raiseRadius);
            if (m_smooth) radius = Mathf.Max(radius, m_smoothRadius);
            if (m_paintCleared) radius = Mathf.Max(radius, m_paintRadius);
            return radius;
        }
    }

    public Settings m_settings = new Settings();

    // Applies the edit where this object stands, then removes the object.
    private void Start()
    {
        List<Heightmap> maps = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, m_settings.GetRadius(), maps);
        foreach (Heightmap map in maps)
        {
            TerrainComp comp = map.GetAndCreateTerrainCompiler();
            if (comp != null) comp.ApplyOperation(this);
        }
        Destroy(gameObject);
    }
}
