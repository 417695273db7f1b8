/*
 * Tests of the admin tools. Most tests drive the game through GameRun: Start takes config text
 * plus console commands, or Prepare writes the config, the test edits files, and Play runs
 * commands. They then check the printed output and the files written under BepInEx. The remaining
 * tests call ReplayAltars, QolAdmin, QolAdminStars and QolAdminYaml directly, on hand-built game
 * objects or throwaway settings. The helpers pull coordinates out of console lines, parsing with
 * the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using CysaRa.Content;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// The admin tools through the game program's console, then a few of their rules
    /// in-process.
    public class AdminTests
    {
        /// <summary>
        /// Config text in the ini form that Start and Prepare take, switching on the building
        /// tools.
        /// </summary>
        const string Building = "[1 - Quality of Life]\nAdmin building tools = true\n";
        /// <summary>
        /// Both table settings sit under the World section and are switched on together.
        /// </summary>
        const string Tables = "[6 - World]\nSpawn tables = true\nDrop tables = true\n";
        // Boars come at once and in threes, so a few seconds show what the spawners make.
        const string FastBoars = "Boar:\n  chance: 100\n  interval: 1\n  max: 9\n  group_min: 3\n  group_max: 3\n";

        /// <summary>
        /// The name may carry a subfolder, as in "cysara.qol.selections/mybase.txt".
        /// </summary>
        static string Config(GameRun run, string name) => Path.Combine(run.Root, "BepInEx", "config", name);

        /// Every "Moved to (x, y, z)" the goto command printed, as its heights.
        static List<float> Heights(string output) => Regex.Matches(output, @"Moved to \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)")
            .Cast<Match>().Select(m => float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)).ToList();

        /// Every "adminbuild paste made NAME ID at (x, y, z)" line, as its position.
        static List<Vector3> Pasted(string output) => Regex.Matches(output, @"adminbuild paste made \S+ .*? at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)")
            .Cast<Match>().Select(m => new Vector3(F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value))).ToList();

        /// <summary>
        /// The invariant culture makes "1.5" parse with a dot whatever the machine's locale is.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        [Fact]
        public void AdminbuildCopiesPastesUndoesSavesLoadsAndSwitchesTheGrid()
        {
            // The commands run in this order, so copy sees the three spawned floors. Save is given
            // "my base" and is expected to store it as "mybase", which load then reads.
            var run = GameRun.Start(Building, "spawn wood_floor 3", "adminbuild copy 10", "adminbuild paste", "adminbuild undo",
                "adminbuild save my base", "adminbuild load mybase", "adminbuild grid");
            Assert.Contains("Copied 3 piece(s).", run.Output);
            Assert.Contains("Pasted 3 piece(s).", run.Output);
            Assert.Contains("Took back 3 piece(s).", run.Output);
            Assert.Contains("Saved mybase with 3 piece(s).", run.Output);
            // A saved selection holds one yaw line plus one line per piece, the same layout as
            // turn.txt below, so 3 pieces make 4 lines.
            Assert.Equal(4, File.ReadAllLines(Config(run, "cysara.qol.selections/mybase.txt")).Length);
            Assert.Contains("Loaded mybase with 3 piece(s).", run.Output);
            Assert.Contains("The grid is on, 1 m a cell.", run.Output);
        }

        [Fact]
        public void TerrainRaisesAndResetsTheAimedGroundAndRunsEveryVerb()
        {
            // The player faces +z and aims 4 m ahead, so from (0, 5) the edit lands on (0, 9).
            var run = GameRun.Start(Building, "goto 0 9", "goto 0 5", "terrain raise 6 2", "goto 0 9", "goto 0 5", "terrain reset 8",
                "goto 0 9", "goto 0 5", "terrain level", "terrain lower", "terrain smooth", "terrain paint 4 0 stone", "terrain dig");
            // Indices follow the goto order: 0 is (0, 9) before any edit, 2 is (0, 9) after
            // raising by 2, and 4 is (0, 9) after the reset.
            var heights = Heights(run.Output);
            Assert.InRange(heights[2] - heights[0], 1.5f, 2.5f);
            Assert.InRange(heights[4] - heights[0], -0.5f, 0.5f);
            foreach (string verb in new[] { "raise", "reset", "level", "lower", "smooth", "paint" })
                Assert.Matches("terrain " + verb + " done in a [0-9.]+ m radius across [1-9]", run.Output);
            Assert.Contains("terrain level|raise|lower|smooth|paint|reset", run.Output);
        }

        [Fact]
        public void SpawnAndDropTablesAreWrittenReloadedShownAndApplied()
        {
            // The "example" commands write the default table files, which the next two lines
            // check.
            var run = GameRun.Prepare(Tables).Play("spawntable example", "droptable example");
            Assert.Contains("Boar:", File.ReadAllText(Config(run, "cysara.qol.spawntable.yml")));
            Assert.Contains("- item: Coins", File.ReadAllText(Config(run, "cysara.qol.droptable.yml")));

            File.WriteAllText(Config(run, "cysara.qol.spawntable.yml"), FastBoars + "  this is not a pair\n");
            // With replace set, Boar's drops become a single entry of exactly 3 coins.
            File.WriteAllText(Config(run, "cysara.qol.droptable.yml"), "Boar:\n  replace: true\n  drops:\n    - item: Coins\n      min: 3\n      max: 3\n");
            // The 12-second wait gives the 1-second spawner time to make groups. The killall kills
            // the boars so the drop rule is applied.
            run.Play("spawntable reload", "spawntable show", "droptable reload", "droptable show", "wait 12", "printcreatures", "killall");
            Assert.Contains("Read cysara.qol.spawntable.yml: 1 creature(s).", run.Output);
            Assert.Contains("Boar: chance=100 interval=1 max=9 group_min=3 group_max=3", run.Output);
            Assert.Contains("line 7: this is not a pair", run.Output);
            Assert.Contains("Boar: replace=true drops=1 items", run.Output);
            // At least three boars must be listed, which is one whole group of group_min 3.
            Assert.True(Regex.Matches(run.Output, @"^Boar level", RegexOptions.Multiline).Count >= 3, run.Output);
            Assert.Matches(@"Drop table applied to Boar.*: rule found, 3 drops became 1", run.Output);
        }

        [Fact]
        public void StarRangesFitSpawnedCreaturesToTheirBiomeAndGiveABossItsOwnStars()
        {
            // Meadows boars get exactly 2 stars, and bosses get 0 except Eikthyr, whose own line
            // gives 3.
            var run = GameRun.Prepare(Tables + "[4 - Combat]\nStar ranges by biome = true\nStar ranges = Meadows=2-2, Boss=0-0, Eikthyr=3-3\n");
            File.WriteAllText(Config(run, "cysara.qol.spawntable.yml"), FastBoars);
            run.Play("spawn Eikthyr", "wait 12", "printcreatures");
            var boars = Regex.Matches(run.Output, @"^Boar level (\d+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.NotEmpty(boars);
            // The printed level is stars plus one, so 2 stars show as level 3. Eikthyr's 3 stars
            // show as level 4, because its own line wins over Boss=0-0.
            Assert.All(boars, level => Assert.Equal("3", level));
            Assert.Matches(@"(?m)^Eikthyr level 4 ", run.Output);
        }

        [Fact]
        public void PasteTurnsALoadedSelectionByTheYawGainedSinceItWasCopied()
        {
            // Copied facing 90 degrees, pasted facing 0: the offset (1, 0, 0) turns to (0, 0, 1).
            var run = GameRun.Prepare(Building);
            Directory.CreateDirectory(Config(run, "cysara.qol.selections"));
            // The first line is the yaw at copy time. The two pieces differ only in the second
            // field, which gives the offset (1, 0, 0) between them.
            File.WriteAllText(Config(run, "cysara.qol.selections/turn.txt"),
                "90\nwood_floor;0;0;0;0;0;0;1;1;1;1\nwood_floor;1;0;0;0;0;0;1;1;1;1\n");
            run.Play("adminbuild load turn", "adminbuild paste");
            var at = Pasted(run.Output);
            Assert.Equal(2, at.Count);
            // The step between the two pasted pieces shows the turn, allowing 0.05 of slack on
            // each axis.
            Vector3 step = at[1] - at[0];
            Assert.InRange(step.x, -0.05f, 0.05f);
            Assert.InRange(step.z, 0.95f, 1.05f);
        }

        [Fact]
        public void AltarsAreListedNearestFirstAndPinnedOnce()
        {
            // A bare world with ZNet, ZoneSystem, Minimap and a local player. It is destroyed in
            // finally so that none of it leaks into other tests.
            var world = new GameObject("altar test");
            try
            {
                world.AddComponent<ZNet>();
                ZoneSystem zones = world.AddComponent<ZoneSystem>();
                Minimap map = world.AddComponent<Minimap>();
                Player me = new GameObject("me").AddComponent<Player>();
                me.transform.SetParent(world.transform, false);
                me.SetLocalPlayer();
                Loc.Init();
                var mosskin = new ZoneSystem.ZoneLocation { m_prefabName = "MP_MosskinAltar" };
                // Only this Mosskin altar is placed, which gives "2 in this world, 1 built".
                zones.m_locationInstances[new Vector2s(9, 0)] = new ZoneSystem.LocationInstance { m_location = mosskin, m_position = new Vector3(600f, 0f, 0f), m_placed = true };
                // The listing reports x, z and the flat distance, leaving out height. So (0, 50,
                // 200) shows as "at 0, 200, 200 m away" from the player at the origin, and (600,
                // 0, 0) shows as "at 600, 0, 600 m away".
                zones.m_locationInstances[new Vector2s(0, 3)] = new ZoneSystem.LocationInstance { m_location = mosskin, m_position = new Vector3(0f, 50f, 200f) };
                zones.m_locationInstances[new Vector2s(2, 2)] = new ZoneSystem.LocationInstance { m_location = new ZoneSystem.ZoneLocation { m_prefabName = "Eikthyrnir" }, m_position = new Vector3(100f, 0f, 100f) };
                // A sea altar already pinned when it was found is not pinned again.
                zones.m_locationInstances[new Vector2s(5, 5)] = new ZoneSystem.LocationInstance { m_location = new ZoneSystem.ZoneLocation { m_prefabName = ReplayAltars.KrakenPrefab }, m_position = new Vector3(300f, 0f, 300f) };
                // Marks the sea altar as found and pinned before the command runs.
                ReplayAltars.Found(new Vector3(300f, 0f, 300f));

                // The uppercase "PIN" is expected to be accepted like "pin".
                var lines = ReplayAltars.Command(new[] { "altars", "PIN" });
                int near = lines.FindIndex(l => l.Contains("at 0, 200, 200 m away, not built yet"));
                int far = lines.FindIndex(l => l.Contains("at 600, 0, 600 m away, built"));
                // The nearer altar must come after at least one earlier line and before the
                // farther one.
                Assert.True(near > 0 && far > near, string.Join("\n", lines));
                Assert.Contains("Mosskin altar (MP_MosskinAltar): 2 in this world, 1 built.", lines);
                Assert.Contains("Pinned 2 altar(s) on the map.", lines);
                // A second pin finds nothing new, since everything was pinned by the first call.
                Assert.Contains("Pinned 0 altar(s) on the map.", ReplayAltars.Command(new[] { "altars", "pin" }));
            }
            finally { UnityEngine.Object.DestroyImmediate(world); }
        }

        [Fact]
        public void TheQolAdminSuiteFindsEveryInterfaceTextInAllFiveLanguages()
        {
            var run = GameRun.Prepare();
            // MP_PILOT picks the qoladmin pilot suite. It is cleared in finally so later runs in
            // the same process do not start the suite.
            Environment.SetEnvironmentVariable("MP_PILOT", "qoladmin");
            try { run.Play("wait 5"); }
            finally { Environment.SetEnvironmentVariable("MP_PILOT", null); }
            // Single also asserts that the run wrote exactly one qoladmin result file.
            var file = Directory.GetFiles(Path.Combine(run.Root, "BepInEx", "pilot", "results"), "qoladmin-*.txt").Single();
            Assert.Contains(File.ReadAllLines(file), l => l.Contains("qoladmin | settings exist, start off and have all five languages | PASS"));
        }

        [Fact]
        public void AClientShowsAndPinsTheAltarListTheServerSendsBack()
        {
            // One built Mosskin altar at (100, 0, 5), as the server packs it: count, then name,
            // position and whether it is built.
            var answer = new ZPackage();
            // The count comes first, then each altar's name, position and built flag, in the order
            // the server writes them.
            answer.Write(1);
            answer.Write("MP_MosskinAltar");
            answer.Write(new Vector3(100f, 0f, 5f));
            answer.Write(true);
            // With no config, the client joins and sends the altar request. Then "fromserver"
            // hands in the packed reply, base64 encoded, under its RPC name.
            var run = GameRun.Start(null, "join", "altars pin", "fromserver CysaRa_AltarListResult " + Convert.ToBase64String(answer.GetArray()));
            Assert.Contains("Asked the server for the altars.", run.Output);
            Assert.Contains("Mosskin altar (MP_MosskinAltar): 1 in this world, 1 built.", run.Output);
            Assert.Contains("Pinned 1 altar(s) on the map.", run.Output);
        }

        static Synced<T> Setting<T>(string key, T value)
        {
            // Each setting gets its own temp file so tests share no config state. False means the
            // file is not saved when it is created.
            var file = new ConfigFile(Path.Combine(Path.GetTempPath(), "cysara-admin-" + Guid.NewGuid().ToString("N") + ".cfg"), false);
            return new Synced<T>(file.Bind("test", key, value, "test"), default(T));
        }

        [Fact]
        public void TheToolsRefuseWhenOffAndToAnyoneWhoIsNotAnAdmin()
        {
            Assert.False(QolAdmin.Allowed(Setting("off", false), "Admin building tools"));
            // Without a running network session nobody counts as admin.
            ZNet running = ZNet.instance;
            // ZNet.instance is static, so it is put back in finally for the other tests.
            ZNet.instance = null;
            try { Assert.False(QolAdmin.Allowed(Setting("on", true), "Admin building tools")); }
            finally { ZNet.instance = running; }
        }

        [Fact]
        public void StarRangesReadBossLinesBeforeTheSharedBossLineAndOrderTheirEnds()
        {
            // Entries are split on both ";" and ",". "x", "-1" and the nameless "=2" are bad
            // entries. The reversed "5-3" and the single "12" come out as the checks below show.
            QolAdmin.StarRanges = Setting("Star ranges", "Boss=1-2; Elder=5-3, Moder=12, Swamp=x, Plains=-1, =2");
            QolAdminStars.Read();
            Assert.True(QolAdminStars.ForBoss("gd_king", out var elder));
            // The reversed ends come back ordered, as (3, 5).
            Assert.Equal((3, 5), (elder.Low, elder.High));
            Assert.True(QolAdminStars.ForBoss("Dragon", out var moder));
            // A single number gives a range with equal ends, and 12 comes back as 10.
            Assert.Equal((10, 10), (moder.Low, moder.High));
            Assert.True(QolAdminStars.ForBoss("Eikthyr", out var shared));
            // Eikthyr has no line of its own, so it falls back to the shared Boss range.
            Assert.Equal((1, 2), (shared.Low, shared.High));
            Assert.False(QolAdminStars.Parse("-1", out _));
        }

        [Fact]
        public void YamlDropsCommentsAndQuotesAndReportsARowIndentedUnderAValue()
        {
            var problems = new List<string>();
            var root = QolAdminYaml.Parse("Boar: # the pig\n  remove: 'RawMeat, Bone#Fragments'\n  max: 4\n    min: 2\n  day: Yes\n", problems);
            var boar = root.Get("Boar");
            Assert.Equal("RawMeat, Bone#Fragments", boar.Text("remove"));
            Assert.Equal(4f, boar.Number("max", 0f));
            Assert.Null(boar.Get("min"));
            Assert.True(boar.Flag("day", false));
            Assert.Equal(new[] { "line 4: the spacing is wrong here" }, problems);
        }
    }
}
