/*
 * Loads three embedded line lists named hooks, ticks and settings when the class is first used,
 * and answers membership checks against them. StepAside records whether the full mod's plugin id
 * is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace CysaRa
{
    /// Runs the QoL add-on on its own. It reads the embedded lists of hooks, ticks and settings that it
    /// keeps. It stands aside when the full mod is installed.
    internal static class QolMode
    {
        internal const bool On = true;

        internal static ConfigFile Real;

        internal static bool Aside { get; private set; }

        private static HashSet<string> Lines(string name)
        {
            HashSet<string> lines = new HashSet<string>(StringComparer.Ordinal);
            // A missing resource gives an empty set, so every check against that list answers
            // false.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CysaRaQoL.Lists." + name + ".txt"))
            {
                if (stream == null) return lines;
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only empty lines are skipped. Lines are not trimmed, so stray spaces
                        // become part of an entry and stop it matching.
                        if (line.Length > 0) lines.Add(line);
                    }
                }
            }
            return lines;
        }

        /// True when the full mod is installed. The add-on then leaves every tool to it.
        internal static bool StepAside(ManualLogSource log)
        {
            // Only checks whether the plugin id "cysara" is loaded. Aside is never set back
            // to false.
            if (!Chainloader.PluginInfos.ContainsKey("cysara")) return false;
            Aside = true;
            log.LogInfo("CysaRa is installed, so CysaRa QoL stays out of the way and CysaRa runs its own copy of every tool. You can remove this add-on, or keep it, nothing doubles up.");
            return true;
        }

        internal static bool Hooks(Type type)
        {
            return Hooked.Contains(type.FullName);
        }

        internal static bool RunsTick(Action tick)
        {
            // Matches the declaring type's simple name, unlike Hooks, which uses the full name. A
            // method with no declaring type is checked as "".
            return Tickers.Contains(tick.Method.DeclaringType?.Name ?? "");
        }

        internal static bool Detached(ConfigEntryBase entry)
        {
            // This compares references. While Real is unassigned, every entry that has a config
            // file counts as detached.
            return entry.ConfigFile != Real;
        }

        internal static bool Keeps(string section, string key)
        {
            // Entries in the settings list must be written as section, a tab, then key.
            return KeptSettings.Contains(section + "\t" + key);
        }

        private static readonly HashSet<string> Hooked = Lines("hooks");
        private static readonly HashSet<string> Tickers = Lines("ticks");
        private static readonly HashSet<string> KeptSettings = Lines("settings");
    }
}
