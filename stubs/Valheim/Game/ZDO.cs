// Stand-in for the game's ZDO: the saved, networked state of one object (prefab, position,
// rotation, owner and typed values stored by name or by the name's stable hash).
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public enum ObjectType
    {
        Default,
        Prioritized,
        Solid,
        Terrain
    }

    public ZDOID m_uid = ZDOID.None;
    public bool Persistent;
    public bool Distant;
    public ObjectType Type;

    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, Vector3> m_vec3 = new Dictionary<int, Vector3>();
    private readonly Dictionary<int, Quaternion> m_quats = new Dictionary<int, Quaternion>();
    private readonly Dictionary<int, byte[]> m_byteArrays = new Dictionary<int, byte[]>();

    // A ZDO is valid while the object manager still holds it.
    public bool IsValid()
    {
        return !m_uid.IsNone() && ZDOMan.instance != null && ZDOMan.instance.GetZDO(m_uid) == this;
    }

    public int GetPrefab() { return m_prefab; }
    public void SetPrefab(int prefab) { m_prefab = prefab; }

    public Vector3 GetPosition() { return m_position; }
    public void SetPosition(Vector3 pos) { m_position = pos; }
    public Quaternion GetRotation() { return m_rotation; }
    public void SetRotation(Quaternion rot) { m_rotation = rot; }

    public Vector2s GetSector() { return ZoneSystem.GetZone(m_position); }

    public long GetOwner() { return m_owner; }
    public void SetOwner(long uid) { m_owner = uid; }
    public bool HasOwner() { return m_owner != 0L; }
    public bool IsOwner() { return m_owner == ZDOMan.GetSessionID(); }

    // ---- set ----

    public void Set(string name, float value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, int value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, bool value) { Set(name.GetStableHashCode(), value ? 1 : 0); }
    public void Set(string name, long value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, string value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, Vector3 value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, Quaternion value) { Set(name.GetStableHashCode(), value); }
    public void Set(string name, byte[] value) { Set(name.GetStableHashCode(), value); }

    /// <summary>
    /// Each setter only stores the value, while the game's ZDO also raises its data revision so the
    /// change is synced to other peers.
    /// </summary>
    public void Set(int hash, float value) { m_floats[hash] = value; }
    public void Set(int hash, int value) { m_ints[hash] = value; }
    public void Set(int hash, bool value) { m_ints[hash] = value ? 1 : 0; }
    public void Set(int hash, long value) { m_longs[hash] = value; }
    public void Set(int hash, string value) { m_strings[hash] = value; }
    public void Set(int hash, Vector3 value) { m_vec3[hash] = value; }
    public void Set(int hash, Quaternion value) { m_quats[hash] = value; }
    public void Set(int hash, byte[] value) { m_byteArrays[hash] = value; }

    // ---- get ----

    public float GetFloat(string name, float defaultValue = 0f) { return GetFloat(name.GetStableHashCode(), defaultValue); }
    public int GetInt(string name, int defaultValue = 0) { return GetInt(name.GetStableHashCode(), defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return GetBool(name.GetStableHashCode(), defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return GetLong(name.GetStableHashCode(), defaultValue); }
    public string GetString(string name, string defaultValue = "") { return GetString(name.GetStableHashCode(), defaultValue); }
    public Vector3 GetVec3(string name, Vector3 defaultValue) { return GetVec3(name.GetStableHashCode(), defaultValue); }
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) { return GetQuaternion(name.GetStableHashCode(), defaultValue); }
    public byte[] GetByteArray(string name, byte[] defaultValue = null) { return GetByteArray(name.GetStableHashCode(), defaultValue); }

    public float GetFloat(int hash, float defaultValue = 0f) { float v; return m_floats.TryGetValue(hash, out v) ? v : defaultValue; }
    public int GetInt(int hash, int defaultValue = 0) { int v; return m_ints.TryGetValue(hash, out v) ? v : defaultValue; }
    public bool GetBool(int hash, bool defaultValue = false) { int v; return m_ints.TryGetValue(hash, out v) ? v != 0 : defaultValue; }
    public long GetLong(int hash, long defaultValue = 0L) { long v; return m_longs.TryGetValue(hash, out v) ? v : defaultValue; }
    public string GetString(int hash, string defaultValue = "") { string v; return m_strings.TryGetValue(hash, out v) ? v : defaultValue; }
    public Vector3 GetVec3(int hash, Vector3 defaultValue) { Vector3 v; return m_vec3.TryGetValue(hash, out v) ? v : defaultValue; }
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) { Quaternion v; return m_quats.TryGetValue(hash, out v) ? v : defaultValue; }
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) { byte[] v; return m_byteArrays.TryGetValue(hash, out v) ? v : defaultValue; }

    // ---- save ----

    // Writes the whole object into a package, as a world save does.
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_uid);
        pkg.Write(m_prefab);
        pkg.Write(m_position);
        pkg.Write(m_rotation);
        pkg.Write(Persistent);
        pkg.Write(m_floats.Count);
        foreach (var kv in m_floats) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_ints.Count);
        foreach (var kv in m_ints) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_longs.Count);
        foreach (var kv in m_longs) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_strings.Count);
        foreach (var kv in m_strings) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_vec3.Count);
        foreach (var kv in m_vec3) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_quats.Count);
        foreach (var kv in m_quats) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        pkg.Write(m_byteArrays.Count);
        foreach (var kv in m_byteArrays) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
    }

    // Reads back what Save wrote; the id stays the one the object manager gave this ZDO.
    public void Load(ZPackage pkg)
    {
        pkg.ReadZDOID();
        m_prefab = pkg.ReadInt();
        m_position = pkg.ReadVector3();
        m_rotation = pkg.ReadQuaternion();
        Persistent = pkg.ReadBool();
        for (int n = pkg.ReadInt(); n > 0; n--) m_floats[pkg.ReadInt()] = pkg.ReadSingle();
        for (int n = pkg.ReadInt(); n > 0; n--) m_ints[pkg.ReadInt()] = pkg.ReadInt();
        for (int n = pkg.ReadInt(); n > 0; n--) m_longs[pkg.ReadInt()] = pkg.ReadLong();
        for (int n = pkg.ReadInt(); n > 0; n--) m_strings[pkg.ReadInt()] = pkg.ReadString();
        for (int n = pkg.ReadInt(); n > 0; n--) m_vec3[pkg.ReadInt()] = pkg.ReadVector3();
        for (int n = pkg.ReadInt(); n > 0; n--) m_quats[pkg.ReadInt()] = pkg.ReadQuaternion();
        for (int n = pkg.ReadInt(); n > 0; n--) m_byteArrays[pkg.ReadInt()] = pkg.ReadByteArray();
    }
}
