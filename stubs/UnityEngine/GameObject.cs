// Stand-in for UnityEngine: GameObject, Component, Behaviour and MonoBehaviour (messages, coroutines, invokes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // While > 0 (during cloning) AddComponent does not send Awake/OnEnable.
        internal static int suppressMessages;

        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfRaw = true;
        [NonSerialized] Transform m_transform;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.gameObject = this;
            components.Add(m_transform);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept as the layer here; Unity only accepts layers from 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted as a tag here, and an empty or null one becomes "Untagged";
            // Unity refuses a tag that is not defined in its tag manager.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag) { return m_tag == tag; }

        public bool activeSelf { get { return activeSelfRaw; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parentRaw)
                    if (!t.gameObject.activeSelfRaw || t.gameObject.destroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfRaw == value) return;
            activeSelfRaw = value;
            RefreshState();
        }

        // Sends Awake/OnEnable/OnDisable to the behaviours of this object and its children as their state now asks.
        internal void RefreshState()
        {
            if (suppressMessages > 0 || destroyed) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Refresh();
            foreach (var child in m_transform.children.ToArray())
                if (!child.destroyed) child.gameObject.RefreshState();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType == typeof(Transform)) return m_transform;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (m_transform.GetType() == componentType) return m_transform;
                var nt = (Transform)Activator.CreateInstance(componentType, true);
                nt.gameObject = this;
                nt.TakeOver(m_transform);
                components[components.IndexOf(m_transform)] = nt;
                m_transform.destroyed = true;
                m_transform = nt;
                return nt;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            Component.pendingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            finally { Component.pendingOwner = null; }
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && suppressMessages == 0) mb.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            foreach (var child in m_transform.children)
            {
                if (child.destroyed || !includeInactive && !child.gameObject.activeSelfRaw) continue;
                var r = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectChildren(list, includeInactive, true);
            return list.ToArray();
        }

        void CollectChildren<T>(List<T> list, bool includeInactive, bool top)
        {
            if (destroyed || !includeInactive && (top ? !activeInHierarchy : !activeSelfRaw)) return;
            foreach (var c in components)
                if (c is T t && !c.destroyed) list.Add(t);
            foreach (var child in m_transform.children)
                if (!child.destroyed) child.gameObject.CollectChildren(list, includeInactive, false);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.parentRaw)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var r = t.gameObject.GetComponent<T>();
                if (r != null) return r;
            }
            return default(T);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            // A leading slash is just trimmed here, so the first name can match an object at any
            // depth; in Unity a leading slash limits the search to root objects.
            string first = name.TrimStart('/'), rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0) { rest = first.Substring(slash + 1); first = first.Substring(0, slash); }
            foreach (var o in Live())
            {
                if (!(o is GameObject g) || g.name != first || !g.activeInHierarchy) continue;
                if (rest == null) return g;
                var t = g.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored. No error is logged when no behaviour has the
            // method, while Unity logs one under RequireReceiver.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) InvokeMessage(c, methodName, value, true);
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The most derived method of that name with no parameter, or (when allowArg) one parameter.
        internal static MethodInfo FindMessage(Type type, string name, bool allowArg = false)
        {
            Dictionary<string, MethodInfo> byName;
            if (!messageCache.TryGetValue(type, out byName)) messageCache[type] = byName = new Dictionary<string, MethodInfo>();
            string key = allowArg ? name + "/1" : name;
            MethodInfo m;
            if (byName.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (n == 0) { m = mi; break; }
                    if (n == 1 && allowArg && m == null) m = mi;
                }
            byName[key] = m;
            return m;
        }

        // Calls a message method by name if the object has one; an exception is logged, never thrown on.
        internal static bool InvokeMessage(object target, string name, object arg = null, bool allowArg = false)
        {
            var m = FindMessage(target.GetType(), name, allowArg);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                object r = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex, target as Object);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, target as Object);
            }
            return true;
        }

        // ---- destruction ----

        internal override void DestroyNow()
        {
            if (destroyed) return;
            var all = new List<GameObject>();
            Collect(all);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb) mb.DisableForDestroy();
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && !(c is Transform)) c.DestroyNow();
            if (m_transform.parentRaw != null) m_transform.parentRaw.children.Remove(m_transform);
            foreach (var g in all) { g.m_transform.destroyed = true; g.destroyed = true; }
        }

        void Collect(List<GameObject> list)
        {
            list.Add(this);
            foreach (var child in m_transform.children)
                if (!child.gameObject.destroyed) child.gameObject.Collect(list);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject pendingOwner;
        [NonSerialized] GameObject m_gameObject;

        public Component()
        {
            m_gameObject = pendingOwner;
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
            internal set { m_gameObject = value; }
        }

        public Transform transform { get { return m_gameObject?.transform; } }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return gameObject.GetComponentInParent<T>(includeInactive); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform && m_gameObject != null && !m_gameObject.destroyed && m_gameObject.transform == this)
            {
                m_gameObject.DestroyNow();
                return;
            }
            if (this is MonoBehaviour mb)
            {
                mb.DisableForDestroy();
                if (mb.awoken) GameObject.InvokeMessage(mb, "OnDestroy");
            }
            destroyed = true;
            m_gameObject?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !destroyed) mb.Refresh();
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy && !destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enabledState, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Sends Awake (once, when first active) and OnEnable/OnDisable as the object's state asks.
        internal void Refresh()
        {
            if (destroyed || gameObject == null) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                EngineLoop.Register(this);
                GameObject.InvokeMessage(this, "Awake");
                if (destroyed) return;
                active = gameObject.activeInHierarchy;
            }
            bool want = active && enabled && awoken;
            if (want == enabledState) { if (!active) StopAllCoroutines(); return; }
            enabledState = want;
            if (want) GameObject.InvokeMessage(this, "OnEnable");
            else
            {
                GameObject.InvokeMessage(this, "OnDisable");
                if (!gameObject.activeInHierarchy) StopAllCoroutines();
            }
        }

        internal void DisableForDestroy()
        {
            if (enabledState)
            {
                enabledState = false;
                GameObject.InvokeMessage(this, "OnDisable");
            }
            StopAllCoroutines();
            CancelInvoke();
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            EngineLoop.AddCoroutine(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.root == routine) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
            coroutines.Clear();
        }

        // ---- invokes ----

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop.CancelInvoke(this); }
    }
}
