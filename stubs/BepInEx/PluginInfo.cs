// Stand-in for BepInEx: what the loader knows of one plug-in.
using System.Collections.Generic;

namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInProcess> Processes { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        /// <summary>The plug-in's component, once it is made.</summary>
        public BaseUnityPlugin Instance { get; internal set; }
        /// <summary>The dll the plug-in came from.</summary>
        public string Location { get; internal set; }
        /// <summary>The plug-in class, for the loader.</summary>
        internal System.Type PluginType { get; set; }

        public override string ToString()
        {
            return Metadata?.Name + " " + Metadata?.Version;
        }
    }
}
