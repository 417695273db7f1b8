// Stand-in for Jotunn: the library's own plug-in. The loader starts it from the plugins folder like
// any plug-in. Each frame it hands the mods' console commands to the game's console once that exists,
// and checks whether the game's prefab tables exist yet; when they do it tells
// the managers, which announce the vanilla prefabs (once) and add their own prefabs, status effects
// and pieces to the game (each time a new ObjectDB appears).
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin(ModGuid, ModName, Version)]
    public class Main : BaseUnityPlugin
    {
        public const string Version = "2.30.0";
        public const string ModName = "Jotunn";
        public const string ModGuid = "com.jotunn.jotunn";

        internal static Main Instance;

        /// <summary>The ObjectDB the managers last registered into.</summary>
        private ObjectDB _registeredIn;

        private void Awake()
        {
            Instance = this;
            GUIManager.Instance.Init();
            Logger.LogInfo("Jotunn " + Version + " loaded");
        }

        private void Update()
        {
            CommandManager.Instance.AddToConsole();
            if (ZNetScene.instance == null || ObjectDB.instance == null) return;
            PrefabManager.Instance.VanillaPrefabsAvailable();
            if (_registeredIn == ObjectDB.instance) return;
            _registeredIn = ObjectDB.instance;
            PrefabManager.Instance.RegisterAll();
            ItemManager.Instance.RegisterAll();
            PieceManager.Instance.RegisterAll();
        }
    }
}
