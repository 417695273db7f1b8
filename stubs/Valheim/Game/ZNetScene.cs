// Stand-in for the game's ZNetScene: the table of network prefabs by name hash and the live
// objects by ZDO; it creates objects for ZDOs and destroys objects together with their ZDO.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    private void Awake()
    {
        instance = this;
        // The game's own prefabs hold the terrain compiler, which keeps a zone's ground edits.
        GameObject compiler = new GameObject("_TerrainCompiler");
        compiler.transform.SetParent(transform, false);
        compiler.SetActive(false);
        compiler.AddComponent<ZNetView>().m_persistent = true;
        compiler.AddComponent<TerrainComp>();
        m_prefabs.Add(compiler);
        foreach (GameObject prefab in m_prefabs)
            if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        foreach (GameObject prefab in m_nonNetViewPrefabs)
            if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) { return GetPrefab(name.GetStableHashCode()); }

    public GameObject GetPrefab(int hash)
    {
        GameObject prefab;
        return m_namedPrefabs.TryGetValue(hash, out prefab) ? prefab : null;
    }

    public List<string> GetPrefabNames()
    {
        List<string> names = new List<string>();
        foreach (GameObject prefab in m_namedPrefabs.Values) names.Add(prefab.name);
        return names;
    }

    internal void AddInstance(ZDO zdo, ZNetView view) { m_instances[zdo] = view; }

    internal void RemoveInstance(ZDO zdo) { m_instances.Remove(zdo); }

    public ZNetView FindInstance(ZDO zdo)
    {
        ZNetView view;
        return zdo != null && m_instances.TryGetValue(zdo, out view) ? view : null;
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(id) : null;
        ZNetView view = FindInstance(zdo);
        return view != null ? view.gameObject : null;
    }

    // Makes the scene object of a ZDO from its prefab.
    private GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null) return null;
        ZNetView.m_initZDO = zdo;
        GameObject made = Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        ZNetView.m_initZDO = null;
        return made;
    }

    // The owner destroys the ZDO with the object; anyone else only its copy of the object.
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            ZDO zdo = view.GetZDO();
            view.ResetZDO();
            m_instances.Remove(zdo);
            if (zdo.IsOwner()) ZDOMan.instance.DestroyZDO(zdo);
        }
        Object.Destroy(go);
    }

    public bool IsAreaReady(Vector3 point) { return true; }
}
