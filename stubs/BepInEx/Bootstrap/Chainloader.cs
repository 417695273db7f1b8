// Stand-in for BepInEx.Bootstrap: the loader. The game program calls Start, which sets the folders,
// loads every dll in BepInEx/plugins, and starts each plug-in class it finds on one manager object
// (AddComponent runs its Awake), dependencies first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The plug-ins that are loaded, by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>The object that holds every plug-in.</summary>
        public static GameObject ManagerObject { get; private set; }

        private static bool _resolverAdded;

        /// <summary>
        /// Unlike BepInEx, where Initialize sets the paths and a Start without arguments loads the
        /// plug-ins, this stub does both in one call that takes the game folder and the program's
        /// name.
        /// </summary>
        public static void Start(string gameRootPath, string processName)
        {
            Paths.GameRootPath = Path.GetFullPath(gameRootPath);
            Paths.ExecutablePath = Path.Combine(Paths.GameRootPath, processName);
            Paths.BepInExRootPath = Path.Combine(Paths.GameRootPath, "BepInEx");
            Paths.ConfigPath = Path.Combine(Paths.BepInExRootPath, "config");
            Paths.PluginPath = Path.Combine(Paths.BepInExRootPath, "plugins");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            Logger.NewFile();
            ManualLogSource log = Logger.Own;
            log.LogMessage("Chainloader started");

            if (!_resolverAdded)
            {
                _resolverAdded = true;
                AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPlugins;
            }

            var found = new List<PluginInfo>();
            foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                Assembly assembly;
                try
                {
                    // Every dll is loaded here to look for plug-in classes, whereas BepInEx first
                    // reads each dll's types with Mono.Cecil and loads only the dlls that hold a
                    // plug-in.
                    assembly = LoadAssembly(dll);
                }
                catch (Exception e)
                {
                    log.LogError("Could not load " + dll + ": " + e.Message);
                    continue;
                }
                foreach (Type type in TypesOf(assembly, log))
                {
                    if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    BepInPlugin metadata = AttributesOf<BepInPlugin>(type).FirstOrDefault();
                    if (metadata == null) continue;
                    found.Add(new PluginInfo
                    {
                        Metadata = metadata,
                        Processes = AttributesOf<BepInProcess>(type),
                        Dependencies = AttributesOf<BepInDependency>(type),
                        Location = dll,
                        PluginType = type
                    });
                }
            }

            var byGuid = new Dictionary<string, PluginInfo>();
            foreach (PluginInfo info in found)
            {
                if (byGuid.ContainsKey(info.Metadata.GUID))
                {
                    log.LogWarning("Skipping [" + info + "] because a plugin with the same GUID (" + info.Metadata.GUID + ") is already there");
                    continue;
                }
                if (info.Processes.Any() && !info.Processes.Any(p => SameProcess(p.ProcessName, processName)))
                {
                    log.LogWarning("Skipping [" + info + "] because of process filters (" + string.Join(", ", info.Processes.Select(p => p.ProcessName).ToArray()) + ")");
                    continue;
                }
                byGuid[info.Metadata.GUID] = info;
            }

            List<PluginInfo> order = SortByDependencies(byGuid);
            log.LogInfo(order.Count + " plugin" + (order.Count == 1 ? "" : "s") + " to load");

            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }

            foreach (PluginInfo info in order)
            {
                string missing = MissingDependency(info);
                if (missing != null)
                {
                    log.LogError("Could not load [" + info + "] because it has a missing or too old dependency: " + missing + ". Fix this by installing it.");
                    continue;
                }
                log.LogInfo("Loading [" + info + "]");
                PluginInfos[info.Metadata.GUID] = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(info.PluginType);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(info.Metadata.GUID);
                    log.LogError("Error loading [" + info + "] : " + (e.InnerException ?? e));
                }
            }
            log.LogMessage("Chainloader startup complete");
        }

        internal static T[] AttributesOf<T>(Type type) where T : Attribute
        {
            return type.GetCustomAttributes(typeof(T), true).Cast<T>().ToArray();
        }

        private static bool SameProcess(string wanted, string running)
        {
            return string.Equals(Path.GetFileNameWithoutExtension(wanted), Path.GetFileNameWithoutExtension(running), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The hard dependency that is not loaded or older than asked for, or null when all are there.</summary>
        private static string MissingDependency(PluginInfo info)
        {
            foreach (BepInDependency dependency in info.Dependencies)
            {
                if ((dependency.Flags & BepInDependency.DependencyFlags.HardDependency) == 0) continue;
                PluginInfo have;
                if (!PluginInfos.TryGetValue(dependency.DependencyGUID, out have))
                    return dependency.DependencyGUID;
                if (have.Metadata.Version != null && have.Metadata.Version < dependency.MinimumVersion)
                    return dependency.DependencyGUID + " " + dependency.MinimumVersion + " or newer (" + have.Metadata.Version + " is there)";
            }
            return null;
        }

        /// <summary>Each plug-in after the ones it depends on (hard or soft) that are there; otherwise by GUID.</summary>
        private static List<PluginInfo> SortByDependencies(Dictionary<string, PluginInfo> byGuid)
        {
            var order = new List<PluginInfo>();
            var done = new HashSet<string>();
            var visiting = new HashSet<string>();
            foreach (string guid in byGuid.Keys.OrderBy(x => x, StringComparer.Ordinal))
                Visit(guid, byGuid, order, done, visiting);
            return order;
        }

        private static void Visit(string guid, Dictionary<string, PluginInfo> byGuid, List<PluginInfo> order, HashSet<string> done, HashSet<string> visiting)
        {
            if (done.Contains(guid) || !visiting.Add(guid)) return;
            PluginInfo info = byGuid[guid];
            foreach (BepInDependency dependency in info.Dependencies)
                if (byGuid.ContainsKey(dependency.DependencyGUID))
                    Visit(dependency.DependencyGUID, byGuid, order, done, visiting);
            visiting.Remove(guid);
            done.Add(guid);
            order.Add(info);
        }

        /// <summary>The assembly, or the one of that name that is loaded already.</summary>
        private static Assembly LoadAssembly(string path)
        {
            AssemblyName name = AssemblyName.GetAssemblyName(path);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
            return loaded ?? Assembly.LoadFrom(path);
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly, ManualLogSource log)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                log.LogWarning("Some types of " + assembly.GetName().Name + " could not be loaded: " + string.Join("; ", e.LoaderExceptions.Where(x => x != null).Select(x => x.Message).Distinct().ToArray()));
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>Finds a dll one plug-in needs among the others, as BepInEx does.</summary>
        private static Assembly ResolveFromPlugins(object sender, ResolveEventArgs args)
        {
            string wanted = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == wanted);
            if (loaded != null) return loaded;
            if (Paths.PluginPath == null || !Directory.Exists(Paths.PluginPath)) return null;
            string file = Directory.GetFiles(Paths.PluginPath, wanted + ".dll", SearchOption.AllDirectories).FirstOrDefault();
            return file == null ? null : Assembly.LoadFrom(file);
        }
    }
}
