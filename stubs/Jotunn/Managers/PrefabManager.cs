// Stand-in for Jotunn.Managers: prefabs by name. GetPrefab looks in the prefabs added here, then in
// the game's ZNetScene and ObjectDB. Clones are kept under an inactive holder so that they do not
// wake up as scene objects. Added prefabs go into the game's ZNetScene, at once when it exists and
// again for each new one.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager _instance;
        public static PrefabManager Instance { get { return _instance ?? (_instance = new PrefabManager()); } }

        /// <summary>Raised once, the first time the game's prefabs exist.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        internal static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Jotunn");

        /// <summary>The prefabs added through AddPrefab, by name.</summary>
        internal readonly Dictionary<string, CustomPrefab> Prefabs = new Dictionary<string, CustomPrefab>();

        private bool _vanillaAnnounced;
        private GameObject _container;

        /// <summary>The inactive holder of clones and added prefabs.</summary>
        internal GameObject PrefabContainer
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject("Prefabs");
                    _container.SetActive(false);
                    Object.DontDestroyOnLoad(_container);
                }
                return _container;
            }
        }

        public GameObject GetPrefab(string name)
        {
            CustomPrefab custom;
            if (name != null && Prefabs.TryGetValue(name, out custom) && custom.Prefab != null)
                return custom.Prefab;
            return Cache.GetPrefab<GameObject>(name);
        }

        /// <summary>A copy of the named prefab under a new name, or null when there is no such prefab.</summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = GetPrefab(baseName);
            if (source == null)
            {
                Log.LogWarning("Failed to clone prefab " + baseName + ": it does not exist");
                return null;
            }
            return CreateClonedPrefab(name, source);
        }

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (prefab == null)
            {
                Log.LogWarning("Failed to clone a prefab into " + name + ": no source given");
                return null;
            }
            GameObject clone = Object.Instantiate(prefab, PrefabContainer.transform);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            AddPrefab(new CustomPrefab(prefab, false));
        }

        public void AddPrefab(CustomPrefab customPrefab)
        {
            if (customPrefab == null || customPrefab.Prefab == null)
            {
                Log.LogWarning("Tried to add a prefab that is not there");
                return;
            }
            string name = customPrefab.Prefab.name;
            if (Prefabs.ContainsKey(name))
            {
                Log.LogWarning("Prefab " + name + " already exists");
                return;
            }
            customPrefab.Prefab.transform.SetParent(PrefabContainer.transform, false);
            Prefabs.Add(name, customPrefab);
            if (ZNetScene.instance != null) Register(ZNetScene.instance, customPrefab.Prefab);
        }

        /// <summary>Raises OnVanillaPrefabsAvailable the first time it is called.</summary>
        internal void VanillaPrefabsAvailable()
        {
            if (_vanillaAnnounced) return;
            _vanillaAnnounced = true;
            Raise(OnVanillaPrefabsAvailable, nameof(OnVanillaPrefabsAvailable));
        }

        /// <summary>Puts every added prefab into the game's ZNetScene.</summary>
        internal void RegisterAll()
        {
            if (ZNetScene.instance == null) return;
            foreach (CustomPrefab custom in Prefabs.Values)
                if (custom.Prefab != null) Register(ZNetScene.instance, custom.Prefab);
        }

        private static readonly FieldInfo NamedPrefabs = typeof(ZNetScene).GetField("m_namedPrefabs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private static void Register(ZNetScene scene, GameObject prefab)
        {
            if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
            var named = NamedPrefabs?.GetValue(scene) as Dictionary<int, GameObject>;
            if (named != null) named[prefab.name.GetStableHashCode()] = prefab;
        }

        /// <summary>Calls each handler; one that throws is logged and the others still run.</summary>
        internal static void Raise(Action handlers, string name)
        {
            if (handlers == null) return;
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Log.LogWarning("Exception thrown at event " + name + " in " + handler.Method.DeclaringType?.Name + "." + handler.Method.Name + ":\n" + e);
                }
            }
        }

        /// <summary>The game's own objects by name.</summary>
        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : Object
            {
                if (string.IsNullOrEmpty(name)) return null;
                if (typeof(T) == typeof(GameObject))
                {
                    GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
                    if (found == null && ObjectDB.instance != null) found = ObjectDB.instance.GetItemPrefab(name);
                    return found as T;
                }
                if (typeof(StatusEffect).IsAssignableFrom(typeof(T)))
                {
                    if (ObjectDB.instance == null) return null;
                    foreach (StatusEffect effect in ObjectDB.instance.m_StatusEffects)
                        if (effect != null && effect.name == name && effect is T typed) return typed;
                    return null;
                }
                return null;
            }
        }
    }
}
