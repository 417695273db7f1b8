// Stand-in for the game's World: a world's name, seed and ids, and where its save files live
// (the worlds folder of the save data path).
using System;
using System.IO;

public class World
{
    public string m_name = "";
    public string m_seedName = "";
    public int m_seed;
    public long m_uid;
    public int m_worldGenVersion = 2;

    public World(string name, string seed)
    {
        m_name = name;
        m_seedName = seed;
        m_seed = seed.GetStableHashCode();
        m_uid = Utils.GenerateUID();
    }

    // The name the world's files are saved under.
    public string m_worldName { get { return m_name; } }

    public static string GetWorldSavePath() { return Path.Combine(Utils.GetSaveDataPath(), "worlds"); }

    public string GetDBPath() { return Path.Combine(GetWorldSavePath(), m_name + ".db"); }

    public string GetMetaPath() { return Path.Combine(GetWorldSavePath(), m_name + ".fwl"); }

    public string[] GetSavePaths() { return new[] { GetDBPath(), GetMetaPath() }; }

    // The meta file: the world's name, seed, ids and generator version.
    public void SaveWorldMetaData(DateTime backupTimestamp)
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(34);
        pkg.Write(m_name);
        pkg.Write(m_seedName);
        pkg.Write(m_seed);
        pkg.Write(m_uid);
        pkg.Write(m_worldGenVersion);
        byte[] data = pkg.GetArray();
        Directory.CreateDirectory(GetWorldSavePath());
        using (FileStream file = File.Create(GetMetaPath()))
        using (BinaryWriter writer = new BinaryWriter(file))
        {
            writer.Write(data.Length);
            writer.Write(data);
        }
    }
}
