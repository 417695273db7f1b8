// Stand-in for BepInEx: the base class of every plug-in. Its constructor gives the plug-in a log
// named after it, its .cfg file and the loader's record of it.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (metadata == null)
                throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");
            PluginInfo info;
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out info))
            {
                info = new PluginInfo
                {
                    Metadata = metadata,
                    Processes = Chainloader.AttributesOf<BepInProcess>(GetType()),
                    Dependencies = Chainloader.AttributesOf<BepInDependency>(GetType()),
                    Location = GetType().Assembly.Location
                };
            }
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath ?? "", metadata.GUID + ".cfg"), false, metadata);
        }
    }
}
