// Stand-in for the game's PlayerProfile: a character's name and id and what is kept of the player
// between sessions (where they were, their custom data), saved under the characters folder.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PlayerProfile
{
    private readonly string m_filename;
    private string m_playerName;
    private long m_playerID;
    private Vector3 m_logoutPoint;
    private bool m_haveLogoutPoint;
    private readonly Dictionary<string, string> m_customData = new Dictionary<string, string>();

    public PlayerProfile(string filename)
    {
        m_filename = filename;
        m_playerName = filename;
        m_playerID = Utils.GenerateUID();
    }

    public string GetName() { return m_playerName; }
    public void SetName(string name) { m_playerName = name; }
    public long GetPlayerID() { return m_playerID; }
    public string GetFilename() { return m_filename; }

    public string GetPath() { return Path.Combine(Path.Combine(Utils.GetSaveDataPath(), "characters"), m_filename + ".fch"); }

    public void SavePlayerData(Player player)
    {
        m_logoutPoint = player.transform.position;
        m_haveLogoutPoint = true;
        m_customData.Clear();
        foreach (KeyValuePair<string, string> kv in player.m_customData) m_customData[kv.Key] = kv.Value;
    }

    public void LoadPlayerData(Player player)
    {
        player.SetPlayerID(m_playerID, m_playerName);
        foreach (KeyValuePair<string, string> kv in m_customData) player.m_customData[kv.Key] = kv.Value;
    }

    public bool HaveLogoutPoint() { return m_haveLogoutPoint; }
    public Vector3 GetLogoutPoint() { return m_logoutPoint; }

    /// <summary>
    /// Only the name, id, one logout point and custom data are written, after a fixed leading 1
    /// that Load reads and ignores. The game's profile also keeps the character's inventory, skills
    /// and per-world positions.
    /// </summary>
    public bool Save()
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(1);
        pkg.Write(m_playerName);
        pkg.Write(m_playerID);
        pkg.Write(m_haveLogoutPoint);
        pkg.Write(m_logoutPoint);
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> kv in m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        Directory.CreateDirectory(Path.GetDirectoryName(GetPath()));
        File.WriteAllBytes(GetPath(), pkg.GetArray());
        return true;
    }

    public bool Load()
    {
        if (!File.Exists(GetPath())) return false;
        ZPackage pkg = new ZPackage(File.ReadAllBytes(GetPath()));
        pkg.ReadInt();
        m_playerName = pkg.ReadString();
        m_playerID = pkg.ReadLong();
        m_haveLogoutPoint = pkg.ReadBool();
        m_logoutPoint = pkg.ReadVector3();
        int count = pkg.ReadInt();
        m_customData.Clear();
        for (int i = 0; i < count; i++) m_customData[pkg.ReadString()] = pkg.ReadString();
        return true;
    }
}
