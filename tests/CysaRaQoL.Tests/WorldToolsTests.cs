/*
 * Drives the world tools end to end by starting the game program through GameRun.Start with a
 * settings text and a list of console commands, then checking its printed output and the backup
 * files it leaves under the run's root. Between cuts the output into stretches so that each count
 * can be tied to the step before it. The last test calls WorldTools.Look directly with hand-made
 * counts to check the runaway watch's rule in-process.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CysaRa.Content;
using Xunit;

namespace CysaRa.Tests
{
    /// The world tools: the cysara world command through the game program's console, then
    /// the runaway watch's rule in-process.
    public class WorldToolsTests
    {
        /// <summary>
        /// Settings text that turns World tools on; tests without it expect the world command to
        /// refuse.
        /// </summary>
        const string On = "[6 - World]\nWorld tools = true\n";

        /// The text between two lines of the output, so a count can be read after a given step.
        static string Between(string output, string from, string to)
        {
            // The result starts at the first match of from and includes it, but stops before to.
            int start = output.IndexOf(from);
            // The failure message carries the whole output so a missing line can be seen.
            Assert.True(start >= 0, "missing: " + from + "\n" + output);
            // To is searched only after from, and if it never comes the stretch runs to the end of
            // the output.
            int end = output.IndexOf(to, start + from.Length);
            return output.Substring(start, (end < 0 ? output.Length : end) - start);
        }

        [Fact]
        public void TheWorldCommandCountsWhatIsAroundOnlyWithWorldToolsOn()
        {
            Assert.Contains("  Boar: 3", GameRun.Start(On, "spawn Boar 3", "cysara world count").Output);
            Assert.Contains("World tools is off. Turn it on in the settings first.", GameRun.Start(null, "cysara world count").Output);
        }

        [Fact]
        public void RemoveShowsFirstConfirmBacksUpUndoPutsBackAndPlayerBuildsStay()
        {
            // Each count, confirm and undo is checked against the stretch of output that follows
            // it, so the order of these commands matters.
            var run = GameRun.Start("[1 - Quality of Life]\nAdmin building tools = true\n" + On, "spawn Boar 3 2", "spawn Hammer 1 1 e", "spawn Wood 20 1 p", "wait 1",
                "place piece_workbench", "place woodwall", "spawn woodwall", "cysara world remove Boar 20", "cysara world count", "cysara world confirm",
                "cysara world count", "cysara world undo", "printcreatures", "cysara world count", "cysara world remove woodwall", "terrain raise 6 3",
                "cysara world reset", "cysara world confirm", "cysara world count zone", "goto 0 5", "cysara world reset builds", "cysara world confirm",
                "cysara world count zone", "goto 0 5");
            string o = run.Output;
            Assert.Contains("remove takes away 3 Boar within 20 m.", o);
            // The count made between the preview and the confirm still shows 3 boars, so remove
            // takes nothing away until confirm.
            Assert.Contains("  Boar: 3", Between(o, "remove takes away 3 Boar", "is saved, with a backup at"));
            // Between the confirm and the undo the boars are gone.
            Assert.DoesNotContain("Boar:", Between(o, "Took away 3 thing(s).", "Put back 3 thing(s)."));
            Assert.Contains("  Boar: 3", Between(o, "Put back 3 thing(s).", "remove takes away"));
            // Each comes back as it was: the boars at their level.
            Assert.Equal(3, Regex.Matches(Between(o, "Put back 3 thing(s).", "remove takes away"), "Boar level 2").Count);
            // The piece spawned goes, the one placed stays: as a remove would, and through a reset;
            // so does the raised ground, which only a reset with builds takes.
            Assert.Contains("remove takes away 1 woodwall within 32 m. 1 more are kept", o);
            string afterReset = Between(o, "Zone (0, 0) is made anew", "reset takes away");
            Assert.Contains("  woodwall: 1", afterReset);
            Assert.DoesNotContain("Boar", afterReset);
            Assert.Contains("Moved to (0, 35, 5)", afterReset);
            Assert.DoesNotContain("woodwall", o.Substring(o.LastIndexOf("Zone (0, 0) is made anew")));
            Assert.Contains("Moved to (0, 34, 5)", o.Substring(o.LastIndexOf("Zone (0, 0) is made anew")));
            // Confirming writes a backup of the world into worlds/qol-backups, named with the
            // world name and a date and time stamp.
            var copies = Directory.GetFiles(Path.Combine(run.Root, "worlds", "qol-backups")).Select(Path.GetFileName).ToArray();
            Assert.Contains(copies, n => Regex.IsMatch(n, @"^Midgard-\d{8}-\d{6}\.db$"));
        }

        [Fact]
        public void TheWatchTellsOfARunawayAndFixTakesTheNewCopiesAwayWithWorldToolsOff()
        {
            var run = GameRun.Start("[6 - World]\nRunaway objects watch = true\nRunaway objects limit = 50\n",
                "wait 121", "spawn Greydwarf 60", "wait 11", "cysara world count", "cysara world fix", "cysara world confirm", "cysara world undo");
            // The 60 greydwarfs are spawned after 121 s and the watch reports them about 11 s
            // later, so the reported span is in the teens of seconds.
            Assert.Matches(@"Runaway objects: Greydwarf in zone \(0, 0\) grew from 0 to 60 in 1\d s", run.Output);
            // The watch and fix work even though World tools is off.
            Assert.Contains("World tools is off.", run.Output);
            Assert.Contains("fix takes away the 60 newest Greydwarf in zone (0, 0), keeping 0 as there were before.", run.Output);
            Assert.Contains("Took away 60 thing(s).", run.Output);
            Assert.Contains("Put back 60 thing(s).", run.Output);
        }

        [Fact]
        public void TheWatchLeavesANewZoneAloneAndWeighsOnlyTheLastMinute()
        {
            var zone = new Vector2s(300, 300);
            var found = new List<WorldTools.Runaway>();
            // Thing 1 jumps by 500 while the zone is new, then by 190 at once; thing 2 gains 8 every 10 s.
            for (int t = 0; t <= 300; t += 10)
                found.AddRange(WorldTools.Look(zone, t, new Dictionary<int, int> { { 1, t == 0 ? 0 : t < 130 ? 500 : 560 + t }, { 2, t * 8 / 10 } }, 50));
            var runaway = Assert.Single(found);
            Assert.Equal((1, 500, 690), (runaway.Prefab, runaway.Before, runaway.Now));
            Assert.Equal(10f, runaway.Seconds);
            // Takes the runaway back out of the shared WorldTools.Alerts so it does not carry into
            // other tests.
            WorldTools.Alerts.Remove(runaway);
        }
    }
}
