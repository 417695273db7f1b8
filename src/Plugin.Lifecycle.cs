using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using CysaRa.Content;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        void BindQolAdmin()
        {
            QolAdmin.Building = QBind<bool>("1 - Quality of Life", "Admin building tools", false,
                "Gives admins building tools in the F5 console and the command search of the F9 panel: adminbuild copy takes the pieces around you, adminbuild paste puts them down where you look, adminbuild undo takes the last paste back, adminbuild save and load keep a selection in a file, adminbuild grid switches the placement grid, and terrain level, raise, lower, smooth, paint and reset reshape the ground around where you look. Pieces and ground you change are saved with the world. Admins only. This is a server setting.");
            QolAdmin.StarRangesOn = QBind<bool>("4 - Combat", "Star ranges by biome", false,
                "Gives creatures a lowest and a highest star count for each biome and for each boss. A creature that spawns with fewer stars than its lowest is raised to it, and one with more than its highest is lowered. Bosses start with no stars in the game, so a range gives them some. Edit the list in Star ranges. This is a server setting.");
            QolAdmin.StarRanges = QBind<string>("4 - Combat", "Star ranges",
                "Meadows=0-2, BlackForest=0-2, Swamp=0-2, Mountain=0-2, Plains=0-2, Mistlands=0-2, Ashlands=0-2, DeepNorth=0-2, Boss=0-0",
                "The star range for each place, written as name=lowest-highest and split with commas, like Meadows=0-1, Plains=1-4, Eikthyr=1-2. Names are the biomes (Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, Ashlands, DeepNorth, Ocean), the bosses (Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader) and Boss for every boss that has no line of its own. A boss line beats Boss, and Boss beats the biome. A place you leave out is left to the game. The most is 10 stars. Needs Star ranges by biome on. This is a server setting.");
            QolAdmin.SpawnTablesOn = QBind<bool>("6 - World", "Spawn tables", false,
                "Lets the server change what creatures spawn from a file, cysara.qol.spawntable.yml in the config folder. Each creature has a block with enabled, max, interval, chance, group_min, group_max, min_level, max_level, night, day and hunt_player, and only the lines you write change. Type spawntable example in the console to write a starting file, spawntable reload after you edit it and spawntable show to see it. The server sends the table to everyone, so no other player needs the file. This is a server setting.");
            QolAdmin.DropTablesOn = QBind<bool>("6 - World", "Drop tables", false,
                "Lets the server change what creatures drop from a file, cysara.qol.droptable.yml in the config folder. Each creature has a block with replace, remove and a drops list of item, min, max, chance, per_level and one_per_player. Type droptable example in the console to write a starting file, droptable reload after you edit it and droptable show to see it. The server sends the table to everyone, so no other player needs the file. This is a server setting.");
            QolAdmin.SpawnText = QBind<string>("6 - World", "Spawn table text", "",
                new ConfigurationManagerAttributes { Browsable = false },
                "The spawn table as the server last read it. The server fills this in and sends it to players. Do not edit it, edit the spawn table file.");
            QolAdmin.DropText = QBind<string>("6 - World", "Drop table text", "",
                new ConfigurationManagerAttributes { Browsable = false },
                "The drop table as the server last read it. The server fills this in and sends it to players. Do not edit it, edit the drop table file.");
            QolAdmin.Ready();
        }

        Synced<T> QBind<T>(string section, string key, T defaultValue, string description)
        {
            return ConfigSync.Register<T>(Cfg.Bind<T>(section, key, defaultValue, description), VanillaOf<T>(defaultValue, null, null));
        }

        Synced<T> QBind<T>(string section, string key, T defaultValue, ConfigurationManagerAttributes shown, string description)
        {
            return ConfigSync.Register<T>(Cfg.Bind<T>(section, key, defaultValue,
                new ConfigDescription(description, null, new object[] { shown })), VanillaOf<T>(defaultValue, null, null));
        }

        /// <summary>The version players see: the dev build's number when there is one.</summary>
        internal static string ShownVersion => DevBuild.Length > 0 ? DevBuild : Version;

        /// <summary>The version a bug report should name, with the dev build beside it when there is one.</summary>
        internal static string VersionForReports => DevBuild.Length > 0 ? Version + " (dev build " + DevBuild + ")" : Version;

        static string ReadDevBuild()
        {
            try
            {
                foreach (var attribute in typeof(Plugin).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
                {
                    var meta = attribute as AssemblyMetadataAttribute;
                    if (meta != null && meta.Key == DevBuildKey && !string.IsNullOrEmpty(meta.Value))
                        return meta.Value.Trim();
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// A detail line. Written every time when Detailed log is on, otherwise once
        /// for each place in the code that writes it.
        /// </summary>
        internal static void Detail(string text, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            if (Log == null || text == null) return;
            if (DetailedLog != null && DetailedLog.Value)
            {
                Log.LogInfo(text);
                return;
            }
            lock (DetailPlaces)
            {
                if (!DetailPlaces.TryGetValue(file ?? "", out var lines))
                {
                    lines = new HashSet<int>();
                    DetailPlaces[file ?? ""] = lines;
                }
                if (!lines.Add(line)) return;
            }
            Log.LogInfo(text);
            if (!_detailToldQuiet)
            {
                _detailToldQuiet = true;
                Log.LogInfo("Lines like the one above are written once each. Turn on Detailed log to see every one.");
            }
        }

        internal static bool PlainCraftingWindowOn => PlainCraftingWindow != null && PlainCraftingWindow.Value;

        internal static bool IsSecret(string section, string key) => section == SecDiscord && key == WebhookKey;

        QolConfig Cfg => _qolConfig ?? (_qolConfig = new QolConfig(Config));

        void Awake()
        {
            Log = Logger;
            if (QolMode.StepAside(Log)) return;
            MemoryReport.Start();
            var clock = Stopwatch.GetTimestamp();
            StartupClock.Reset();
            if (DevBuild.Length > 0)
                Log.LogWarning("CysaRa dev build " + DevBuild + " (network version " +
                    Version + "). This came from the dev channel, not from Thunderstore. "
                    + "Say dev build " + DevBuild + " in any bug report.");
            // BepInEx's own metadata is not this Version once it has read a stale
            // cache, and servers and friends are matched on what it reads.
            if (Info?.Metadata?.Version != null
                && !string.Equals(Info.Metadata.Version.ToString(), Version, StringComparison.Ordinal))
                Log.LogWarning("BepInEx thinks CysaRa is " + Info.Metadata.Version
                    + ", but this is " + Version + ". Its cache is out of date, so "
                    + "friends and servers see the wrong version and you can't join them. "
                    + "Close Valheim, delete the BepInEx\\cache folder in the game folder "
                    + "and start again.");

            Diagnostics.Hook();
            StepAside.Prepare();
            StartupClock.Mark("diagnostics and step aside");

            Settings = Config;
            // What the file held before Bind has had its say.
            int fixedKeys = ConfigGuard.FixKeys(Config.ConfigFilePath, out string fixedSections);
            StartupClock.Mark("fix keys");
            if (fixedKeys > 0)
            {
                Config.Reload();
                Log.LogInfo("cysara.cfg had " + fixedKeys + " key bind(s) typed as a symbol, which BepInEx cannot read, so they now use the key's name: " + fixedSections + ".");
            }
            var foundOnDisk = ConfigGuard.KeysIn(Config.ConfigFilePath);
            bool exportedFile = ConfigGuard.IsExport(Config.ConfigFilePath);
            var diskFile = ConfigGuard.ReadFile(Config.ConfigFilePath);
            var kept = ConfigGuard.KeptValues(Config.ConfigFilePath);
            StartupClock.Mark("read the cfg file");
            // One flush instead of one per bind. SaveOnConfigSet goes back to whatever
            // the game set it to.
            bool willSaveOnSet = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            try { BindSettings(); }
            finally { Config.SaveOnConfigSet = willSaveOnSet; }
            if (willSaveOnSet) Config.Save();
            StartupClock.Mark("bind settings");
            var restored = ConfigGuard.RestoreMissing(Config, diskFile, kept);
            StartupClock.Mark("restore missing");
            int restoredKeys = restored.Count;
            var restoredNames = ConfigRestore.Names(restored, foundOnDisk);
            ServerLogs.Start();
            ConfigScope.Apply(Config);
            StartupClock.Mark("server logs and scope");
            if (restoredKeys > 0)
                Log.LogWarning("cysara.cfg had lost " + restoredKeys + " setting(s) since CysaRa last saw it, most likely to "
                    + "another program rewriting it. They are back with the values you had.");
            if (!exportedFile)
            {
                ReportKeysTheFileNeverHad(foundOnDisk);
                StartNewSettingsAtVanilla(restoredNames);
                SettingsLock.ApplyOnLoad(Config, restoredNames);
                MoveEnchantKeysOffTransfer();
            }
            StartupClock.Mark("vanilla starts, settings lock, enchant keys");
            if (exportedFile)
            {
                _lockDirty = true;
                Log.LogInfo("cysara.cfg is a settings file exported from the launcher. Every setting it lists is in force, and anything it leaves out is at vanilla. CysaRa writes the full file back on its own.");
            }
            if (SettingsRescue.Run(Config, BepInEx.Paths.PluginPath,
                    new[] { BepInEx.Paths.ConfigPath, BepInEx.Paths.BepInExRootPath, BepInEx.Paths.GameRootPath },
                    m => Log.LogWarning(m)) > 0)
                _lockDirty = true;

            ServerOnlyMode.Init(Config);
            StartupClock.Mark("settings rescue and server only");

            _harmony = new Harmony("cysara");
            _lateHarmony = _harmony;
            PatchEachClass();
            StartupClock.Mark("hooks");

            Loc.Init();
            QolWords.Register();
            QolSlots.AddWords();
            QolSlots.AddTexts();
            Diagnostics.RegisterCommand();
            SkipIntro.Run();
            TerrainTools.Init();
            StartupClock.Mark("loc, skills, terrain, coastline");
            CheckDependencies();
            Tuning.Init();
            Patches.WorldPatches.Init();
            Patches.StationPatches.Init();
            OneFurnace.Init();
            StationCapacity.Init();
            Patches.DurabilityPatches.Init();
            Patches.VitalsPatches.Init();
            ClearSails.Init();
            Content.TrophyDisplays.Init();
            StartupClock.Mark("tuning to clear sails");
            StartupClock.Mark("migrations");
            StartupClock.Mark("features init");
            StartupClock.Mark("packs, transmog, paint");
            Config.SettingChanged += (_, args) =>
            {
                _settingsDirty = true;
                _lockDirty = true;
                if (args?.ChangedSetting != null)
                {
                    // Only what actually changed gets named on the next pass.
                    _changedSettings.Add(args.ChangedSetting);
                    if (!_reloading)
                    {
                        _unsaved.Add(args.ChangedSetting);
                        _unsavedDirty = true;
                    }
                }
                if (!_reloading && Config.SaveOnConfigSet) SawOwnSave();
            };
            // Counts what a reload actually changes.
            Config.SettingChanged += (sender, e) => { if (_reloading) _reloadChanges++; };
            WatchConfigFile();
            StartupClock.Mark("setting events and watch");
            // What the startup cost, printed once.
            Log.LogInfo(StartupClock.Line());
            Log.LogInfo("CysaRa QoL v" + Version + " loaded in " +
                (Math.Round((Stopwatch.GetTimestamp() - clock) * 1000.0 / Stopwatch.Frequency)).ToString(CultureInfo.InvariantCulture) + " ms. " +
                ConfigSync.Count + " of its settings are decided by the server in multiplayer; the rest are yours alone.");
            ReportPatches();
            ConfigGuard.Remember(Config.ConfigFilePath);
            TestPilot.Boot();
        }

        /// <summary>
        /// The settings this version uses that the file did not have when the game started.
        /// </summary>
        void ReportKeysTheFileNeverHad(HashSet<string> onDisk)
        {
            try
            {
                if (onDisk == null || onDisk.Count == 0) return; // no file yet: nothing to compare against
                var gone = new List<string>();
                foreach (var d in Config.Keys)
                    if (!onDisk.Contains(d.Section + "/" + d.Key)) gone.Add(d.Key);
                if (gone.Count == 0 || gone.Count >= Config.Keys.Count) return; // everything, or nothing
                gone.Sort(StringComparer.Ordinal);
                int shown = Math.Min(gone.Count, 10);
                var names = string.Join(", ", gone.GetRange(0, shown).ToArray());
                if (gone.Count > shown) names += " and " + (gone.Count - shown) + " more";
                Log.LogWarning("cysara.cfg did not have " + gone.Count + " of the settings this version uses, so they were added: "
                    + names + ". That is normal right after an update. If you had set any of them before, something rewrote the file without them and they are worth setting again.");
            }
            catch (Exception e) { Log.LogWarning("Could not check which settings cysara.cfg was missing: " + e.Message); }
        }

        /// <summary>
        /// A server setting new to the file starts at vanilla instead of its default
        /// when Settings added by updates start off is on.
        /// </summary>
        void StartNewSettingsAtVanilla(HashSet<string> onDisk)
        {
            if (onDisk == null || onDisk.Count == 0
                || NewSettingsStartOff == null || !NewSettingsStartOff.LocalValue) return;
            bool save = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false; // the Save below is the one write, not one per setting
            try
            {
                var added = ConfigSync.StartMissingAtVanilla(onDisk);
                Config.SaveOnConfigSet = save;
                Config.Save();
                if (added.Count > 0)
                    Log.LogWarning("Settings added by updates start off is on, so " + added.Count
                        + " server setting(s) new to cysara.cfg were written at vanilla instead of their defaults: "
                        + string.Join(", ", added.ToArray()) + ". Switch any of them on when you want it.");
            }
            catch (Exception e) { Log.LogWarning("Could not start the new settings at vanilla, so they keep their defaults: " + e.Message); }
            finally { Config.SaveOnConfigSet = save; }
        }

        /// <summary>
        /// A part's plain name for the failure list and the log reports, with the
        /// class name kept in brackets for the bug report that follows.
        /// </summary>
        internal static string PartPlainName(string typeName)
        {
            if (PartPlainNames.TryGetValue(typeName, out var plain))
                return plain + " (" + typeName + ")";
            // Anything not in the table names itself: the "Patches"/"Patch"
            // suffix comes off and the rest is split at capitals.
            string s = typeName;
            if (s.EndsWith("Patches", StringComparison.Ordinal)) s = s.Substring(0, s.Length - 7);
            else if (s.EndsWith("Patch", StringComparison.Ordinal)) s = s.Substring(0, s.Length - 5);
            if (s.Length == 0) return typeName;
            var words = new System.Text.StringBuilder();
            foreach (char ch in s)
            {
                if (char.IsUpper(ch) && words.Length > 0)
                {
                    words.Append(' ');
                    words.Append(char.ToLowerInvariant(ch));
                }
                else words.Append(ch);
            }
            return words.ToString() + " (" + typeName + ")";
        }

        internal static string JoinPartPlainNames(IEnumerable<string> typeNames)
        {
            return string.Join(", ", typeNames.Select(PartPlainName).ToArray());
        }


        void PatchEachClass()
        {
            HookGate.Begin(_harmony);
            using (var session = HookBatch.Begin(_harmony.Id, PartBrokeWhenBuilt))
            {
                foreach (var type in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
                {
                    // The API backbone patches only when an add-on plugin that needs it
                    // is actually present.
                    if (type == typeof(Api.ApiHooks)) continue;
                    if (!QolMode.Hooks(type)) continue;
                    if (GameGuard.SkipAtStart(type)) continue;
                    if (HookGate.SkipAtStart(type)) continue;
                    var stamp = StartupClock.Now();
                    try
                    {
                        HookBatch.Class(type);
                        var made = _harmony.CreateClassProcessor(type).Patch();
                        HookGate.Patched(type, made);
                        StartupClock.Hook(type, stamp, made?.Count ?? 0);
                    }
                    catch (Exception ex)
                    {
                        // A patch that can't bind just leaves that one feature off rather
                        // than sinking the whole plugin.
                        PatchFailures.Add(type.Name);
                        HookGate.Failed(type);
                        Log.LogError(PartPlainName(type.Name) +
                            " could not patch the game, so what it does is off this session. "
                            + "The rest of CysaRa loaded as normal. This usually means a Valheim "
                            + "update changed something CysaRa needs. " + ex);
                    }
                }
                session.Finish();
                Log.LogInfo(HookBatch.Line());
                HookGate.Done();
                StartupClock.SayHooks();
                if (PatchFailures.Count > 0)
                    Log.LogError(PatchFailures.Count + " part(s) of CysaRa could not patch the game: "
                        + JoinPartPlainNames(PatchFailures) + ". Everything else works.");
            }
        }

        static void PartBrokeWhenBuilt(Type type, Exception ex)
        {
            PatchFailures.Add(type.Name);
            HookGate.FailedLater(type);
            Log.LogError(PartPlainName(type.Name) +
                " could not patch the game, so what it does is off this session. "
                + "The rest of CysaRa loaded as normal. This usually means a Valheim "
                + "update changed something CysaRa needs. " + ex);
        }

        internal static bool PatchLate(Type type)
        {
            if (_lateHarmony == null) return false;
            try
            {
                _lateHarmony.CreateClassProcessor(type).Patch();
                return true;
            }
            catch (Exception ex)
            {
                // Same rule as the main patching list: keep a failure where it can be
                // found afterwards.
                PatchFailures.Add(type.Name);
                Log.LogError(PartPlainName(type.Name) +
                    " could not patch the game, so add-ons that build on CysaRa "
                    + "stay off this session. The rest of CysaRa works as normal. This usually "
                    + "means a Valheim update changed something CysaRa needs. " + ex);
                return false;
            }
        }

        /// <summary>The classes whose tick has thrown, by name.</summary>
        internal static string[] BrokenTickNames()
        {
            return BrokenTicks.Select(t => t?.Name ?? "?").ToArray();
        }

        void ReportPatches()
        {
            try
            {
                // Only the methods this plugin's Harmony id owns - GetAllPatchedMethods
                // answers for the whole game.
                var ours = HarmonyLib.Harmony.GetAllPatchedMethods()
                    .Where(m => { if (_harmony == null) return false; var info = HarmonyLib.Harmony.GetPatchInfo(m); return info == null ? false : (info.Owners?.Contains("cysara") ?? false); })
                    .Select(m => m.DeclaringType?.Name + "." + m.Name)
                    .OrderBy(n => n).ToArray();

                Log.LogInfo("Patched " + ours.Length + " methods: " + string.Join(", ", ours));
            }
            catch (Exception e) { Log.LogWarning("Could not list patches: " + e.Message); }
        }

        void OnDestroy()
        {
            if (QolMode.Aside) return;
            // A change still waiting for the settings lock is followed before the game closes.
            if (_lockDue > 0 || _lockDirty)
            {
                _lockDue = 0; _lockDirty = false;
                try { SettingsLock.Follow(Config); }
                catch (Exception e) { Log.LogWarning("Settings lock: could not follow the last change on the way out: " + e.Message); }
            }
            _configWatcher?.Dispose();
            _harmony?.UnpatchAll(_harmony.Id);
        }

        /// <summary>
        /// Watches cysara.cfg. The watcher only notes the change; reading happens
        /// on a later tick.
        /// </summary>
        void WatchConfigFile()
        {
            try
            {
                var path = Config.ConfigFilePath;
                _configWatcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                _configWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
                _configWatcher.IncludeSubdirectories = false;
                _configWatcher.Changed += OnConfigFileEvent;
                _configWatcher.Created += OnConfigFileEvent;
                _configWatcher.Renamed += OnConfigFileEvent;
                _configWatcher.EnableRaisingEvents = true;
                // The stamp _configSeenWrite is compared against: whatever the file
                // says NOW, so nothing already sitting there reports as a new write.
                _configSeenWrite = File.GetLastWriteTimeUtc(path);
                _watching = this;
            }
            catch (Exception e) { Log.LogWarning("Could not watch cysara.cfg, so edits will apply after a restart: " + e.Message); }
        }

        /// <summary>
        /// Checks cysara.cfg's write time every five seconds on a pool thread, for
        /// the changes the watcher misses.
        /// </summary>
        void PollConfigFile()
        {
            // A failure on the pool thread is reported here, on the main thread.
            var err = _pollTrouble;
            if (err != null) { _pollTrouble = null; Log.LogDebug("Could not check cysara.cfg for changes: " + err); }
            if (_configDirty || Time.realtimeSinceStartup < _nextConfigPoll) return;
            _nextConfigPoll = Time.realtimeSinceStartup + 5f;
            // Off the main thread, one read at a time.
            if (Interlocked.CompareExchange(ref _polling, 1, 0) != 0) return;
            var path = Config.ConfigFilePath;
            var seen = _configSeenWrite;
            try
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(path) != seen)
                        {
                            // Backdated past the quiet window, not stamped "now", so the
                            // reload does not wait for it.
                            Interlocked.Exchange(ref _configChangedTicks,
                                DateTime.UtcNow.Ticks - 5000000L);
                            _configDirty = true;
                        }
                    }
                    catch (Exception e) { _pollTrouble = e.Message; }
                    finally { Interlocked.Exchange(ref _polling, 0); }
                });
            }
            catch (Exception e) { Interlocked.Exchange(ref _polling, 0); Log.LogDebug("Could not check cysara.cfg for changes: " + e.Message); }
        }

        void OnConfigFileEvent(object sender, FileSystemEventArgs e) { Interlocked.Exchange(ref _configChangedTicks, DateTime.UtcNow.Ticks); _configDirty = true; }

        /// <summary>What this tick is called when its time is reported.</summary>
        static string TickName(System.Action tick) => (tick.Method.DeclaringType?.Name ?? "a tick") + " on its tick";

        static void RunTick(System.Action tick, string name)
        {
            // A tick that keeps throwing is logged once per class rather than every frame.
            long stamp = _timed ? Stopwatch.GetTimestamp() : 0, heap = stamp != 0 ? Timing.Heap() : 0;
            try { tick(); if (stamp != 0) { double ms = Timing.Since(stamp); Timing.Made(name, heap); if (ms > _slowestMs) { _slowestMs = ms; _slowestTick = name; } if (ms >= Timing.TickSlowMs) Timing.Note(name ?? TickName(tick), ms); } }
            catch (Exception e)
            {
                var owner = tick.Method.DeclaringType;
                if (BrokenTicks.Add(owner)) Log.LogError((owner?.Name ?? "Something") + " tripped up on its tick. The rest keep going. " + e);
            }
        }

        void Update()
        {
            if (QolMode.Aside) return;
            Timing.Refresh();
            _timed = Timing.Active;
            if (_timed)
            {
                // The name list is built once; the strings it holds are the same ones a
                // slow tick is reported under.
                Timing.Frame();
                Timing.EndFrame();
                if (_tickNames == null)
                {
                    _tickNames = new string[Ticks.Length];
                    for (int i = 0; i < Ticks.Length; i++) _tickNames[i] = TickName(Ticks[i]);
                }
                _slowestMs = 0; _slowestTick = null;
            }
            long all = _timed ? Stopwatch.GetTimestamp() : 0;
            try { TickAll(); }
            finally
            {
                // What CysaRa cost this frame as a whole, noted when no single tick
                // was slow on its own.
                if (all != 0)
                {
                    double ms = Timing.Since(all);
                    if (ms >= Timing.TickSlowMs && _slowestMs < Timing.TickSlowMs)
                        Timing.Note("CysaRa Update as a whole" + (_slowestTick == null ? "" : ", the slowest part " + _slowestTick + " at " + Math.Round(_slowestMs, 1).ToString(CultureInfo.InvariantCulture) + " ms"), ms);
                }
            }
        }

        /// <summary>
        /// The work itself, apart from the budget that times it.
        /// </summary>
        void TickAll()
        {
            RunTick(StepAsideCheck, StepAsideName);
            RunTick(DiagnosticsCheck, DiagnosticsName);
            RunTick(UiWatch, UiWatchName);
            if (_settingsDirty)
            {
                _settingsDirty = false;
                // One call for however many writes landed since the last pass.
                _changedNow.Clear();
                _changedNow.AddRange(_changedSettings);
                _changedSettings.Clear();
                ConfigSync.RaiseLocalChange(_changedNow);
                _changedNow.Clear();
            }
            RunTick(SettingsPump, SettingsPumpName);
            RunTick(HookGateTick, HookGateName);
            if (_unsavedDirty)
            {
                _unsavedDirty = false;
                _unsavedDue = Time.realtimeSinceStartup + 1f;
            }
            if (_unsavedDue > 0 && Time.realtimeSinceStartup >= _unsavedDue && !_configDirty)
            {
                _unsavedDue = 0;
                SaveIfFileBehind();
            }

            // The settings lock follows a change a second after the last one.
            if (_lockDirty) { _lockDirty = false; _lockDue = Time.realtimeSinceStartup + LockQuiet; }
            if (_lockDue > 0 && Time.realtimeSinceStartup >= _lockDue)
            {
                _lockDue = 0;
                var stampLock = _timed ? Stopwatch.GetTimestamp() : 0;
                SettingsLock.Follow(Config);
                if (stampLock != 0) Timing.Check(stampLock, "the settings lock after a settings change");
            }

            var names = _tickNames;
            for (int i = 0; i < Ticks.Length; i++)
                if (QolMode.RunsTick(Ticks[i])) RunTick(Ticks[i], names?[i]);
            RunTick(AddonPump, AddonName);

            long stampPoll = _timed ? Stopwatch.GetTimestamp() : 0;
            PollConfigFile();
            if (stampPoll != 0) Timing.Check(stampPoll, "the cysara.cfg check");
            if (!_configDirty) return;

            // Several change events land as the file is written; the reload waits until
            // they have been quiet for half a second.
            var last = Interlocked.Read(ref _configChangedTicks);
            if (DateTime.UtcNow.Ticks - last < 5000000L) return;
            _configDirty = false;
            // Nothing foreign changed the file since CysaRa's own save, so there is
            // nothing to reload.
            if (!ConfigWriteChanged())
            {
                // The file is exactly what CysaRa last wrote, so it is remembered again.
                if (_rememberOwnSave) { _rememberOwnSave = false; ConfigGuard.Remember(Config.ConfigFilePath); }
                return;
            }
            var stampReload = _timed ? Stopwatch.GetTimestamp() : 0;
            ReloadConfig();
            if (stampReload != 0) Timing.Check(stampReload, "reading cysara.cfg again after it changed on disk");
        }
    }
}
