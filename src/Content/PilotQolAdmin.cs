/*
 * Runs the admin add-on's in-game checks as one suite, with each step a check body handed to
 * TestPilot.Run that records values with Put and failures with Expect. Settings are switched
 * through Entry and Set, which find a config entry by its key name alone, and table files are
 * written or deleted through WriteFile before the add-on gets several seconds to pick them up.
 * Most checks turn their setting on, act on the world near the local player, read back counts,
 * heights, levels, drops or spawner fields, then turn the setting off and remove what they made,
 * so each later check starts from the off state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // Pilot pass for the admin building tools, the star rules and the tables. Changes the
    // world, so the settings start off and this is the part that turns them on.
    internal static class PilotQolAdmin
    {
        /// <summary>
        /// The seven settings Settings checks; each must exist, must default to false if it is a
        /// bool, and must have translation text in QolAdminWords.Text.
        /// </summary>
        private static readonly string[] Keys =
        {
            "Admin building tools", "Star ranges by biome", "Star ranges", "Spawn tables",
            "Drop tables", "Spawn table text", "Drop table text",
        };

        /// <summary>
        /// Group name passed as the first argument of every Run in Suite.
        /// </summary>
        private const string S = "qoladmin";

        /// <summary>
        /// The order matters: the idle frame measurement runs before any check turns a tool on, and
        /// FramesOn runs last because it switches the four tools on together and then back off.
        /// </summary>
        internal static IEnumerator Suite(TestPilot t)
        {
            yield return t.Run(S, "settings exist, start off and have all five languages", c => Settings(c));
            yield return t.Run(S, "World recovery and World tools are in the add-on", c => Exposed(c));
            yield return t.Run(S, "frame time with the admin tools idle", c => Frames(t, c, "idle"), 90f);
            yield return t.Run(S, "copy, paste and undo of pieces", BuildPieces, 90f);
            yield return t.Run(S, "terrain raise and reset", BuildTerrain, 90f);
            yield return t.Run(S, "star ranges for creatures and bosses", Stars, 90f);
            yield return t.Run(S, "drop table changes what a creature drops", Drops, 90f);
            yield return t.Run(S, "spawn table changes a spawner", Spawns, 90f);
            yield return t.Run(S, "world tools write a stamped world copy first", Backup, 120f);
            yield return t.Run(S, "frame time with every admin tool on", c => FramesOn(t, c), 120f);
        }

        /// <summary>
        /// Copies the key collection into a list before scanning it, then returns the first entry
        /// whose key name matches, whatever its section. It returns null when none does, which
        /// Settings and Exposed report as a missing setting.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntryBase Entry(string key)
        {
            foreach (var definition in new List<BepInEx.Configuration.ConfigDefinition>(Plugin.Settings.Keys))
            {
                if (definition.Key == key) return Plugin.Settings[definition];
            }
            return null;
        }

        /// <summary>
        /// Besides the settings themselves, each text in QolAdminWords.Text must hold exactly four
        /// names and four descriptions, every name non-empty and every description over 40
        /// characters. The descriptions may contain no em or en dash, and neither may the English
        /// description on the setting.
        /// </summary>
        private static void Settings(TestPilot.Check c)
        {
            var languages = new[] { "English", "Russian", "Spanish", "Portuguese_Brazilian", "Italian" };
            foreach (string key in Keys)
            {
                var setting = Entry(key);
                c.Expect(setting != null, "setting " + key + " is not in the config");
                if (setting == null) continue;
                if (setting.SettingType == typeof(bool))
                {
                    c.Expect(!(bool)setting.DefaultValue, key + " does not start off");
                }
                c.Expect(QolAdminWords.Text.ContainsKey(key), key + " has no translation text");
                if (QolAdminWords.Text.TryGetValue(key, out var both))
                {
                    c.Expect(both.Key.Length == 4 && both.Value.Length == 4 && both.Key.All(s => s.Length > 0)
                        && both.Value.All(s => s.Length > 40), key + " is missing a language");
                    c.Expect(both.Value.All(s => s.IndexOf('—') < 0 && s.IndexOf('–') < 0),
                        key + " has a long dash");
                }
                string description = setting.Description.Description;
                c.Expect(description.IndexOf('—') < 0 && description.IndexOf('–') < 0,
                    key + " has a long dash in English");
            }
            // If the English resource is missing, UiKeys returns an empty array and this check
            // fails on the count of 30.
            string[] keys = UiKeys();
            c.Put("text_keys", keys.Length);
            c.Expect(keys.Length >= 30, "only " + keys.Length + " qoladmin text keys loaded");
            foreach (string key in keys)
            {
                foreach (string language in languages)
                {
                    // Every key found in the English file is looked up in each of the five
                    // languages, so a key added only to English fails here.
                    c.Expect(Loc.Has(language, key), key + " is missing in " + language);
                }
            }
        }

        // Every interface key in the English file, so a key missing from another language
        // fails the suite.
        private static string[] UiKeys()
        {
            using (var stream = typeof(QolAdmin).Assembly.GetManifestResourceStream(
                "CysaRa.Translations.English.qoladmin.json"))
            {
                // A missing resource yields no keys instead of an exception.
                if (stream == null) return new string[0];
                string text = new StreamReader(stream).ReadToEnd();
                var keys = new List<string>();
                // Matches any quoted token that starts with qoladmin_ followed by word characters,
                // so a file with a repeated key adds it more than once.
                foreach (System.Text.RegularExpressions.Match match in
                    System.Text.RegularExpressions.Regex.Matches(text, "\"(qoladmin_\\w+)\""))
                {
                    keys.Add(match.Groups[1].Value);
                }
                return keys.ToArray();
            }
        }

        /// <summary>
        /// The world recovery and world tools settings must all live in the add-on's real config
        /// file, QolMode.Real, and the bool ones must default to false. Their static handles on
        /// WorldRecovery and WorldTools must also be bound.
        /// </summary>
        private static void Exposed(TestPilot.Check c)
        {
            foreach (string key in new[] { "World recovery", "World recovery days",
                "World recovery places", "World recovery piece distance",
                "World recovery days per place", "World recovery tells players", "World tools" })
            {
                var setting = Entry(key);
                c.Expect(setting != null, key + " is not a setting of the add-on");
                if (setting == null) continue;
                c.Expect(setting.ConfigFile == QolMode.Real, key + " is not in the real config file");
                if (setting.SettingType == typeof(bool)) c.Expect(!(bool)setting.DefaultValue,
                    key + " does not start off");
            }
            c.Expect(WorldRecovery.Enabled != null && WorldTools.Enabled != null,
                "the setting handles are not bound");
        }

        /// <summary>
        /// Sets the value through BoxedValue and does nothing when no entry has that key, so a
        /// misspelled key goes unreported here.
        /// </summary>
        private static void Set(string key, object value)
        {
            var setting = Entry(key);
            if (setting != null) setting.BoxedValue = value;
        }

        private static IEnumerator Frames(TestPilot t, TestPilot.Check c, string label)
        {
            yield return PilotMore.Measure(t, c, 30f);
            c.Put("label", label);
        }

        /// <summary>
        /// Only the four on/off switches are toggled; the star range text is left as the Stars
        /// check restored it. The one-second wait lets the tools take effect before the 30-second
        /// measurement.
        /// </summary>
        private static IEnumerator FramesOn(TestPilot t, TestPilot.Check c)
        {
            Set("Admin building tools", true);
            Set("Star ranges by biome", true);
            Set("Spawn tables", true);
            Set("Drop tables", true);
            yield return PilotKit.Seconds(1f);
            yield return PilotMore.Measure(t, c, 30f);
            c.Put("label", "all admin tools on");
            Set("Admin building tools", false);
            Set("Star ranges by biome", false);
            Set("Spawn tables", false);
            Set("Drop tables", false);
        }

        /// <summary>
        /// Counts the Piece components within radius metres of the point, the measure the build
        /// checks compare before and after each step.
        /// </summary>
        private static int PiecesAround(Vector3 at, float radius)
        {
            var found = new List<Piece>();
            Piece.GetAllPiecesInRadius(at, radius, found);
            return found.Count;
        }

        /// <summary>
        /// A null text deletes the file if it exists; any other text overwrites the whole file.
        /// This is how the table checks both install and clear their tables.
        /// </summary>
        private static void WriteFile(string name, string text)
        {
            string path = QolAdmin.ConfigFile(name);
            if (text == null)
            {
                if (File.Exists(path)) File.Delete(path);
            }
            else File.WriteAllText(path, text);
        }

        /// <summary>
        /// The first copy runs with the setting off and must leave the 12 m piece count unchanged.
        /// </summary>
        private static IEnumerator BuildPieces(TestPilot.Check c)
        {
            var player = PilotKit.Me;
            c.Expect(player != null, "no player");
            if (player == null) yield break;

            Set("Admin building tools", false);
            int before = PiecesAround(player.transform.position, 12f);
            QolAdminBuild.Run(new[] { "copy", "10" });
            yield return null;
            c.Expect(PiecesAround(player.transform.position, 12f) == before,
                "copy changed the world while the setting was off");

            Set("Admin building tools", true);
            var floor = ZNetScene.instance.GetPrefab("wood_floor");
            c.Expect(floor != null, "the wood_floor prefab is missing");
            var made = new List<GameObject>();
            // Floors at offsets (3,0,3), (5,0,3), (7,0,3) and (9,0,3) from the player, at most
            // about 9.5 m away, so a copy radius of 12 includes all four.
            for (int i = 0; i < 4; i++)
            {
                made.Add(UnityEngine.Object.Instantiate(floor,
                    player.transform.position + new Vector3(3f + i * 2f, 0f, 3f), Quaternion.identity));
            }
            yield return PilotKit.Seconds(1f);
            int withFloors = PiecesAround(player.transform.position, 12f);
            c.Put("pieces_before", before);
            c.Put("pieces_with_test_floors", withFloors);

            QolAdminBuild.Run(new[] { "copy", "12" });
            // The 90 m count is taken before the paste so the pasted pieces can be told apart from
            // what was there.
            int wide = PiecesAround(player.transform.position, 90f);
            QolAdminBuild.Run(new[] { "paste" });
            c.Put("made_by_paste", QolAdminBuild.PlacedCount);
            yield return PilotKit.Seconds(1f);
            int afterPaste = PiecesAround(player.transform.position, 90f);
            c.Put("pieces_after_paste", afterPaste);
            // Passes only when paste reports at least the four test floors and the 90 m count grew
            // by at least that many.
            c.Expect(QolAdminBuild.PlacedCount >= 4 && afterPaste >= wide + QolAdminBuild.PlacedCount,
                "paste did not add the copied pieces, " + wide + " then " + afterPaste +
                ", paste made " + QolAdminBuild.PlacedCount);

            QolAdminBuild.Run(new[] { "save", "pilotsel" });
            QolAdminBuild.Run(new[] { "load", "pilotsel" });      // fills the clipboard again
            QolAdminBuild.Run(new[] { "undo" });                  // takes the paste back out
            yield return PilotKit.Seconds(1f);
            int afterUndo = PiecesAround(player.transform.position, 90f);
            c.Put("pieces_after_undo", afterUndo);
            c.Put("pieces_90m_before_paste", wide);
            // Passes only when the 90 m count after undo is no higher than the count taken before
            // the first paste.
            c.Expect(afterUndo <= wide,
                "undo left " + (afterUndo - wide) + " pasted pieces behind");
            string saved = QolAdmin.ConfigFile("cysara.qol.selections/pilotsel.txt");
            c.Expect(File.Exists(saved), "the saved selection file was not written");
            // The saved selection is deleted whether or not the check passed, and any delete error
            // is ignored.
            try { File.Delete(saved); } catch (Exception) { }

            foreach (var item in made) if (item != null) ZNetScene.instance.Destroy(item);
            Set("Admin building tools", false);
        }

        // Raising next to the player, reading the real height, then setting it back.
        private static IEnumerator BuildTerrain(TestPilot.Check c)
        {
            var player = PilotKit.Me;
            if (player == null) { c.Fail("no player"); yield break; }
            Set("Admin building tools", true);
            // About 17 m from the player on the horizontal, so the player's own footprint does not
            // sit on the changed ground.
            Vector3 at = player.transform.position + new Vector3(12f, 0f, 12f);
            float start = ZoneSystem.instance.GetGroundHeight(at);
            bool ok = QolAdminBuild.Do("raise", at, 4f, 2f, null, out int zones);
            c.Put("raise_zones", zones);
            c.Expect(ok && zones > 0, "raise touched no ground");
            // The four-second wait lets the terrain change reach the heightmap before
            // GetGroundHeight reads it again.
            yield return PilotKit.Seconds(4f);
            float raised = ZoneSystem.instance.GetGroundHeight(at);
            c.Put("ground_start", PilotKit.F(start)); c.Put("ground_raised", PilotKit.F(raised));
            c.Expect(raised > start + 0.5f, "the ground did not rise, " + start + " then " + raised);

            // The reset radius of 8 is twice the raise radius, and after it the ground must come
            // back to within 0.3 of its starting height.
            QolAdminBuild.Do("reset", at, 8f, 0f, null, out int reverted);
            yield return PilotKit.Seconds(4f);
            float back = ZoneSystem.instance.GetGroundHeight(at);
            c.Put("ground_reset", PilotKit.F(back));
            c.Expect(Math.Abs(back - start) < 0.3f,
                "reset did not bring the ground back, " + start + " then " + back);
            Set("Admin building tools", false);
        }

        private static IEnumerator Stars(TestPilot.Check c)
        {
            QolAdminStars.Range range;
            c.Expect(QolAdminStars.Parse("1-3", out range) && range.Low == 1 && range.High == 3,
                "1-3 did not parse");
            c.Expect(QolAdminStars.Parse("2", out range) && range.Low == 2 && range.High == 2,
                "2 did not parse");
            c.Expect(!QolAdminStars.Parse("x", out _), "x parsed");
            // Fit works in levels, one above stars: a range of 2-3 stars gives levels 3 to 4, so
            // level 1 becomes 3; a range of 0-1 gives levels 1 to 2, so level 9 becomes 2.
            c.Expect(QolAdminStars.Fit(1, new QolAdminStars.Range { Low = 2, High = 3 }) == 3 &&
                QolAdminStars.Fit(9, new QolAdminStars.Range { Low = 0, High = 1 }) == 2, "Fit is wrong");

            Set("Star ranges by biome", true);
            // The named entry for Eikthyr takes priority over the all-bosses range of 0-0, so the
            // boss should get 3 stars, which is level 4.
            Set("Star ranges", "Boss=0-0, Eikthyr=3-3");
            // Read is called straight away so the new text is parsed before the boss's Awake runs.
            QolAdminStars.Read();
            var boss = ZNetScene.instance.GetPrefab("Eikthyr");
            c.Expect(boss != null, "the Eikthyr prefab is missing");
            if (boss != null)
            {
                var made = UnityEngine.Object.Instantiate(boss,
                    PilotKit.Me.transform.position + new Vector3(0f, 40f, 0f), Quaternion.identity);
                // One frame is waited so the boss's Awake, and with it BossStars, has run before
                // its level is read.
                yield return null;
                var enemy = made.GetComponent<Character>();
                c.Put("eikthyr_level", enemy != null ? enemy.GetLevel() : -1);
                c.Expect(enemy != null && enemy.GetLevel() == 4,
                    "Eikthyr should have 3 stars (level 4), has level " + (enemy != null ? enemy.GetLevel() : -1));
                ZNetScene.instance.Destroy(made);
            }
            Set("Star ranges by biome", false);
            // Restores a range of 0-2 for every biome and 0-0 for bosses; it is parsed by the next
            // Read, which runs when the text differs from the last text parsed.
            Set("Star ranges", "Meadows=0-2, BlackForest=0-2, Swamp=0-2, Mountain=0-2, Plains=0-2, Mistlands=0-2, Ashlands=0-2, DeepNorth=0-2, Boss=0-0");
        }

        private static IEnumerator Drops(TestPilot.Check c)
        {
            var prefab = ZNetScene.instance.GetPrefab("Boar");
            c.Expect(prefab != null, "the Boar prefab is missing");
            if (prefab == null) yield break;
            Set("Drop tables", true);
            // The table replaces all of the boar's drops with exactly 3 Coins at chance 1. The
            // seven-second wait lets the add-on load the new file.
            WriteFile("cysara.qol.droptable.yml",
                "Boar:\n  replace: true\n  drops:\n    - item: Coins\n      min: 3\n      max: 3\n      chance: 1\n      per_level: false\n");
            yield return PilotKit.Seconds(7f);
            var made = UnityEngine.Object.Instantiate(prefab,
                PilotKit.Me.transform.position + new Vector3(0f, 40f, 0f), Quaternion.identity);
            yield return null;
            var drop = made.GetComponent<CharacterDrop>();
            var drops = drop.GenerateDropList();
            string names = string.Join(",", System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(drops, p => p.Key.name + "x" + p.Value)));
            c.Put("boar_drops_with_table", names);
            // Passes only when the generated list is the single entry Coins x3.
            c.Expect(drops.Count == 1 && drops[0].Key.name == "Coins" && drops[0].Value == 3,
                "the table did not replace the drops: " + names);

            // The second table removes two items from the boar's own drops instead of replacing
            // them.
            WriteFile("cysara.qol.droptable.yml", "Boar:\n  remove: RawMeat, BoneFragments\n");
            yield return PilotKit.Seconds(7f);
            drops = drop.GenerateDropList();
            names = string.Join(",", System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(drops, p => p.Key.name)));
            c.Put("boar_drops_removed", names);
            c.Expect(!names.Contains("RawMeat") && !names.Contains("BoneFragments"),
                "remove left " + names);

            // Turned off in the middle of everything, the boar drops what it always did.
            Set("Drop tables", false);
            yield return PilotKit.Seconds(7f);
            drops = drop.GenerateDropList();
            names = string.Join(",", System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(drops, p => p.Key.name)));
            c.Put("boar_drops_off", names);
            // The game's own drops are random, so any one of the boar's usual items counts as
            // their return.
            c.Expect(names.Contains("RawMeat") || names.Contains("LeatherScraps") ||
                names.Contains("BoneFragments"), "the drops did not come back when the setting went off: " + names);

            // Deletes the table file and clears the text setting so neither carries over into
            // later runs.
            WriteFile("cysara.qol.droptable.yml", null);
            Set("Drop table text", "");
            ZNetScene.instance.Destroy(made);
        }

        // Looks at a spawner that already exists in the world.
        private static IEnumerator Spawns(TestPilot.Check c)
        {
            // Uses the first SpawnSystem found in the loaded world, which fails the check in a
            // world that has none.
            var spawn = UnityEngine.Object.FindObjectOfType<SpawnSystem>();
            c.Expect(spawn != null, "no SpawnSystem in this world");
            if (spawn == null) yield break;
            SpawnSystem.SpawnData boar = null;
            foreach (var list in spawn.m_spawnLists)
            {
                boar = list.m_spawners.FirstOrDefault(d => d != null && d.m_prefab != null &&
                    d.m_prefab.name == "Boar");
                if (boar != null) break;
            }
            c.Expect(boar != null, "no Boar spawn data");
            if (boar == null) yield break;
            // Keeps the spawner's own maximum so the check can compare it after the setting goes
            // off.
            int was = boar.m_maxSpawned;

            Set("Spawn tables", true);
            WriteFile("cysara.qol.spawntable.yml",
                "Boar:\n  enabled: false\n  max: 17\n  interval: 33\n");
            yield return PilotKit.Seconds(14f);
            c.Put("boar_enabled", boar.m_enabled);
            c.Put("boar_max", boar.m_maxSpawned);
            // Passes only when all three table fields reached the spawner: disabled, a maximum of
            // 17 and an interval within 0.01 of 33.
            c.Expect(!boar.m_enabled && boar.m_maxSpawned == 17 && Math.Abs(boar.m_spawnInterval - 33f) < 0.01f,
                "the table did not reach the spawner: enabled " + boar.m_enabled + ", max " + boar.m_maxSpawned);

            Set("Spawn tables", false);
            yield return PilotKit.Seconds(14f);
            // After the setting goes off, the spawner must be enabled again and back at the
            // maximum it had before the table.
            c.Expect(boar.m_enabled && boar.m_maxSpawned == was,
                "the spawner did not return to the game's own values");

            WriteFile("cysara.qol.spawntable.yml", null);
            Set("Spawn table text", "");
        }

        /// <summary>
        /// The stamped copy is counted through QolAdminBackup.Copies, so only a new copy made by
        /// WorldTools.Backup passes.
        /// </summary>
        private static IEnumerator Backup(TestPilot.Check c)
        {
            var world = ZNet.World;
            c.Expect(world != null, "no world");
            if (world == null) yield break;
            int before = QolAdminBackup.Copies;
            string answer = WorldTools.Backup();
            c.Put("answer", answer);
            yield return PilotKit.Seconds(3f);
            c.Put("copies", QolAdminBackup.Copies - before);
            c.Expect(QolAdminBackup.Copies > before, "no stamped copy was made");
            string copy = QolAdminBackup.LastCopy;
            // The copy may be a .db file, a .fwl file or a directory; an empty path counts as no
            // copy.
            bool exists = copy.Length > 0 && (File.Exists(copy + ".db") || File.Exists(copy + ".fwl") ||
                Directory.Exists(copy));
            c.Put("copy_path", copy);
            c.Expect(exists, "the stamped copy is not on disk at " + copy);
            // The copy's name must hold a dash, eight digits, a dash and six digits.
            c.Expect(System.Text.RegularExpressions.Regex.IsMatch(copy, @"-\d{8}-\d{6}"),
                "the copy name has no time stamp: " + copy);
        }
    }
}
