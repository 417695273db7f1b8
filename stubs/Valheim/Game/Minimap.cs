// Stand-in for the game's Minimap: the map's pins (added, removed, saved with the character) and
// the explored area, kept as a grid of explored cells.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
        RandomEvent,
        Ping,
        EventArea,
        Hildir1,
        Hildir2,
        Hildir3
    }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public Splatform.PlatformUserID m_author;
    }

    public static Minimap instance;

    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public float m_exploreRadius = 100f;

    private List<PinData> m_pins = new List<PinData>();
    private bool[] m_explored;

    private void Awake()
    {
        instance = this;
        m_explored = new bool[m_textureSize * m_textureSize];
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (Player.m_localPlayer != null) Explore(Player.m_localPlayer.transform.position, m_exploreRadius);
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L, Splatform.PlatformUserID author = default(Splatform.PlatformUserID))
    {
        PinData pin = new PinData { m_type = type, m_name = name, m_pos = pos, m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_author = author };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) { m_pins.Remove(pin); }

    // Removes the nearest pin within the radius.
    public bool RemovePin(Vector3 pos, float radius)
    {
        PinData closest = GetClosestPin(pos, radius);
        if (closest == null) return false;
        RemovePin(closest);
        return true;
    }

    public PinData GetClosestPin(Vector3 pos, float radius)
    {
        PinData closest = null;
        float best = radius;
        foreach (PinData pin in m_pins)
        {
            float distance = Utils.DistanceXZ(pos, pin.m_pos);
            if (distance < best) { best = distance; closest = pin; }
        }
        return closest;
    }

    public bool HaveSimilarPin(Vector3 pos, PinType type, string name, bool save)
    {
        foreach (PinData pin in m_pins)
            if (pin.m_name == name && pin.m_type == type && pin.m_save == save && Utils.DistanceXZ(pos, pin.m_pos) < 1f) return true;
        return false;
    }

    public bool DiscoverLocation(Vector3 pos, PinType type, string name, bool showMap)
    {
        // showMap is ignored in this stub; in the game it brings up the map at the discovered
        // location.
        if (HaveSimilarPin(pos, type, name, true)) return false;
        AddPin(pos, type, name, true, false, 0L);
        return true;
    }

    // Marks the cells within the radius as explored; true when any was new.
    public bool Explore(Vector3 p, float radius)
    {
        bool changed = false;
        int cells = Mathf.CeilToInt(radius / m_pixelSize);
        WorldToPixel(p, out int px, out int py);
        for (int y = py - cells; y <= py + cells; y++)
            for (int x = px - cells; x <= px + cells; x++)
            {
                if (x < 0 || y < 0 || x >= m_textureSize || y >= m_textureSize) continue;
                if (new Vector2(x - px, y - py).magnitude > cells) continue;
                if (m_explored[y * m_textureSize + x]) continue;
                m_explored[y * m_textureSize + x] = true;
                changed = true;
            }
        return changed;
    }

    public bool IsExplored(Vector3 worldPoint)
    {
        WorldToPixel(worldPoint, out int x, out int y);
        return x >= 0 && y >= 0 && x < m_textureSize && y < m_textureSize && m_explored[y * m_textureSize + x];
    }

    private void WorldToPixel(Vector3 p, out int x, out int y)
    {
        x = Mathf.FloorToInt(p.x / m_pixelSize + m_textureSize / 2f);
        y = Mathf.FloorToInt(p.z / m_pixelSize + m_textureSize / 2f);
    }
}
