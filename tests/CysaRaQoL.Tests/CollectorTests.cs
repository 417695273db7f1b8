/*
 * Checks the tar, feather and guck collectors in two ways. Live keeps one game process running so
 * a test can type console lines, rewrite the settings file mid-play and read each answer. The last
 * test instead drives Collectors in-process, using Beehive objects and one-second engine frames.
 * Type ends each batch with an unknown mark command and waits for the game to refuse it, so the
 * text it returns belongs to that batch alone. Edit reads the file as it is now on disk, so edits
 * build on one another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CysaRa.Content;
using UnityEngine;
using Xunit;
using static CysaRa.Tests.SurvivalTests;

namespace CysaRa.Tests
{
    /// The collectors: they follow their switches in play, gather only beside what they
    /// gather from, and stop when it is gone.
    public class CollectorTests
    {
        /// <summary>
        /// {0} is the tar switch; each unit takes half a minute and a collector holds up to 100.
        /// </summary>
        const string Tar = "[5 - Production]\nTar collector = {0}\nTar collector minutes = 0.5\nCollector capacity = 100\n";

        [Fact]
        public void TheHammerOffersTheTarCollectorAsTheFileEditedInPlayAndTheServerSay()
        {
            var run = GameRun.Prepare(string.Format(Tar, "false"));
            using (var game = new Live(run))
            {
                Assert.DoesNotContain("MP_TarCollector", game.Type("spawn Hammer 1 1 e", "wait 0.1", "pieces"));
                game.Edit("Tar collector = false", "Tar collector = true");
                // The wait gives the game time to pick up the edited file before the menu is
                // listed.
                Assert.Contains("MP_TarCollector", game.Type("wait 1", "pieces"));
                game.Edit("Tar collector = true", "Tar collector = false");
                Assert.DoesNotContain("MP_TarCollector", game.Type("wait 1", "pieces"));
                // As a client, the server's value decides, with the hammer still in hand.
                Assert.Contains("MP_TarCollector", game.Type("join", "fromserver CysaRaQoL_Settings " +
                    StartTests.ServerPackage("5 - Production/Tar collector", "true"), "wait 1", "pieces"));
            }
        }

        [Fact]
        public void ATarCollectorFillsBesideATarPitOnlyAndStopsWhenSwitchedOff()
        {
            var run = GameRun.Prepare(string.Format(Tar, "true"));
            using (var game = new Live(run))
            {
                game.Type("spawn Hammer 1 1 e", "spawn MP_TarCollector");
                // Groups 1 and 2 take the pit's x and z; y is skipped.
                Match pit = Regex.Match(game.Type("find TarPit1"), @"TarPit1 at \((-?\d+), -?\d+, (-?\d+)\)");
                // Three units along x from the pit, at the same z: a pit at (120, 8, -40) gives
                // "goto 123 -40".
                string near = "goto " + (int.Parse(pit.Groups[1].Value) + 3) + " " + pit.Groups[2].Value;
                Assert.Matches(@"Tar collector \( Tar x \d+ \)", game.Type(near, "spawn MP_TarCollector", "wait 5", "look"));
                Assert.Contains("Tar collector ( Empty )", game.Type("goto 0 5", "look"));

                game.Edit("Tar collector = true", "Tar collector = false");
                Assert.DoesNotContain("MP_TarCollector", game.Type("wait 1", "pieces"));
                // The count is taken after switching off, and the " )" after it below stops a
                // larger count with the same leading digits, such as Tar x 12 against Tar x 1,
                // from matching.
                string before = Regex.Match(game.Type(near, "look"), @"Tar x \d+").Value;
                Assert.StartsWith("Tar x", before);
                Assert.Contains(before + " )", game.Type("wait 5", "look"));
            }
        }

        [Fact]
        public void CollectorsStopWhenTheirPitTreeOrSackIsGoneAndFeathersComeFasterInSpring()
        {
            // The hives get a ZNetView, so a ZDOMan is made if no earlier test made one.
            if (ZDOMan.instance == null) new ZDOMan(1L);
            var at = new Vector3(600f, 30f, -700f);
            Collectors.TarOn = Setting(true);
            Collectors.FeatherOn = Setting(true);
            Collectors.GuckOn = Setting(true);
            // One setting object serves all three minute values.
            Collectors.TarMinutes = Collectors.FeatherMinutes = Collectors.GuckMinutes = Setting(0.5f);
            Collectors.Capacity = Setting(100);
            Seasons.Enabled = Setting(true);
            Collectors.Init();
            GameObject pit = Thing<BoxCollider>("TarPit1", at);
            GameObject tree = Thing<CapsuleCollider>("Beech1", at + new Vector3(0f, 0f, 40f));
            tree.AddComponent<TreeBase>();
            GameObject sack = Thing<SphereCollider>("GuckSack", at + new Vector3(40f, 4f, 0f));
            Beehive tar = Hive("MP_TarCollector", at + new Vector3(6f, 0f, 0f));
            // Thirty units on the far side of the pit, against 6 for the tar hive that must fill.
            Beehive far = Hive("MP_TarCollector", at + new Vector3(-30f, 0f, 0f));
            // Half a unit from the tree's position and 2 up.
            Beehive feather = Hive("MP_FeatherCollector", tree.transform.position + new Vector3(0.5f, 2f, 0f));
            // Ten units short of the sack along x and 4 lower.
            Beehive guck = Hive("MP_GuckCollector", at + new Vector3(30f, 0f, 0f));
            Hooked(typeof(CollectorPatches), () =>
            {
                Seconds(3);
                Assert.True(tar.GetHoneyLevel() > 0 && feather.GetHoneyLevel() > 0 && guck.GetHoneyLevel() > 0);
                Assert.Equal(0, far.GetHoneyLevel());
                // Seasons on, the world's first day is spring: a feather takes half a tar's time.
                Assert.Equal(tar.m_secPerUnit / 2f, feather.m_secPerUnit, 3);

                UnityEngine.Object.DestroyImmediate(pit);
                UnityEngine.Object.DestroyImmediate(tree);
                UnityEngine.Object.DestroyImmediate(sack);
                // Levels right after the pit, tree and sack are gone; three more seconds must
                // leave all three unchanged.
                int[] levels = { tar.GetHoneyLevel(), feather.GetHoneyLevel(), guck.GetHoneyLevel() };
                Seconds(3);
                Assert.Equal(levels, new[] { tar.GetHoneyLevel(), feather.GetHoneyLevel(), guck.GetHoneyLevel() });
            });
            // Seasons.Enabled is static and is cleared for later tests; the hives are destroyed
            // here by hand, as this class keeps no list of what it made.
            Seasons.Enabled = null;
            foreach (Beehive hive in new[] { tar, far, feather, guck }) UnityEngine.Object.DestroyImmediate(hive.gameObject);
        }

        static GameObject Thing<T>(string name, Vector3 at) where T : Collider
        {
            var go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<T>();
            return go;
        }

        static Beehive Hive(string name, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<ZNetView>();
            return go.AddComponent<Beehive>();
        }

        static void Seconds(int count)
        {
            // Each frame is one second of game time, so count is in seconds.
            for (int i = 0; i < count; i++) EngineLoop.Frame(1f);
        }

        /// The game program, running while the test types lines into it and edits its settings file.
        sealed class Live : IDisposable
        {
            readonly GameRun _run;
            readonly Process _game;
            readonly StringBuilder _output = new StringBuilder();
            /// <summary>
            /// Numbers the marks, so each Type waits for its own mark and not an earlier one.
            /// </summary>
            int _marks;

            public Live(GameRun run)
            {
                _run = run;
                // Launched the same way as GameRun.Play, but left running; output and error both
                // collect in _output under a lock, because the read callbacks run on other
                // threads.
                _game = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(run.Root, "valheim.exe") + "\"")
                {
                    WorkingDirectory = run.Root,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                });
                _game.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
                _game.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
                _game.BeginOutputReadLine();
                _game.BeginErrorReadLine();
                // Returns once the game prints its ready line, or throws after 60 s.
                Until(" is ready", 0);
            }

            /// Types the lines and gives what they printed.
            public string Type(params string[] lines)
            {
                int from;
                // The offset is taken before writing, so only text printed after these lines can
                // end the wait.
                lock (_output) from = _output.Length;
                string mark = "mark" + ++_marks;
                foreach (string line in lines) _game.StandardInput.WriteLine(line);
                _game.StandardInput.WriteLine(mark);
                // The mark goes after the lines, so its refusal should come after their answers.
                Until("'" + mark + "' is not a recognized command", from);
                lock (_output) return _output.ToString().Substring(from);
            }

            /// Edits the settings file on disk, a second apart from the writes before and after.
            public void Edit(string from, string to)
            {
                Thread.Sleep(1100);
                // Cfg reads the file as it is now on disk, so this replaces text in the latest
                // version; if from is absent, the file is written unchanged.
                File.WriteAllText(_run.ConfigPath, _run.Cfg.Replace(from, to));
                Thread.Sleep(1100);
            }

            void Until(string text, int from)
            {
                var waited = Stopwatch.StartNew();
                while (true)
                {
                    // The search starts at the offset and compares ordinally, so text printed
                    // before the call cannot end the wait.
                    lock (_output) if (_output.ToString().IndexOf(text, from, StringComparison.Ordinal) >= 0) return;
                    // The whole output goes into the exception to show where the game stopped.
                    if (waited.Elapsed.TotalSeconds > 60) throw new TimeoutException("the game did not print " + text + ":\n" + _output);
                    Thread.Sleep(50);
                }
            }

            public void Dispose()
            {
                // quit asks the game to end; if it has not exited within 60 s, it is killed.
                _game.StandardInput.WriteLine("quit");
                _game.StandardInput.Close();
                if (!_game.WaitForExit(60000)) _game.Kill();
                _game.Dispose();
            }
        }
    }
}
