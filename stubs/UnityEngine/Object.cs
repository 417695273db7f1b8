// Stand-in for UnityEngine: Object (life, destruction, cloning, finding) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        // Every live object, in creation order (destroyed ones are swept out at the end of a frame).
        internal static readonly List<Object> all = new List<Object>();
        static int nextId = 1;

        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal int instanceId;
        [NonSerialized] internal bool destroyPending;
        [NonSerialized] internal bool dontDestroyOnLoad;
        string m_name = "";

        public Object()
        {
            instanceId = nextId++;
            all.Add(this);
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value ?? ""; }
        }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            var o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        // ---- destruction ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { EngineLoop.ScheduleDestroy(obj, Time.time + t); return; }
            obj.destroyPending = true;
            EngineLoop.ScheduleDestroy(obj, -1f);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        // Really destroys the object: for a GameObject its children and components too (OnDisable, OnDestroy).
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            target.dontDestroyOnLoad = true;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- finding ----

        internal static IEnumerable<Object> Live()
        {
            for (int i = 0; i < all.Count; i++)
            {
                var o = all[i];
                if (!o.destroyed) yield return o;
            }
        }

        static bool Findable(Object o, bool includeInactive)
        {
            if (includeInactive) return true;
            if (o is GameObject g) return g.activeInHierarchy;
            if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
            return true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in Live())
                if (type.IsInstanceOfType(o) && Findable(o, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Live())
                if (o is T t && Findable(o, includeInactive)) list.Add(t);
            return list.ToArray();
        }

        // ---- cloning ----

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return (T)Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // An asset: a field-by-field copy, then its serialised data copied deep.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = nextId++;
                copy.destroyPending = false;
                copy.dontDestroyOnLoad = false;
                all.Add(copy);
                var map0 = new Dictionary<object, object>(RefEq.Instance) { { original, copy } };
                CopyFields(original, copy, map0, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    GameObject.InvokeMessage(copy, "Awake");
                    GameObject.InvokeMessage(copy, "OnEnable");
                }
                return copy;
            }

            var map = new Dictionary<object, object>(RefEq.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject.suppressMessages++;
            GameObject clone;
            try
            {
                clone = CloneTree(sourceGo, map, pairs);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
                Transform t = clone.transform, st = sourceGo.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent != null)
                {
                    if (worldSpace)
                    {
                        t.SetParent(parent, false);
                        t.position = st.position;
                        t.rotation = st.rotation;
                    }
                    else t.SetParent(parent, false);
                }
                else
                {
                    t.localPosition = st.position;
                    t.localRotation = st.rotation;
                }
            }
            finally { GameObject.suppressMessages--; }
            clone.RefreshState();
            if (original is GameObject) return clone;
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.layer = src.layer;
            go.tag = src.tag;
            go.activeSelfRaw = src.activeSelfRaw;
            // the transform first (it may be a RectTransform)
            Transform st = src.transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            Transform t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            pairs.Add(new KeyValuePair<Component, Component>(st, t));
            var claimed = new HashSet<object>(RefEq.Instance) { t };
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                // A component that a [RequireComponent] already added is taken, not added twice.
                Component nc = null;
                foreach (var existing in go.components)
                    if (existing.GetType() == c.GetType() && !claimed.Contains(existing)) { nc = existing; break; }
                if (nc == null) nc = go.AddComponent(c.GetType());
                claimed.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in st.children.ToArray())
            {
                if (child.destroyed) continue;
                var cg = CloneTree(child.gameObject, map, pairs);
                cg.transform.SetParent(t, false);
            }
            return go;
        }

        internal static object CreateLike(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try { return Activator.CreateInstance(type, true); }
                catch { }
            }
            return FormatterServices.GetUninitializedObject(type);
        }

        // The fields Unity's serialiser would carry over: public or [SerializeField], not [NonSerialized];
        // for the engine's own types every field that is not [NonSerialized].
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static bool IsEngine(FieldInfo f) { return f.DeclaringType.Assembly == typeof(Object).Assembly; }

        static List<FieldInfo> CopiedFields(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                    // Unity also needs a custom class field's type to be [Serializable] before it
                    // copies it; this stub does not check, so any public or [SerializeField] class
                    // field is deep-copied.
                    if (!engine && !f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !engine) continue;
                    list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in CopiedFields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Object) && f.Name == "m_name") continue;
                object v = f.GetValue(src);
                bool ok;
                object nv = CopyValue(v, IsEngine(f), map, depth, out ok);
                if (ok) f.SetValue(dst, nv);
            }
        }

        static object CopyValue(object v, bool engine, Dictionary<object, object> map, int depth, out bool ok)
        {
            ok = true;
            if (v == null) return null;
            if (v is Object uo)
            {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType || v is Delegate || v is Type || v is MemberInfo) return v;
            if (depth > 8) { ok = false; return null; }
            // Plain objects are looked up in map, so one class instance reached from two fields
            // becomes one shared copy, made with the value's runtime type; Unity's serialiser,
            // outside [SerializeReference], copies such a value separately for each field, by the
            // field's declared type.
            object done;
            if (map.TryGetValue(v, out done)) return done;
            if (type.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    bool eok;
                    var e = CopyValue(a.GetValue(i), engine, map, depth + 1, out eok);
                    if (eok) na.SetValue(e, i);
                }
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)v;
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in l)
                {
                    bool eok;
                    var ne = CopyValue(e, engine, map, depth + 1, out eok);
                    nl.Add(eok ? ne : null);
                }
                return nl;
            }
            if (v is IEnumerable)
            {
                // Other collections are not serialised by Unity; the engine's own (dictionaries, sets) are copied.
                if (!engine || !type.IsGenericType) { ok = false; return null; }
                try { var c = Activator.CreateInstance(type, v); map[v] = c; return c; }
                catch { ok = false; return null; }
            }
            var copy = CreateLike(type);
            map[v] = copy;
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        internal sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            GameObject.InvokeMessage(so, "Awake");
            GameObject.InvokeMessage(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            GameObject.InvokeMessage(this, "OnDisable");
            GameObject.InvokeMessage(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
