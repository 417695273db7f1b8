// Stand-in for the game's ZDOMan: holds every ZDO of the world by id, makes new ones for this
// session, finds them by zone or prefab and writes them all when the world is saved.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ZDOMan
{
    public static ZDOMan instance;

    private static long s_sessionID;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1u;

    public ZDOMan(long sessionID)
    {
        instance = this;
        s_sessionID = sessionID;
    }

    public static long GetSessionID() { return s_sessionID; }

    // A new ZDO owned by this session.
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(s_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    // An object another peer made, as its ZDO arrives when it comes into view; that peer owns it.
    public ZDO AddPeerZDO(ZDOID id, int prefabHash, Vector3 position)
    {
        ZDO zdo = new ZDO { m_uid = id };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(id.UserID);
        m_objectsByID[id] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        ZDO zdo;
        return !id.IsNone() && m_objectsByID.TryGetValue(id, out zdo) ? zdo : null;
    }

    // Only the owner may destroy an object, as in the game.
    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !zdo.IsOwner()) return;
        m_objectsByID.Remove(zdo.m_uid);
    }

    public int NrOfObjects() { return m_objectsByID.Count; }

    // Every object in one zone (sector).
    public void FindObjects(Vector2s sector, List<ZDO> objects)
    {
        foreach (ZDO zdo in m_objectsByID.Values)
            if (zdo.GetSector() == sector) objects.Add(zdo);
    }

    // Every object of one prefab in the world. The game goes through the zones a few at a time and
    // answers true once done; the stand-in goes through them all at once.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        foreach (ZDO zdo in m_objectsByID.Values)
            if (zdo.GetPrefab() == hash) zdos.Add(zdo);
        index = m_objectsByID.Count;
        return true;
    }

    public void PrepareSave()
    {
    }

    // Writes the persistent objects: their count, then each one as a package.
    public void SaveAsync(BinaryWriter writer)
    {
        List<ZDO> saved = new List<ZDO>();
        foreach (ZDO zdo in m_objectsByID.Values)
            if (zdo.Persistent) saved.Add(zdo);
        writer.Write(s_sessionID);
        writer.Write(m_nextUid);
        writer.Write(saved.Count);
        foreach (ZDO zdo in saved)
        {
            ZPackage pkg = new ZPackage();
            zdo.Save(pkg);
            byte[] data = pkg.GetArray();
            writer.Write(data.Length);
            writer.Write(data);
        }
    }
}
