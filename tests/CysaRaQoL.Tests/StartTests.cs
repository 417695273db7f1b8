/*
 * Checks the plug-in's start, its settings file and the server's settings. Most tests launch the
 * game program through GameRun with a starting settings text and typed commands, then read its
 * output and the file it leaves. Live keeps one session open so the file can be edited while the
 * game runs. FakePlugin drops a plug-in dll with only an identity into the plugins folder before
 * the game starts. The last group calls ConfigGuard and PersonalChoice directly on small inputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using Xunit;

namespace CysaRa.Tests
{
    /// The plug-in's start, its settings file and the server's settings, in the game program.
    public class StartTests
    {
        /// <summary>
        /// A starting file with Admin building tools off, used by the tests that edit that line or
        /// have the server override it.
        /// </summary>
        const string AdminTools = "[1 - Quality of Life]\nAdmin building tools = false\n";

        [Fact]
        public void StartsBindsItsSettingsAndPatchesItsHooks()
        {
            // No starting settings text is given, yet the settings file asserted below still has
            // to hold the add-on's entries.
            var run = GameRun.Start(null, "help");
            Assert.Contains("CysaRa QoL v1.0.0 loaded in", run.Output);
            // The commands' help is their text, read once the texts are in.
            Assert.Contains("adminbuild - adminbuild copy [radius]", run.Output);
            Assert.Contains("altars - altars [pin] - lists the world's replay altars", run.Output);
            // Smelter.Awake appearing in the output is what this test takes as the patched hooks
            // being reported.
            Assert.Contains("Smelter.Awake", run.Output);
            // The add-on's own settings are in its file, the full mod's are not.
            Assert.Contains("Admin building tools = false", run.Cfg);
            Assert.Contains("Players choose for themselves = ", run.Cfg);
            // The settings file must not hold Ultrahand, a setting of the full mod only.
            Assert.DoesNotContain("Ultrahand", run.Cfg);
        }

        [Fact]
        public void StandsAsideForTheFullMod()
        {
            var run = GameRun.Prepare();
            // A plug-in with guid "cysara" and name "CysaRa" is written into the plugins folder
            // before the game starts.
            FakePlugin(run, "CysaRa.dll", "cysara", "CysaRa", "1.0.0");
            run.Play("pos");
            Assert.Contains("CysaRa is installed, so CysaRa QoL stays out of the way", run.Output);
            // With that plug-in present, the add-on must report stepping aside and never print its
            // loaded line.
            Assert.DoesNotContain("CysaRa QoL v1.0.0 loaded", run.Output);
        }

        [Fact]
        public void ReadsAnEditMadeInPlay()
        {
            var run = GameRun.Prepare(AdminTools);
            string output = Live(run, () =>
            {
                // The edit swaps false for true in the file's current text while the game runs.
                // The commands typed after it must show a reload reporting exactly one changed
                // setting.
                File.WriteAllText(run.ConfigPath, run.Cfg.Replace("Admin building tools = false", "Admin building tools = true"));
            }, "wait 6", "wait 1", "qolstatus Admin building tools");
            Assert.Contains("Reloaded cysara.cfg from disk: 1 setting(s) changed.", output);
            Assert.Contains("1 - Quality of Life/Admin building tools = true", output);
        }

        [Fact]
        public void SavesASettingChangedInPlay()
        {
            // With spawn tables on, the server publishes the table it reads into Spawn table text.
            var run = GameRun.Start("[6 - World]\nSpawn tables = true\n", "spawntable example", "wait 6");
            Assert.Contains("Spawn table text = # One block per creature", run.Cfg);
        }

        [Fact]
        public void BringsBackASettingTheFileLost()
        {
            // The first Play writes the setting to the file. The line is then removed and a second
            // Play must report one lost setting and write it back as true.
            var run = GameRun.Prepare("[1 - Quality of Life]\nAdmin building tools = true\n").Play("pos");
            File.WriteAllText(run.ConfigPath, run.Cfg.Replace("Admin building tools = true", ""));
            run.Play("pos");
            Assert.Contains("cysara.cfg had lost 1 setting(s)", run.Output);
            Assert.Contains("Admin building tools = true", run.Cfg);
        }

        [Fact]
        public void FixesAKeyBindTypedAsASymbol()
        {
            // The typed ";" of a KeyboardShortcut setting must be written back as the key name
            // Semicolon, counted as one key bind.
            var run = GameRun.Start("[9 - Crafting and inventory]\n# Setting type: KeyboardShortcut\nQuick slot 7 key = ;\n", "pos");
            Assert.Contains("1 key bind(s) typed as a symbol", run.Output);
            Assert.Contains("Quick slot 7 key = Semicolon", run.Cfg);
        }

        [Fact]
        public void WarnsOfATooOldJotunn()
        {
            var run = GameRun.Prepare();
            // Found before Jotunn.dll, so it is the Jotunn the loader keeps.
            FakePlugin(run, "AOldJotunn.dll", "com.jotunn.jotunn", "Jotunn", "2.20.0");
            run.Play("pos");
            // The message names both the required version 2.30.0 and the one found, 2.20.0.
            Assert.Contains("CysaRa needs Jotunn 2.30.0 or newer. You have 2.20.0.", run.Output);
        }

        [Fact]
        public void ServerSettingsAndPlayerOptionsFollowTheServerAndQolstatusNamesTheFilesOwn()
        {
            string cfg = AdminTools + "[9 - Crafting and inventory]\nEquipment and quick slots = true\n";
            // Three pairs: the server turns Admin building tools on, takes control of player
            // options and turns Equipment and quick slots off. The local file holds the opposite
            // for both.
            string package = ServerPackage(
                "1 - Quality of Life/Admin building tools", "true",
                "1 - Quality of Life/Server controls player options", "true",
                "9 - Crafting and inventory/Equipment and quick slots", "false");
            var run = GameRun.Start(cfg, "join", "fromserver CysaRaQoL_Settings " + package, "wait 1",
                "qolstatus Admin building tools, Equipment and quick slots, Detailed log, Say what crafting took from chests");
            // Admin building tools shows the server's true, the file's false and the phrase "the
            // server decides it".
            Assert.Contains("1 - Quality of Life/Admin building tools = true (your own: false; the server decides it)", run.Output);
            // Equipment and quick slots shows the server's false and the file's true, without that
            // phrase.
            Assert.Contains("9 - Crafting and inventory/Equipment and quick slots = false (your own: true)", run.Output);
            // A plain setting of the file is described too; one of the full mod's, not in it, is not.
            Assert.Contains("1 - Quality of Life/Detailed log = false", run.Output);
            // A name that is not among the file's settings is answered with a sentence saying so.
            Assert.Contains("Say what crafting took from chests is not a setting of CysaRa QoL.", run.Output);
        }

        [Fact]
        public void TheCultivatorsSaplingsFollowPlantEveryTreeFromAnEditOnDiskAndFromTheServer()
        {
            var run = GameRun.Prepare("[5 - Production]\nPlant every tree = false\n");
            string output = Live(run, () =>
            {
                // The edit turns Plant every tree on while the game runs. The build menu is then
                // printed three times: alone, after joining, and after the server's package.
                File.WriteAllText(run.ConfigPath, run.Cfg.Replace("Plant every tree = false", "Plant every tree = true"));
            }, "wait 6", "wait 1", "spawn Cultivator 1 1 e", "wait 0.1", "pieces",
                // Joined, the game's own value holds until the server's comes.
                "join", "spawn Cultivator 1 1 e", "wait 0.1", "pieces",
                "fromserver CysaRaQoL_Settings " + ServerPackage("5 - Production/Plant every tree", "true"),
                "spawn Cultivator 1 1 e", "wait 0.1", "pieces");
            var menus = Array.FindAll(output.Split('\n'), line => line.StartsWith("Build menu:"));
            // Expected menus: the sapling is in after the disk edit, out once joined, and in again
            // after the server sends true.
            Assert.Equal(new[] { true, false, true }, Array.ConvertAll(menus, menu => menu.Contains("QolSapling_FrostFir")));
        }

        // ---- the rules the start and the settings rest on ----

        [Fact]
        public void FixKeysNamesSymbolsAndLeavesKeyNamesAndOtherSettingsAlone()
        {
            string path = Path.Combine(Path.GetTempPath(), "cysara-keys-" + Guid.NewGuid().ToString("N") + ".cfg");
            // Three settings: One names a digit key as "1", Two already uses key names, and Three
            // is a String holding a symbol.
            File.WriteAllText(path, "[A]\n# Setting type: KeyboardShortcut\nOne = LeftAlt + 1\n# Setting type: KeyboardShortcut\nTwo = V + LeftShift\n# Setting type: String\nThree = ;\n");
            int changed = ConfigGuard.FixKeys(path, out string which);
            string text = File.ReadAllText(path);
            File.Delete(path);
            // Only One is rewritten: 1 becomes Alpha1, and FixKeys returns the count 1 with
            // "A/One" as section and key.
            Assert.Equal(1, changed);
            Assert.Equal("A/One", which);
            Assert.Contains("One = LeftAlt + Alpha1", text);
            Assert.Contains("Two = V + LeftShift", text);
            // Three keeps its ";" because it is not a KeyboardShortcut.
            Assert.Contains("Three = ;", text);
        }

        [Fact]
        public void RestoreMissingTakesOnlyWhatTheFileLostAndTheCopyKept()
        {
            string path = Path.Combine(Path.GetTempPath(), "cysara-restore-" + Guid.NewGuid().ToString("N") + ".cfg");
            // SaveOnConfigSet is false, so setting Kept's value does not write the temp file. All
            // three entries start at 1.
            var config = new ConfigFile(path, false) { SaveOnConfigSet = false };
            var kept = config.Bind("A", "Kept", 1, "");
            var listed = config.Bind("A", "Listed", 1, "");
            var unknown = config.Bind("A", "Unknown", 1, "");
            var onDisk = ConfigGuard.Parse(new[] { "[A]", "Listed = 5" });
            var copy = ConfigGuard.Parse(new[] { "[A]", "Kept = 7", "Listed = 9" });
            // Kept is missing on disk and in the copy, so it takes the copy's 7. Listed is on
            // disk, so the copy's 9 is not applied and it stays 1. Unknown is in neither, so it
            // stays 1.
            var restored = ConfigGuard.RestoreMissing(config, onDisk, copy);
            Assert.Equal(new ConfigEntryBase[] { kept }, restored.ToArray());
            Assert.Equal(7, kept.Value);
            Assert.Equal(1, listed.Value);
            Assert.Equal(1, unknown.Value);
        }

        [Fact]
        public void PersonalChoiceAllLeavesOutTheOnesToNameAndReportsUnknownNames()
        {
            var unknown = new List<string>();
            // "All" chooses Compass but not Fog density. Night brightness is chosen because it is
            // named, matched here despite different letter case. The unmatched name goes to
            // unknown exactly as typed.
            var chosen = PersonalChoice.Parse("All; night BRIGHTNESS, No such thing", unknown);
            Assert.Contains("1 - Quality of Life/Compass", chosen);
            Assert.Contains("1 - Quality of Life/Night brightness", chosen);
            Assert.DoesNotContain("1 - Quality of Life/Fog density", chosen);
            Assert.Equal(new[] { "No such thing" }, unknown);
        }

        // ---- helpers ----

        /// The package the server sends with its settings: every one, as key and value pairs.
        internal static string ServerPackage(params string[] pairs)
        {
            // Layout: a true flag, the pair count, then each string in turn, key before value. For
            // example, three pairs write the count 3 and six strings, and the result is Base64 so
            // it can be typed after "fromserver".
            var package = new ZPackage();
            package.Write(true);
            package.Write(pairs.Length / 2);
            foreach (string text in pairs) package.Write(text);
            return package.GetBase64();
        }

        /// A plug-in dll with only an identity, in the game's plugins folder.
        static void FakePlugin(GameRun run, string file, string guid, string name, string version)
        {
            string folder = Path.Combine(run.Root, "BepInEx", "plugins");
            var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(file));
            // Save access and the plugins folder as the output directory mean the assembly.Save
            // call below writes the dll there.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Save, folder);
            var module = assembly.DefineDynamicModule(assemblyName.Name, file);
            // A public class deriving from BaseUnityPlugin, tagged with BepInPlugin carrying guid,
            // name and version, with a public parameterless constructor.
            var type = module.DefineType(assemblyName.Name + "Plugin", TypeAttributes.Public | TypeAttributes.Class, typeof(BaseUnityPlugin));
            type.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(BepInPlugin).GetConstructor(new[] { typeof(string), typeof(string), typeof(string) }),
                new object[] { guid, name, version }));
            type.DefineDefaultConstructor(MethodAttributes.Public);
            // CreateType must finish the type before Save can write the assembly.
            type.CreateType();
            assembly.Save(file);
        }

        /// Plays the game with the console kept open: once the world is ready, change runs while the
        /// game goes on, then the lines are typed a second later.
        static string Live(GameRun run, Action change, params string[] lines)
        {
            // The game runs under mono with all three streams redirected, so commands can be typed
            // into it and its output captured.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(run.Root, "valheim.exe") + "\"")
            {
                WorkingDirectory = run.Root,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var output = new StringBuilder();
            using (var process = Process.Start(start))
            {
                // The handlers run on other threads, so every append and read of output happens
                // under the same lock.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                var waited = Stopwatch.StartNew();
                while (true)
                {
                    // Polls every 100 ms for " is ready". After 60 seconds the game is killed and
                    // the output so far goes into the TimeoutException.
                    lock (output) if (output.ToString().Contains(" is ready")) break;
                    if (waited.Elapsed.TotalSeconds > 60) { process.Kill(); throw new TimeoutException("the game did not start:\n" + output); }
                    Thread.Sleep(100);
                }
                // A second between the game's own write and the change, and again before the lines,
                // so the file's times differ and the change has settled.
                Thread.Sleep(1100);
                change();
                Thread.Sleep(1100);
                // The lines go in one after another, then quit, and closing input tells the game
                // no more is coming.
                foreach (string line in lines) process.StandardInput.WriteLine(line);
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Close();
                // The game gets 120 seconds to quit. The untimed WaitForExit that follows waits
                // until the redirected output has been read to its end, so the last lines are in
                // output.
                if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException("the game did not quit:\n" + output); }
                process.WaitForExit();
            }
            lock (output) return output.ToString();
        }
    }
}
