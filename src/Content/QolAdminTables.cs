/*
 * Lets the server override spawn entries and creature drop lists from two YAML tables in the
 * config folder. On the server, a ZNet.Update postfix checks the files every five seconds and
 * writes any changed text into the synced settings. On every peer, Refresh parses a setting's text
 * whenever it differs from the last one parsed and raises a version number. The SpawnSystem and
 * CharacterDrop prefixes compare that version with the one they last applied, restore the game's
 * own values, then lay the table's edits on top. Console commands write a starter file, force a
 * reread, or print the parsed table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// Server edited spawn and drop tables read from two YAML files that stay put
    /// between restarts. The server publishes the file's contents with the
    /// setting, so a player never opens a file of his own.
    /// </summary>
    [HarmonyPatch]
    internal static class QolAdminTables
    {
        /// <summary>
        /// File names are resolved under the config folder by QolAdmin.ConfigFile and are also
        /// shown in command replies.
        /// </summary>
        internal const string SpawnFile = "cysara.qol.spawntable.yml";
        internal const string DropFile = "cysara.qol.droptable.yml";

        /// <summary>Every SpawnSystem's entries, with their settings as first seen.</summary>
        private static readonly Dictionary<SpawnSystem.SpawnData, SpawnOriginal> Originals =
            new Dictionary<SpawnSystem.SpawnData, SpawnOriginal>();

        /// <summary>
        /// Holds the eleven SpawnData fields the table may change, as they were before any edit, so
        /// each apply can start again from the game's values.
        /// </summary>
        private sealed class SpawnOriginal
        {
            public bool Enabled;
            public int Max;
            public float Interval;
            public float Chance;
            public int GroupMin;
            public int GroupMax;
            public int MinLevel;
            public int MaxLevel;
            public bool Night;
            public bool Day;
            public bool Hunt;
        }

        /// <summary>
        /// Held weakly, so an entry lives only as long as its CharacterDrop; an entry exists only
        /// once that component's drop list has been rebuilt.
        /// </summary>
        private static readonly ConditionalWeakTable<CharacterDrop, DropState> Dropped =
            new ConditionalWeakTable<CharacterDrop, DropState>();

        private sealed class DropState
        {
            /// <summary>
            /// Table version this list was last built for; a fresh state starts at 0, which is
            /// behind any loaded table because every parse raises the version to at least 1.
            /// </summary>
            public int Version;
            /// <summary>
            /// The component's m_drops as they were before the first rebuild; every rebuild starts
            /// from this list.
            /// </summary>
            public List<CharacterDrop.Drop> Original;
        }

        /// <summary>
        /// Last setting text parsed; null means none, so even an empty text counts as new and gets
        /// parsed.
        /// </summary>
        private static string _spawnSeen, _dropSeen;
        private static QolAdminYaml.Node _spawnTable, _dropTable;
        /// <summary>
        /// Raised by Refresh on every parse or clear; the patches compare against it to know when
        /// to rebuild.
        /// </summary>
        private static int _spawnVersion, _dropVersion;
        /// <summary>
        /// Spawn version that SpawnUpdate last applied.
        /// </summary>
        private static int _spawnApplied;
        /// <summary>
        /// Unscaled time of the next file check; starting at 0 makes the first check happen at
        /// once.
        /// </summary>
        private static float _fileLook;
        /// <summary>
        /// Last write times seen for each file, so an unchanged file is not reread.
        /// </summary>
        private static DateTime _spawnStamp, _dropStamp;

        /// <summary>
        /// SpawnEdits is the number of spawn entries that matched a block in the last apply;
        /// DropEdits counts drop list rebuilds that found a rule.
        /// </summary>
        internal static int SpawnEdits, DropEdits;

        /// <summary>
        /// Number of creature blocks in the parsed table, 0 when nothing is parsed or the top level
        /// is not a map.
        /// </summary>
        internal static int SpawnCreatures { get { return _spawnTable != null && _spawnTable.Map != null ? _spawnTable.Map.Count : 0; } }
        internal static int DropCreatures { get { return _dropTable != null && _dropTable.Map != null ? _dropTable.Map.Count : 0; } }

        /// <summary>
        /// False while no ZNet instance exists, so early calls act as a client.
        /// </summary>
        private static bool IsServer { get { return ZNet.instance != null && ZNet.instance.IsServer(); } }

        // The server reads the file every five seconds and publishes the text with
        // the setting. A removed file publishes an empty text, which reads as no
        // table at all.

        /// <summary>The file is looked at now and then, because it stays put between restarts.</summary>
        private static void ServerLook()
        {
            float now = Time.unscaledTime;
            // Unscaled time keeps the five-second pace when game time is paused or scaled.
            if (now < _fileLook) return;
            _fileLook = now + 5f;
            // A file is only published while its feature is switched on.
            if (QolAdmin.On(QolAdmin.SpawnTablesOn)) Publish(SpawnFile, QolAdmin.SpawnText, ref _spawnStamp);
            if (QolAdmin.On(QolAdmin.DropTablesOn)) Publish(DropFile, QolAdmin.DropText, ref _dropStamp);
        }

        private static void Publish(string name, Synced<string> setting, ref DateTime stamp, bool force = false)
        {
            if (setting == null) return;
            string path = QolAdmin.ConfigFile(name);
            string text = "";
            try
            {
                if (File.Exists(path))
                {
                    DateTime written = File.GetLastWriteTimeUtc(path);
                    // An unchanged write time ends the call unless forced.
                    if (written == stamp && !force) return;
                    stamp = written;
                    text = File.ReadAllText(path, Encoding.UTF8);
                }
                else if (!force && setting.LocalValue.Length == 0)
                {
                    // A missing file with an already empty setting has nothing to change;
                    // otherwise the empty text falls through and clears the published table.
                    return;
                }
            }
            catch (Exception error)
            {
                // A read error leaves the published text as it was.
                Plugin.Log.LogWarning("Could not read " + name + ": " + error.Message);
                return;
            }
            // The entry is set only when the text really differs, so a rewritten but identical
            // file changes nothing.
            if (string.Equals(setting.LocalValue, text, StringComparison.Ordinal)) return;
            setting.Entry.BoxedValue = text;
            Plugin.Log.LogInfo("Read " + name + " and sent it to the players.");
        }

        /// <summary>Turns a setting's text into tables, once per text and only while the feature is on.</summary>
        private static void Refresh()
        {
            if (QolAdmin.On(QolAdmin.SpawnTablesOn))
            {
                // The server takes LocalValue, the same value Publish compares and writes; clients
                // take Value.
                string text = IsServer ? QolAdmin.SpawnText.LocalValue : QolAdmin.SpawnText.Value;
                if (text == null) text = "";
                // Parsing happens only when the text differs from the last one parsed.
                if (!string.Equals(text, _spawnSeen, StringComparison.Ordinal))
                {
                    _spawnSeen = text;
                    _spawnTable = Read("spawn", text);
                    // Raising the version makes SpawnUpdate rebuild on its next call.
                    _spawnVersion++;
                    Plugin.Log.LogInfo("Spawn table: " + text.Length + " characters read, " + SpawnCreatures +
                        " creatures, version " + _spawnVersion + ", " + (IsServer ? "server" : "client") + ".");
                }
            }
            else if (_spawnTable != null)
            {
                // With the feature off, dropping the table and raising the version lets the
                // patches restore the game's values; clearing _spawnSeen makes the same text parse
                // again when the feature is switched back on.
                _spawnSeen = null;
                _spawnTable = null;
                _spawnVersion++;
            }

            if (QolAdmin.On(QolAdmin.DropTablesOn))
            {
                string text = IsServer ? QolAdmin.DropText.LocalValue : QolAdmin.DropText.Value;
                if (text == null) text = "";
                if (!string.Equals(text, _dropSeen, StringComparison.Ordinal))
                {
                    _dropSeen = text;
                    _dropTable = Read("drop", text);
                    _dropVersion++;
                    Plugin.Log.LogInfo("Drop table: " + text.Length + " characters read, " + DropCreatures +
                        " creatures, version " + _dropVersion + ", " + (IsServer ? "server" : "client") + ".");
                }
            }
            else if (_dropTable != null)
            {
                // Same as the spawn branch: the version bump lets every drop list that has been
                // rebuilt return to its original.
                _dropSeen = null;
                _dropTable = null;
                _dropVersion++;
            }
        }

        private static QolAdminYaml.Node Read(string what, string text)
        {
            List<string> problems = new List<string>();
            QolAdminYaml.Node table = QolAdminYaml.Parse(text, problems);
            // Problems are logged one per line; the parsed table is still returned and used.
            foreach (var problem in problems) Plugin.Log.LogWarning("The " + what + " table has a line I could not read, " + problem);
            return table;
        }

        // ----------------------------------------------------------------- read

        [HarmonyPostfix, HarmonyPatch(typeof(ZNet), nameof(ZNet.Update))]
        private static void Tick()
        {
            // Nothing to do when both features are off and no table remains; a table still loaded
            // while its feature is off lets Refresh run once more to clear it.
            if (!QolAdmin.On(QolAdmin.SpawnTablesOn) && !QolAdmin.On(QolAdmin.DropTablesOn) && _spawnTable == null && _dropTable == null) return;
            // Only the server looks at files; every peer parses.
            if (IsServer) ServerLook();
            Refresh();
        }

        // ----------------------------------------------------------------- spawn

        [HarmonyPrefix, HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.UpdateSpawning))]
        private static void SpawnUpdate(SpawnSystem __instance)
        {
            // The body runs once per spawn version: the first SpawnSystem update after a change
            // applies it, and later calls return at once.
            if (_spawnApplied == _spawnVersion || __instance == null) return;
            _spawnApplied = _spawnVersion;
            SpawnEdits = 0;
            int entries = 0;

            foreach (SpawnSystemList list in __instance.m_spawnLists)
            {
                if (list == null || list.m_spawners == null) continue;
                foreach (SpawnSystem.SpawnData spawn in list.m_spawners)
                {
                    if (spawn == null) continue;
                    entries++;
                    SpawnOriginal original;
                    // On the first sighting of an entry, its values are recorded before anything
                    // here changes them.
                    if (!Originals.TryGetValue(spawn, out original))
                    {
                        original = new SpawnOriginal
                        {
                            Enabled = spawn.m_enabled, Max = spawn.m_maxSpawned, Interval = spawn.m_spawnInterval,
                            Chance = spawn.m_spawnChance, GroupMin = spawn.m_groupSizeMin, GroupMax = spawn.m_groupSizeMax,
                            MinLevel = spawn.m_minLevel, MaxLevel = spawn.m_maxLevel, Night = spawn.m_spawnAtNight,
                            Day = spawn.m_spawnAtDay, Hunt = spawn.m_huntPlayer,
                        };
                        Originals[spawn] = original;
                    }
                    // Restoring every field first makes edits replace earlier edits rather than
                    // stack, and makes a deleted line fall back; e.g. max: 6 over an original 4
                    // returns to 4 once the line is removed.
                    spawn.m_enabled = original.Enabled;
                    spawn.m_maxSpawned = original.Max;
                    spawn.m_spawnInterval = original.Interval;
                    spawn.m_spawnChance = original.Chance;
                    spawn.m_groupSizeMin = original.GroupMin;
                    spawn.m_groupSizeMax = original.GroupMax;
                    spawn.m_minLevel = original.MinLevel;
                    spawn.m_maxLevel = original.MaxLevel;
                    spawn.m_spawnAtNight = original.Night;
                    spawn.m_spawnAtDay = original.Day;
                    spawn.m_huntPlayer = original.Hunt;

                    // Blocks are keyed by prefab name, falling back to m_name when the entry has
                    // no prefab.
                    string name = spawn.m_prefab != null ? spawn.m_prefab.name : spawn.m_name;
                    QolAdminYaml.Node edit = _spawnTable != null && name != null ? _spawnTable.Get(name) : null;
                    // No block, or a block that is not a map, leaves the entry at its restored
                    // values.
                    if (edit == null || edit.Map == null) continue;
                    SpawnEdits++;
                    // Each key defaults to the restored value, so only lines that are written
                    // change anything.
                    spawn.m_enabled = edit.Flag("enabled", spawn.m_enabled);
                    // The value is rounded and kept at 0 or more; e.g. 2.6 becomes 3 and -1
                    // becomes 0.
                    spawn.m_maxSpawned = Mathf.Max(0, Mathf.RoundToInt(edit.Number("max", spawn.m_maxSpawned)));
                    // Interval has a floor of 0.5, so 0.2 becomes 0.5.
                    spawn.m_spawnInterval = Mathf.Max(0.5f, edit.Number("interval", spawn.m_spawnInterval));
                    spawn.m_spawnChance = Mathf.Clamp(edit.Number("chance", spawn.m_spawnChance), 0f, 100f);
                    // group_min has a floor of 1 and group_max is never below it; e.g. group_min 0
                    // with group_max 0 gives 1 and 1.
                    spawn.m_groupSizeMin = Mathf.Max(1, Mathf.RoundToInt(edit.Number("group_min", spawn.m_groupSizeMin)));
                    spawn.m_groupSizeMax = Mathf.Max(spawn.m_groupSizeMin, Mathf.RoundToInt(edit.Number("group_max", spawn.m_groupSizeMax)));
                    // Levels run from 1 to 11, with max_level at least min_level; e.g. min_level 4
                    // with max_level 2 gives 4 and 4, and max_level 15 gives 11.
                    spawn.m_minLevel = Mathf.Clamp(Mathf.RoundToInt(edit.Number("min_level", spawn.m_minLevel)), 1, 11);
                    spawn.m_maxLevel = Mathf.Clamp(Mathf.RoundToInt(edit.Number("max_level", spawn.m_maxLevel)), spawn.m_minLevel, 11);
                    spawn.m_spawnAtNight = edit.Flag("night", spawn.m_spawnAtNight);
                    spawn.m_spawnAtDay = edit.Flag("day", spawn.m_spawnAtDay);
                    spawn.m_huntPlayer = edit.Flag("hunt_player", spawn.m_huntPlayer);
                }
            }
            Plugin.Log.LogInfo("Spawn table applied to " + __instance.m_spawnLists.Count + " spawn lists, " +
                entries + " spawn entries, " + SpawnEdits + " changed (version " + _spawnVersion + ").");
        }

        // ----------------------------------------------------------------- drops

        [HarmonyPrefix, HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        private static void DropList(CharacterDrop __instance)
        {
            if (__instance == null) return;
            DropState state;
            // A component that was never rebuilt is left untouched when no table is loaded; one
            // rebuilt before still runs, so it can return to its original list after the table
            // goes away.
            if (_dropTable == null && !Dropped.TryGetValue(__instance, out state)) return;
            state = Dropped.GetOrCreateValue(__instance);
            if (state.Version == _dropVersion) return;
            // Captured only once, from the game's list before the first rebuild.
            if (state.Original == null) state.Original = new List<CharacterDrop.Drop>(__instance.m_drops);
            state.Version = _dropVersion;

            // Each rebuild starts from a copy of the original, so rules never compound.
            List<CharacterDrop.Drop> list = new List<CharacterDrop.Drop>(state.Original);
            // Blocks are keyed by the prefab name of the creature's GameObject.
            QolAdminYaml.Node edit = _dropTable != null ? _dropTable.Get(Utils.GetPrefabName(__instance.gameObject)) : null;
            if (edit != null && edit.Map != null)
            {
                DropEdits++;
                // Order matters: replace clears the originals, remove then takes out named
                // originals, and listed drops are added last, so remove never deletes an item that
                // drops adds.
                if (edit.Flag("replace", false)) list.Clear();
                string remove = edit.Text("remove");
                if (!string.IsNullOrEmpty(remove))
                {
                    // Names are split on commas or semicolons, trimmed and matched ignoring case;
                    // e.g. remove: Foo; bar drops every entry whose prefab is named foo or BAR.
                    foreach (string piece in remove.Split(new[] { ',', ';' }))
                    {
                        string item = piece.Trim();
                        list.RemoveAll(d => d.m_prefab != null && string.Equals(d.m_prefab.name, item, StringComparison.OrdinalIgnoreCase));
                    }
                }
                QolAdminYaml.Node drops = edit.Get("drops");
                // Without ZNetScene no item can be looked up, so the whole drops list is skipped.
                if (drops != null && drops.List != null && ZNetScene.instance != null)
                {
                    foreach (QolAdminYaml.Node row in drops.List)
                    {
                        GameObject item = row.Text("item") != null ? ZNetScene.instance.GetPrefab(row.Text("item")) : null;
                        // A missing item key, or a name that is not a prefab with ItemDrop, is
                        // logged and that row is skipped.
                        if (item == null || item.GetComponent<ItemDrop>() == null)
                        {
                            Plugin.Log.LogWarning("The drop table names " + row.Text("item") + ", which is not an item the game has, so that line is skipped.");
                            continue;
                        }
                        // The defaults are min 1, max equal to min, chance 1, per_level true and
                        // one_per_player false; e.g. min 3, max 2 and chance 1.5 give 3, 3 and 1.
                        int min0 = Mathf.Max(0, Mathf.RoundToInt(row.Number("min", 1)));
                        list.Add(new CharacterDrop.Drop
                        {
                            m_prefab = item, m_amountMin = min0,
                            m_amountMax = Mathf.Max(min0, Mathf.RoundToInt(row.Number("max", min0))),
                            m_chance = Mathf.Clamp01(row.Number("chance", 1)),
                            m_levelMultiplier = row.Flag("per_level", true),
                            m_onePerPlayer = row.Flag("one_per_player", false),
                        });
                    }
                }
            }
            // This is a prefix, so the rebuilt list is in place before GenerateDropList reads
            // m_drops.
            __instance.m_drops = list;
            Plugin.Log.LogInfo("Drop table applied to " + __instance.gameObject.name + ": rule " +
                (edit != null && edit.Map != null ? "found" : "none") + ", " + state.Original.Count + " drops became " + list.Count +
                " (version " + _dropVersion + ").");
        }

        // ------------------------------------------------------------- commands

        /// <summary>
        /// example, reload and show for one table. The server writes the table file
        /// that everyone reads; a player only reads what the server sent. reload publishes
        /// again immediately, so nobody waits for the ~5s timer tick.
        /// </summary>
        internal static void Command(bool spawn, string[] args)
        {
            // The feature switch, file and setting all follow the spawn flag.
            Synced<bool> switched = spawn ? QolAdmin.SpawnTablesOn : QolAdmin.DropTablesOn;
            // With no arguments the verb is show, and unknown verbs also fall through to show.
            string verb = args != null && args.Length > 0 ? args[0].ToLowerInvariant() : "show";
            // Every verb, show included, must pass QolAdmin.Allowed first.
            if (!QolAdmin.Allowed(switched, spawn ? "Spawn tables" : "Drop tables")) return;
            string file = spawn ? SpawnFile : DropFile;
            Synced<string> setting = spawn ? QolAdmin.SpawnText : QolAdmin.DropText;
            switch (verb)
            {
                case "example":
                    if (!IsServer) { QolAdmin.Say(Loc.T("qoladmin_table_server_only")); break; }
                    WriteExample(spawn, file);
                    break;
                case "reload":
                    if (!IsServer) { QolAdmin.Say(Loc.T("qoladmin_table_server_only")); break; }
                    // Forcing rereads the file even when its write time is unchanged; Refresh then
                    // parses at once, so the reply counts the new table.
                    if (spawn) Publish(file, setting, ref _spawnStamp, true); else Publish(file, setting, ref _dropStamp, true);
                    Refresh();
                    QolAdmin.Say(Loc.T("qoladmin_table_reloaded", file, spawn ? SpawnCreatures : DropCreatures));
                    break;
                default:
                    Show(spawn, file);
                    break;
            }
        }

        /// <summary>Writes a starter table, unless the file is already there.</summary>
        private static void WriteExample(bool spawn, string file)
        {
            string path = QolAdmin.ConfigFile(file);
            // An existing file is never overwritten.
            if (File.Exists(path)) { QolAdmin.Say(Loc.T("qoladmin_table_exists", file)); return; }
            // The spawn sample sets every key that SpawnUpdate reads; the drop sample shows
            // replace, remove and one drops row with all of its keys.
            string text = spawn
                ? "# One block per creature, by prefab name. Only the lines you write change anything.\n" +
                  "Boar:\n  enabled: true\n  max: 6\n  interval: 90\n  chance: 60\n  group_min: 1\n  group_max: 3\n" +
                  "  min_level: 1\n  max_level: 3\n  night: true\n  day: true\n  hunt_player: false\n"
                : "# One block per creature, by prefab name. replace: true drops only what is listed.\n" +
                  "Boar:\n  replace: false\n  remove: BoneFragments\n  drops:\n" +
                  "    - item: Coins\n      min: 1\n      max: 5\n      chance: 0.5\n      per_level: true\n      one_per_player: false\n";
            try
            {
                // Written as UTF-8 without a byte order mark, and Publish reads it back as UTF-8.
                File.WriteAllText(path, text, new UTF8Encoding(false));
                QolAdmin.Say(Loc.T("qoladmin_table_written", file));
            }
            catch (Exception error) { QolAdmin.Say(Loc.T("qoladmin_file_failed", error.Message)); }
        }

        /// <summary>Shows the table the server published, as the lookup sees it now.</summary>
        private static void Show(bool spawn, string file)
        {
            // Refresh runs first, so the printout matches the current setting even before the next
            // tick.
            Refresh();
            QolAdminYaml.Node table = spawn ? _spawnTable : _dropTable;
            if (table == null || table.Map == null || table.Map.Count == 0)
            {
                QolAdmin.Say(Loc.T("qoladmin_table_empty", file));
                return;
            }
            QolAdmin.Say(Loc.T("qoladmin_table_head", table.Map.Count, file));
            foreach (var pair in table.Map)
            {
                // Prints one line per creature as key=value pairs; a list value shows only its
                // count, e.g. drops=1 items.
                StringBuilder line = new StringBuilder(pair.Key).Append(':');
                if (pair.Value.Map != null)
                    foreach (var field in pair.Value.Map) line.Append(' ').Append(field.Key).Append('=').Append(field.Value.List != null ? field.Value.List.Count + " items" : field.Value.Value);
                QolAdmin.Say(line.ToString());
            }
        }
    }
}
