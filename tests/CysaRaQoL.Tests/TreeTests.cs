/*
 * Tests the skill tree two ways: by running the game program with a config and commands, then
 * reading its output and the world's tree records file, and in-process on a small server world.
 * The constructor builds that world and the Jotunn front canvas, then makes a local player, binds
 * the settings and clears any plan left on the static GreatTree. Tests hold keys and the mouse
 * through EngineLoop and step frames with Frames, which also ticks GreatTree, so the map reads
 * input each frame. They then check GreatTree's state or count the coloured marks in the map's
 * meshes, read by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using CysaRa.Content;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// The skill tree map and the tree records: from the game program, then in-process on a
    /// small world of its own, where the map's key is pressed and its requests go through the routed
    /// calls to the tree's records.
    public class TreeTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance binds into one temp file under a fresh GUID name; the
        /// false argument stops the file being saved at creation.
        /// </summary>
        static readonly ConfigFile File = new ConfigFile(Path.Combine(Path.GetTempPath(), "cysara-tree-" + Guid.NewGuid().ToString("N") + ".cfg"), false);
        /// <summary>
        /// Marks are compared as Color32, so this only has to match the map's ring colour once each
        /// channel is turned into a byte.
        /// </summary>
        static readonly Color Open = new Color(0.95f, 0.8f, 0.5f, 1f);
        static readonly Color PlanBlue = new Color(0.45f, 0.70f, 1f, 1f);

        readonly GameObject _world;
        /// <summary>
        /// Eight hex characters of a new GUID give each test instance its own world and save
        /// folder.
        /// </summary>
        readonly string _worldName = "Tree" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public TreeTests()
        {
            // An earlier test may already have set the log, and that one is kept.
            if (Plugin.Log == null) Plugin.Log = new ManualLogSource("tests");
            Loc.Init();
            // The save path is set before the server world is made, so this test's files go under
            // its own temp folder.
            Utils.SetSaveDataPath(Path.Combine(Path.GetTempPath(), "cysara-tree-" + _worldName));
            ZNet.SetServer(true, false, false, _worldName, "", new World(_worldName, "seed"));
            _world = new GameObject("tree world");
            _world.AddComponent<ZNet>();
            _world.AddComponent<ZoneSystem>();
            // The front canvas the map hangs on, as Jotunn makes it when it loads.
            typeof(GUIManager).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GUIManager.Instance, null);
            var me = new GameObject("me").AddComponent<Player>();
            // Parented to the world, so the DestroyImmediate in Dispose removes the player too.
            me.transform.SetParent(_world.transform, false);
            // A random ID from 1 up to int.MaxValue - 1, so tests that share the records are
            // unlikely to share a player id.
            me.SetPlayerID(new System.Random().Next(1, int.MaxValue), "Tester");
            me.SetLocalPlayer();
            GreatTree.Enabled = ConfigSync.Register(Bound("on", true), false);
            Plugin.UpgradeTreeKey = Bound("key", new KeyboardShortcut(KeyCode.U));
            // GreatTree is static, and one test sets a plan, so it is cleared here before each
            // test.
            GreatTree.SetPlan(null);
            GreatTree.Tick();
        }

        public void Dispose()
        {
            // The map is closed before the world is destroyed, and the static local player is
            // cleared. One more frame then runs with no world loaded.
            GreatTreeMap.Close();
            UnityEngine.Object.DestroyImmediate(_world);
            Player.m_localPlayer = null;
            EngineLoop.Frame(0.02f);
        }

        static ConfigEntry<T> Bound<T>(string key, T value)
        {
            // Bind returns the entry already in the shared file with its old value when the key
            // was bound before. Setting Value afterwards makes each test start from the value
            // passed in.
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return entry;
        }

        static void Frames(int count)
        {
            // Each frame moves the clock 0.05 s and then ticks the tree, so Frames(10) spans half
            // a second of input.
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame(0.05f);
                GreatTree.Tick();
            }
        }

        static void Press(KeyCode key, int frames)
        {
            // The key is held down for the given frames, then one released frame follows, so
            // Press(KeyCode.Equals, 10) runs 11 frames.
            EngineLoop.SetKey(key, true);
            Frames(frames);
            EngineLoop.SetKey(key, false);
            Frames(1);
        }

        /// <summary>
        /// Find returns null when the map has not been built, so the map has to be open before this
        /// is called.
        /// </summary>
        static RectTransform Chart() => (RectTransform)GUIManager.CustomGUIFront.transform.Find("MP_GreatTreeMap/View/Map");

        /// The colours one of the chart's meshes holds, one per mark.
        static List<Color32> Marks(string mesh)
        {
            var graphic = Chart().Find(mesh).GetComponent<UnityEngine.UI.MaskableGraphic>();
            // Reads the graphic's private Colours field. The cast needs that field to be a
            // List<Color32>, and callers only read the list.
            return (List<Color32>)graphic.GetType().GetField("Colours", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graphic);
        }

        /// <summary>
        /// Counts exact matches once the colour is made a Color32. For example, Count("Rings",
        /// Open) gives the towns ringed as open.
        /// </summary>
        static int Count(string mesh, Color colour) => Marks(mesh).FindAll(c => c.Equals((Color32)colour)).Count;

        [Fact]
        public void FromTheGameProgramTheTreeCommandOpensTheMapAndTheWorldKeepsTheRecords()
        {
            // Turns on the skill tree in the Player section, opens it with the tree command and
            // writes the records with save.
            var run = GameRun.Start("[2 - Player]\nSkill tree = true\n", "tree", "save");
            Assert.Contains("The skill tree map is open: 21 towns, level 0, 0 held, 2 points free.", run.Output);
            // The records file sits in the run's worlds folder and is named after the world, here
            // Midgard.tree.json.
            string records = System.IO.File.ReadAllText(Path.Combine(run.Root, "worlds", "Midgard.tree.json"));
            Assert.Contains("\"name\": \"Player\", \"host\": \"Midgard\"", records);
        }

        [Fact]
        public void TheMapOpensOnItsKeyWithTheTreesTownsAndPansAndZooms()
        {
            // Stands in for the map's shortcut on the next tick. It is set again before the second
            // tick, which closes the map.
            Shortcuts.TestDown = KeyCode.U;
            GreatTree.Tick();
            Assert.True(GreatTreeMap.IsOpen);
            // A disc for each of the 18 towns that are no keystone and for the three district
            // starts; a diamond for each keystone and four round the centre.
            Assert.Equal(18 + 3, Marks("Fills").Count);
            Assert.Equal(3 + 4, Marks("Gems").Count);

            float zoom = Chart().localScale.x;
            // Holding Equals for ten frames must zoom in past one and a half times the starting
            // scale.
            Press(KeyCode.Equals, 10);
            Assert.True(Chart().localScale.x > zoom * 1.5f);
            Vector2 pan = Chart().anchoredPosition;
            // Holding D for six frames must move the chart more than 100 units to the left.
            Press(KeyCode.D, 6);
            Assert.True(Chart().anchoredPosition.x < pan.x - 100f);

            Shortcuts.TestDown = KeyCode.U;
            GreatTree.Tick();
            Assert.False(GreatTreeMap.IsOpen);
        }

        [Fact]
        public void TakePathRefundStartResetAndPlanReachTheTreeAndRecolourTheMap()
        {
            // Opens the map, so the chart and its ring mesh exist for the counts below.
            GreatTree.Toggle();
            // The six roots around the centre are open to a build with no start.
            Assert.Equal(6, Count("Rings", Open));

            GreatTree.SendStart("might");
            GreatTree.SendTake("might1");
            Frames(1);
            // The district name passed to SendStart comes back with a start_ prefix.
            Assert.Equal("start_might", GreatTree.StartId);
            Assert.Equal(new[] { "might1" }, GreatTree.Held);
            Assert.Equal(GreatTree.Spot.Owned, GreatTree.StateOf(GreatTree.Def.Of("might1")));
            // Now the two roots by the Warband's start are open; might2 costs more than is left.
            Assert.Equal(2, Count("Rings", Open));

            // Two points are not enough for might2 and might3; a boss beaten brings six.
            GreatTree.SendPath("might3");
            // The path request fails as a whole, so nothing on the way to might3 is bought and
            // might1 stays the only town held.
            Assert.Single(GreatTree.Held);
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            GreatTree.SendPath("might3");
            Assert.Equal(new[] { "might1", "might2", "might3" }, GreatTree.Held);
            // The same path request succeeds once the boss key adds points, and two points are
            // left after buying it.
            Assert.Equal(2, GreatTree.Available);

            GreatTree.SendBack("might2");
            // Refunding might2, the middle of the held path, is refused, and all three towns stay
            // held.
            Assert.Equal(3, GreatTree.Held.Count);
            // After a drag of the chart, a right click on a town still refunds it.
            Vector3 from = new Vector3(900f, 500f, 0f);
            EngineLoop.SetMouse(from);
            EngineLoop.SetKey(KeyCode.Mouse0, true);
            Frames(1);
            EngineLoop.SetMouse(from + new Vector3(40f, 0f, 0f));
            Frames(1);
            EngineLoop.SetKey(KeyCode.Mouse0, false);
            Frames(1);
            // Spots is the map's private static table of town positions in chart space.
            var spots = (Dictionary<string, Vector2>)typeof(GreatTreeMap).GetField("Spots", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // A town's place relative to the centre is the chart's offset plus its spot times the
            // scale. With offset (-40, 0), spot (100, 50) and scale 1, that is (60, 50).
            Vector2 town = Chart().anchoredPosition + spots["might3"] * Chart().localScale.x;
            // Adding half the screen turns that into pixel coordinates. On a 1920 by 1080 screen,
            // (60, 50) becomes (1020, 590).
            EngineLoop.SetMouse(new Vector3(town.x + Screen.width * 0.5f, town.y + Screen.height * 0.5f, 0f));
            Frames(1);
            Press(KeyCode.Mouse1, 1);
            Assert.Equal(new[] { "might1", "might2" }, GreatTree.Held);

            GreatTree.SendReset();
            Frames(1);
            Assert.Empty(GreatTree.Held);
            // The reset empties the build and uses up the one free reset.
            Assert.False(GreatTree.FreeResetLeft);
            Assert.Equal(0, Count("Rings", PlanBlue));

            List<string> plan;
            int unknown;
            string reason;
            // A GT1 code names towns in order, and here both are known, so decoding succeeds.
            Assert.True(TreeModel.Decode(GreatTree.Def, "GT1:might1,might2", out plan, out unknown, out reason));
            GreatTree.SetPlan(plan);
            Frames(1);
            // After a frame, both planned towns are ringed in plan blue.
            Assert.Equal(2, Count("Rings", PlanBlue));
        }

        [Fact]
        public void APlanCodeIsDecodedAndABadOneIsRefusedWithItsReason()
        {
            List<string> plan;
            int unknown;
            string reason;
            // The encoded code has extra entries after it: a repeat of might1 and an unknown id.
            string code = TreeModel.Encode(new[] { "might1", "ring0" }) + ",might1,nowhere";
            Assert.True(TreeModel.Decode(GreatTree.Def, code, out plan, out unknown, out reason));
            // The repeated might1 appears once in the plan.
            Assert.Equal(new[] { "might1", "ring0" }, plan);
            // The unknown id is counted but does not fail a code that still names known towns.
            Assert.Equal(1, unknown);

            Assert.False(TreeModel.Decode(GreatTree.Def, "my build", out plan, out unknown, out reason));
            Assert.Equal("This is not a tree code.", reason);
            // A code with a version prefix other than GT1 is refused with that version in its
            // reason.
            Assert.False(TreeModel.Decode(GreatTree.Def, "GT2:ring0", out plan, out unknown, out reason));
            Assert.Equal("The code is for tree version 2.", reason);
            // A code is refused when it names no known town at all.
            Assert.False(TreeModel.Decode(GreatTree.Def, "GT1:nowhere", out plan, out unknown, out reason));
            Assert.Equal("The code names no town of this tree.", reason);
        }

        [Fact]
        public void TreeRecordsAreWrittenToJsonAndReadBack()
        {
            // The Id is 2^53 + 1, which a double cannot hold exactly, so the round trip checks the
            // long is kept to the last digit. The name checks quotes and non-ASCII letters, and
            // ResetAt is a long above the int range.
            var record = new TreeRecord { Id = 9007199254740993L, Name = "Ása \"the\" Bold", Host = "Midgard", Level = 12, Deeds = 3, Resets = 2, ResetAt = 638000000000000000L, Start = "lore", Moved = 1, FreeMoves = 1 };
            record.Nodes.AddRange(new[] { "lore1", "lore2" });
            record.TakenAt["lore1"] = 5;
            record.Sources["kills"] = 7;
            record.MidgardBosses.Add("eikthyr");
            record.OldBuild.Add("ring0");

            var back = new Dictionary<long, TreeRecord>();
            // Parse fills the dictionary by Id and returns how many records it read, here one.
            Assert.Equal(1, TreeRecords.Parse(TreeRecords.ToJson(new[] { record }, 1), back));
            TreeRecord read = back[record.Id];
            Assert.Equal(record.Name, read.Name);
            // Boxed values are compared, so each literal's type has to match its field's type.
            // ResetAt has to be a long literal.
            Assert.Equal(new object[] { 12, 3, 2, 638000000000000000L, "lore", 1, 1 }, new object[] { read.Level, read.Deeds, read.Resets, read.ResetAt, read.Start, read.Moved, read.FreeMoves });
            Assert.Equal(record.Nodes, read.Nodes);
            Assert.Equal(5, read.TakenAt["lore1"]);
            Assert.Equal(7, read.Sources["kills"]);
            Assert.Contains("eikthyr", read.MidgardBosses);
            Assert.Equal(record.OldBuild, read.OldBuild);
        }

        [Fact]
        public void ALeftoverFileRaisesLevelAndDeedsWithoutTouchingNodes()
        {
            var kept = new TreeRecord { Id = 7, Name = "Kept", Level = 3, Deeds = 1 };
            kept.Nodes.Add("ring0");
            // The same player, with a higher level and deeds, different nodes and a boss in the
            // leftover file.
            var left = new TreeRecord { Id = 7, Name = "Kept", Level = 9, Deeds = 4 };
            left.Nodes.AddRange(new[] { "ring1", "ring2" });
            left.MidgardBosses.Add("bonemass");
            // A player found only in the leftover file.
            var other = new TreeRecord { Id = 8, Name = "Other", Level = 2 };
            other.Nodes.Add("ring3");
            // A world whose records are not read yet.
            string world = "Left" + _worldName;
            ZNet.SetServer(true, false, false, world, "", new World(world, "seed"));
            Directory.CreateDirectory(World.GetWorldSavePath());
            // The main records file holds only the kept record.
            System.IO.File.WriteAllText(TreeKeeper.FilePath(world), TreeRecords.ToJson(new[] { kept }, 1));
            // The leftover file sits beside it, named after the world with .tree.old.json.
            System.IO.File.WriteAllText(Path.Combine(World.GetWorldSavePath(), world + ".tree.old.json"), TreeRecords.ToJson(new[] { left, other }, 1));

            Dictionary<long, TreeRecord> records = TreeKeeper.Records();
            // Level and deeds take the leftover's larger values: 3 becomes 9, and 1 becomes 4.
            Assert.Equal(9, records[7].Level);
            Assert.Equal(4, records[7].Deeds);
            // Nodes stay as the main file had them, and bosses are merged in.
            Assert.Equal(new[] { "ring0" }, records[7].Nodes);
            Assert.Contains("bonemass", records[7].MidgardBosses);
            // A player found only in the leftover is added with its level but with no nodes.
            Assert.Equal(2, records[8].Level);
            Assert.Empty(records[8].Nodes);
        }

        /// <summary>
        /// Gives the test peer a fixed host name.
        /// </summary>
        sealed class Socket : ISocket { public string GetHostName() => "76561198000000042"; }

        [Fact]
        public void TheServerSwitchesATownForTheHostButNotForAPlayerWhoIsNoAdmin()
        {
            // Adds peer 42, which is not the host.
            ZNet.instance.AddPeer(new ZNetPeer { m_uid = 42, m_socket = new Socket() });
            // The peer asks first and the host second. The off key is not cleared between rounds,
            // so the opposite order would show it already set when the peer is checked.
            foreach (long sender in new[] { 42L, ZNet.instance.GetUID() })
            {
                // The package holds the request kind, the town, the sender, a name and a zero.
                var package = new ZPackage();
                package.Write("switch");
                package.Write("might1");
                package.Write(sender);
                package.Write("Asker");
                package.Write(0);
                // Calls the routed handler directly, as if the call had come from that sender.
                ZRoutedRpc.instance.HandleRoutedRPC(sender, TreeKeeper.AskRpc, package);
                // The switch takes effect only when the sender is not peer 42.
                Assert.Equal(sender != 42L, TreeRules.WorldKey(GreatTree.OffKey + "might1"));
            }
        }

        [Fact]
        public void ARespecGivesBackTheDifference()
        {
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            foreach (string id in new[] { "ring0", "ring1", "ring4" }) GreatTree.SendTake(id);
            // With the boss's points, three points are left after the three takes.
            Assert.Equal(3, GreatTree.Available);

            // Moved to the Warband, whose start joins ring1: ring0 follows it back, ring4 is too far.
            GreatTree.SendStart("might");
            // Changing start empties the build and keeps the old one aside.
            Assert.Empty(GreatTree.Held);
            Assert.Equal(new[] { "ring0", "ring1", "ring4" }, GreatTree.OldBuild);
            // Accepting the move rebuilds from the new start: ring1 first, then ring0.
            GreatTree.SendMoved(true);
            Assert.Equal(new[] { "ring1", "ring0" }, GreatTree.Held);
            // One more point is free than before the move, and the old build is emptied.
            Assert.Equal(4, GreatTree.Available);
            Assert.Empty(GreatTree.OldBuild);
        }
    }
}
