// Stand-in for the game's ZNetView: ties a scene object to its ZDO. Made in the world, it gets a
// new ZDO for its prefab (or the one ZNetScene is creating it for), owned by this session; its
// RPCs are called in-process. The owner keeps the ZDO where the object is, as the game's
// ZSyncTransform does for things that move.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    internal static ZDO m_initZDO;

    public bool m_persistent;
    public bool m_distant;
    public ZDO.ObjectType m_type;
    public bool m_syncInitialScale;

    private ZDO m_zdo;
    private readonly Dictionary<int, RoutedMethod> m_functions = new Dictionary<int, RoutedMethod>();

    private void Awake()
    {
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
            transform.position = m_zdo.GetPosition();
            transform.rotation = m_zdo.GetRotation();
        }
        else
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, GetPrefabName().GetStableHashCode());
            m_zdo.SetRotation(transform.rotation);
            m_zdo.Persistent = m_persistent;
            m_zdo.Distant = m_distant;
            m_zdo.Type = m_type;
            if (m_syncInitialScale) m_zdo.Set("scale", transform.localScale);
        }
        if (ZNetScene.instance != null) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(m_zdo);
    }

    private void LateUpdate()
    {
        if (m_zdo == null || !m_zdo.IsOwner()) return;
        m_zdo.SetPosition(transform.position);
        m_zdo.SetRotation(transform.rotation);
    }

    public string GetPrefabName() { return Utils.GetPrefabName(gameObject); }

    public ZDO GetZDO() { return m_zdo; }

    public bool IsValid() { return m_zdo != null && m_zdo.IsValid(); }

    public bool IsOwner() { return IsValid() && m_zdo.IsOwner(); }

    public bool HasOwner() { return IsValid() && m_zdo.HasOwner(); }

    public void ClaimOwnership()
    {
        if (IsValid() && !IsOwner()) m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    internal void ResetZDO() { m_zdo = null; }

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
        if (IsValid()) m_zdo.Set("scale", scale);
    }

    // Destroys the object and its ZDO, as the owner does.
    public void Destroy() { ZNetScene.instance.Destroy(gameObject); }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }

    public void Unregister(string name) { m_functions.Remove(name.GetStableHashCode()); }

    // The call goes to the object's owner, which is this session.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid()) return;
        InvokeRPC(m_zdo.GetOwner(), method, parameters);
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid()) return;
        if (targetID != ZRoutedRpc.Everybody && targetID != ZDOMan.GetSessionID()) return;
        HandleRoutedRPC(ZDOMan.GetSessionID(), method, parameters);
    }

    internal void HandleRoutedRPC(long sender, string method, object[] parameters)
    {
        RoutedMethod f;
        if (m_functions.TryGetValue(method.GetStableHashCode(), out f)) f.Invoke(sender, parameters);
    }
}
