// Stand-in for the game's Game: the running game session. It holds the player profile, spawns
// the local player, keeps the world modifiers, marks locations on the map, and on quitting saves
// the profile and the world.
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_durabilityRate = 1f;

    private static PlayerProfile m_profile;

    public GameObject m_playerPrefab;
    public bool m_shuttingDown;

    private void Awake()
    {
        instance = this;
        if (m_profile == null)
        {
            m_profile = new PlayerProfile("Player");
            m_profile.Load();
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void OnApplicationQuit()
    {
        Shutdown();
    }

    public static void SetProfile(string filename)
    {
        m_profile = new PlayerProfile(filename);
        m_profile.Load();
    }

    public PlayerProfile GetPlayerProfile() { return m_profile; }

    public void SavePlayerProfile(bool setLogoutTime)
    {
        if (Player.m_localPlayer != null) m_profile.SavePlayerData(Player.m_localPlayer);
        m_profile.Save();
    }

    // Makes the local player at the point and gives it the profile's character.
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        GameObject go = Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity);
        go.name = m_playerPrefab.name;
        Player player = go.GetComponent<Player>();
        player.SetLocalPlayer();
        m_profile.LoadPlayerData(player);
        return player;
    }

    public void Shutdown()
    {
        if (m_shuttingDown) return;
        m_shuttingDown = true;
        SavePlayerProfile(true);
        if (ZNet.instance != null) ZNet.instance.Save(true, false, false);
    }

    // Pins the nearest location of that name on the map (or all of them).
    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true, bool discoverAll = false)
    {
        if (ZoneSystem.instance == null || Minimap.instance == null) return;
        if (discoverAll)
        {
            foreach (ZoneSystem.LocationInstance location in ZoneSystem.instance.m_locationInstances.Values)
                if (location.m_location != null && location.m_location.m_prefabName == name)
                    Minimap.instance.DiscoverLocation(location.m_position, (Minimap.PinType)pinType, pinName, showMap);
            return;
        }
        ZoneSystem.LocationInstance closest;
        if (ZoneSystem.instance.FindClosestLocation(name, point, out closest))
            Minimap.instance.DiscoverLocation(closest.m_position, (Minimap.PinType)pinType, pinName, showMap);
    }
}
