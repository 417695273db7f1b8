/*
 * Names the settings the settings file has after a start: the ones it listed and the ones put back.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CysaRa
{
    internal static class ConfigRestore
    {
        /// Every "Section/Key" the file listed, together with the settings restored into it.
        internal static HashSet<string> Names(List<ConfigEntryBase> restored, HashSet<string> onDisk)
        {
            var names = new HashSet<string>(onDisk);
            foreach (ConfigEntryBase entry in restored)
                names.Add(entry.Definition.Section + "/" + entry.Definition.Key);
            return names;
        }
    }
}
