// Stand-in for the game's DungeonGenerator: builds a dungeon's rooms from a seed. A room-by-room
// dungeon gets between m_minRooms and m_maxRooms rooms, an entrance first, laid one after another.
using System.Collections.Generic;
using UnityEngine;

public class DungeonGenerator : MonoBehaviour
{
    public enum Algorithm
    {
        Dungeon,
        CampGrid,
        CampRadial
    }

    public Algorithm m_algorithm;
    public int m_maxRooms = 3;
    public int m_minRooms = 20;
    public Room.Theme m_themes = Room.Theme.Crypt;

    private readonly List<Room> m_placedRooms = new List<Room>();

    public void Generate(ZoneSystem.SpawnMode mode) { Generate(GetSeed(), mode); }

    // The same seed always gives the same rooms. The rooms are objects of the world, as the game's
    // networked rooms are: a new generation lays out new ones, and the generator lists only its last.
    public void Generate(int seed, ZoneSystem.SpawnMode mode)
    {
        m_placedRooms.Clear();
        System.Random random = new System.Random(seed);
        int low = Mathf.Min(m_minRooms, m_maxRooms), high = Mathf.Max(m_minRooms, m_maxRooms);
        int count = m_algorithm == Algorithm.Dungeon ? random.Next(low, high + 1) : high;
        Room.Theme theme = FirstTheme();
        Vector3 at = transform.position;
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject(i == 0 ? "Entrance" : "Room" + i);
            go.transform.position = at;
            Room room = go.AddComponent<Room>();
            room.m_theme = theme;
            room.m_entrance = i == 0;
            room.m_endCap = i == count - 1;
            m_placedRooms.Add(room);
            at += transform.rotation * new Vector3(0f, 0f, room.m_size.z);
        }
        Debug.Log("Dungeon " + name + " made " + m_placedRooms.Count + " rooms (" + theme + ")");
    }

    public int GetSeed()
    {
        int world = ZNet.World != null ? ZNet.World.m_seed : 0;
        Vector2s zone = ZoneSystem.GetZone(transform.position);
        return world + zone.x * 4271 + zone.y * 9187;
    }

    private Room.Theme FirstTheme()
    {
        for (int bit = 1; bit <= (int)Room.Theme.FortressRuins; bit <<= 1)
            if (((int)m_themes & bit) != 0) return (Room.Theme)bit;
        return Room.Theme.None;
    }
}
