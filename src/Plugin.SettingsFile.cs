/*
 * Keeps the settings file and in-game settings in step, and checks that the installed Jotunn is
 * new enough. SaveIfFileBehind writes queued in-game changes to the file, but only when the file
 * has not been edited since its write time was last recorded. SawOwnSave and ReloadConfig record
 * that time so that the add-on's own saves are not taken for outside edits. ReloadConfig reads an
 * edited file back in and restores any settings the file left out. CheckDependencies compares the
 * loaded Jotunn version against MinimumJotunn and stores a warning if it is older.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using Logging = BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        void SaveIfFileBehind()
        {
            if (_unsaved.Count == 0) return;
            // The queue is copied and emptied before any checks, so it is used up even when the
            // method returns early or throws.
            var wanted = new List<ConfigEntryBase>(_unsaved);
            _unsaved.Clear();
            try
            {
                string path = Config.ConfigFilePath;
                // If the file's write time differs from the recorded one, another program has
                // edited it; saving now would overwrite that edit before it is reloaded.
                if (!File.Exists(path) || ConfigWriteChanged()) return;
                var onDisk = ConfigGuard.ReadFile(path);
                var messedUp = new List<string>();
                foreach (var entry in wanted)
                {
                    if (entry?.Definition == null || entry.ConfigFile != Config) continue;
                    // Values are compared trimmed and by ordinal, so a difference only in case
                    // counts as a mismatch. A missing section or key also counts as a mismatch.
                    string value = (entry.GetSerializedValue() ?? "").Trim();
                    Dictionary<string, string> section;
                    string stored;
                    if (!onDisk.TryGetValue(entry.Definition.Section, out section)
                        || !section.TryGetValue(entry.Definition.Key, out stored)
                        || !string.Equals(stored, value, StringComparison.Ordinal))
                        messedUp.Add(entry.Definition.Key);
                }
                if (messedUp.Count == 0) return;
                // A single Save writes every entry, not just the mismatched ones.
                Config.Save();
                // Records the new write time so that ConfigWriteChanged does not report this save
                // as an outside edit.
                SawOwnSave();
                ConfigGuard.Remember(path);
                _lockDirty = true;
                // The info message is logged once per run; later saves stay silent.
                if (!_toldUnsaved)
                {
                    _toldUnsaved = true;
                    // The list names at most ten keys. With 13 mismatches it names ten and adds
                    // "and 3 more".
                    Log.LogInfo("Saved " + messedUp.Count + " setting(s) into cysara.cfg that were "
                        + "changed in game but had not reached the file yet, most likely from a configuration "
                        + "manager that holds its saves: " + string.Join(", ", messedUp.Take(10).ToArray())
                        + (messedUp.Count > 10 ? " and " + (messedUp.Count - 10) + " more" : "") + ".");
                }
            }
            catch (Exception e)
            {
                Log.LogWarning("Could not check that cysara.cfg has the settings changed in game: " + e.Message);
            }
        }

        internal static void SavedSettings() { _watching?.SawOwnSave(); }

        void SawOwnSave()
        {
            try
            {
                _configSeenWrite = File.GetLastWriteTimeUtc(Config.ConfigFilePath);
                // If reading the time throws, both fields keep their old values.
                _rememberOwnSave = true;
            }
            catch
            {
            }
        }

        bool ConfigWriteChanged()
        {
            try
            {
                return File.GetLastWriteTimeUtc(Config.ConfigFilePath) != _configSeenWrite;
            }
            catch
            {
                // Any failure counts as changed, so SaveIfFileBehind leaves the file alone.
                return true;
            }
        }

        void ReloadConfig()
        {
            _reloadChanges = 0;
            // The file is parsed before Reload so that the keys it actually listed are known.
            // Missing counts registered entries whose section/key pair is not among them.
            string[] lines = ConfigGuard.Lines(Config.ConfigFilePath);
            var fileWas = ConfigGuard.Parse(lines);
            bool exported = ConfigGuard.IsExport(lines);
            var inFile = ConfigGuard.KeysIn(fileWas);
            int missing = ConfigGuard.Missing(fileWas,
                Config.Keys.Select(d => d.Section + "/" + d.Key));
            _reloading = true;
            // Turning off save-on-set stops each default assignment below from rewriting the file.
            // The finally block turns it back on even if something throws.
            Config.SaveOnConfigSet = false;
            try
            {
                try
                {
                    Config.Reload();
                }
                catch (Exception e)
                {
                    Log.LogWarning("cysara.cfg changed on disk but could not be read: " + e.Message);
                }
                // Only a launcher export resets unlisted settings to their defaults. In any other
                // rewrite they keep their values, and the Save below writes them back to the file.
                if (missing > 0 && exported)
                {
                    foreach (var d in Config.Keys.ToList())
                    {
                        if (inFile.Contains(d.Section + "/" + d.Key)) continue;
                        var entry = Config[d];
                        entry.BoxedValue = entry.DefaultValue;
                    }
                }
            }
            finally
            {
                _reloading = false;
                Config.SaveOnConfigSet = true;
            }
            if (missing > 0 || _reloadChanges > 0) Config.Save();
            if (missing > 0 && exported)
            {
                Log.LogInfo("Loaded a settings file exported from the launcher. The " + missing
                    + " setting(s) it doesn't list are at vanilla now.");
            }
            else if (missing > 0)
            {
                Log.LogWarning("Another program rewrote cysara.cfg and left out " + missing
                    + " setting(s). They are back with the values you had.");
            }
            // Remember and the write time are updated after the Save above, so that save is not
            // treated as a new outside edit.
            ConfigGuard.Remember(Config.ConfigFilePath);
            try
            {
                _configSeenWrite = File.GetLastWriteTimeUtc(Config.ConfigFilePath);
            }
            catch
            {
            }
            if (_reloadChanges > 0)
            {
                Log.LogInfo("Reloaded cysara.cfg from disk: " + _reloadChanges + " setting(s) changed.");
                // Changes are pushed to others only when the reload changed at least one setting.
                ConfigSync.PushToEveryone();
            }
        }

        private void CheckDependencies()
        {
            string foundVersion;
            try
            {
                // If Jotunn is not registered or its version cannot be read, the check is skipped
                // silently.
                if (!Chainloader.PluginInfos.TryGetValue(Jotunn.Main.ModGuid, out var jotunnInfo)
                    || jotunnInfo == null || jotunnInfo.Metadata == null
                    || jotunnInfo.Metadata.Version == null)
                    return;
                foundVersion = jotunnInfo.Metadata.Version.ToString();
            }
            catch (Exception)
            {
                return;
            }

            if (IsOlderThan(foundVersion, MinimumJotunn))
            {
                DependencyFound = foundVersion;
                DependencyWarning = "CysaRa needs Jotunn " + MinimumJotunn + " or newer. You have "
                    + foundVersion + ". Update Jotunn, or characters will not finish loading.";
                Log.LogError(DependencyWarning);
                Log.LogError("Get it from https://thunderstore.io/c/valheim/p/ValheimModding/Jotunn/");
            }
        }

        private static bool IsOlderThan(string found, string minimum)
        {
            // Parts are compared as numbers, and a missing part counts as 0. Found "2.20.1"
            // against minimum "2.21" gives true, since 20 < 21. "2.21" against "2.21.0" gives
            // false. A found part that is not a number makes the method return false, so no
            // warning is shown.
            string[] f = found.Split('.');
            string[] m = minimum.Split('.');
            for (int i = 0; i < Math.Max(f.Length, m.Length); i++)
            {
                int fPart = 0, mPart = 0;
                if (i < f.Length && !int.TryParse(f[i], out fPart)) return false;
                if (i < m.Length) int.TryParse(m[i], out mPart);
                if (fPart != mPart) return fPart < mPart;
            }
            return false;
        }
    }
}
