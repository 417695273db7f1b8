// Stand-in for the game's ZNet: the network session. Here it is always the server of a world
// played in this process, with the local player as admin; it owns the ZDO manager and the routed
// RPCs, keeps the network time and saves the world.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private static bool m_isServer = true;
    private static bool m_openServer;
    private static World m_world;
    private const int WorldVersion = 34;

    public static World World { get { return m_world; } }

    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private readonly List<string> m_adminList = new List<string>();
    private ZDOMan m_zdoMan;
    private ZRoutedRpc m_routedRpc;
    // A new world starts on the morning of its first day (30 minute days).
    private double m_netTime = 2340.0;
    private bool m_saving;

    public static void SetServer(bool server, bool openServer, bool publicServer, string serverName, string password, World world)
    {
        m_isServer = server;
        m_openServer = openServer;
        m_world = world;
    }

    private void Awake()
    {
        instance = this;
        long uid = Utils.GenerateUID();
        m_zdoMan = new ZDOMan(uid);
        m_routedRpc = new ZRoutedRpc(m_isServer);
        m_routedRpc.SetUID(uid);
        m_adminList.Add(uid.ToString());
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void Update()
    {
        m_netTime += Time.deltaTime;
    }

    public bool IsServer() { return m_isServer; }
    public bool IsDedicated() { return false; }
    public long GetUID() { return ZDOMan.GetSessionID(); }
    public string GetWorldName() { return m_world != null ? m_world.m_name : null; }
    public long GetWorldUID() { return m_world != null ? m_world.m_uid : 0L; }
    public double GetTimeSeconds() { return m_netTime; }
    public DateTime GetTime() { return new DateTime((long)(m_netTime * 10000000.0)); }

    public List<ZNetPeer> GetPeers() { return m_peers; }
    public List<ZNetPeer> GetConnectedPeers() { return new List<ZNetPeer>(m_peers); }

    // A peer that connected; on a player's game the first one is the server.
    public void AddPeer(ZNetPeer peer) { m_peers.Add(peer); }

    // The server has no server peer to talk to.
    public ZNetPeer GetServerPeer() { return m_isServer ? null : (m_peers.Count > 0 ? m_peers[0] : null); }

    // The players in the session: this game's, then each connected game's.
    public List<PlayerInfo> GetPlayerList()
    {
        List<PlayerInfo> players = new List<PlayerInfo>();
        if (Player.m_localPlayer != null) players.Add(new PlayerInfo { m_name = Player.m_localPlayer.GetPlayerName(), m_characterID = Player.m_localPlayer.GetZDOID() });
        foreach (ZNetPeer peer in m_peers) players.Add(new PlayerInfo { m_name = peer.m_playerName, m_characterID = peer.m_characterID });
        return players;
    }

    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public ZNetPeer GetPeer(long uid)
    {
        foreach (ZNetPeer peer in m_peers)
            if (peer.m_uid == uid) return peer;
        return null;
    }

    public bool IsConnected(long uid) { return uid == GetUID() || GetPeer(uid) != null; }

    public bool LocalPlayerIsAdminOrHost() { return m_isServer || m_adminList.Contains(GetUID().ToString()); }

    public bool IsAdmin(string hostName) { return m_adminList.Contains(hostName); }

    public bool IsSaving() { return m_saving; }

    // Where the world is made around: the local player, or the centre before there is one.
    public Vector3 GetReferencePosition() { return Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero; }

    // Saves the world when this is the server; the stand-in always saves at once.
    public void Save(bool sync, bool saveOtherPlayerProfiles = false, bool waitForNextFrame = false)
    {
        if (!m_isServer || m_world == null) return;
        SaveWorld(sync);
    }

    // Writes the world's database file (version, time, ZDOs, zone data) and its meta file.
    private void SaveWorld(bool sync)
    {
        m_saving = true;
        try
        {
            ZoneSystem.instance?.PrepareSave();
            m_zdoMan.PrepareSave();
            string path = m_world.GetDBPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                writer.Write(WorldVersion);
                writer.Write(m_netTime);
                m_zdoMan.SaveAsync(writer);
                if (ZoneSystem.instance != null) ZoneSystem.instance.SaveASync(writer);
            }
            m_world.SaveWorldMetaData(DateTime.Now);
            Debug.Log("World saved ( " + m_zdoMan.NrOfObjects() + " objects ) to " + path);
        }
        finally { m_saving = false; }
    }
}

// Stand-in for the game's ZNetPeer: another connected player, as the server sees it.
public class ZNetPeer
{
    public long m_uid;
    public ISocket m_socket;
    public string m_playerName = "";
    public ZDOID m_characterID = ZDOID.None;
    public Vector3 m_refPos;
    public bool m_server;

    public bool IsReady() { return true; }
}
