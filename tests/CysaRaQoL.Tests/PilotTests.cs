/*
 * Runs the in-game check suites two ways and looks at what they record. The first test starts the
 * game program with the qoladdon suite chosen and reads the results file it writes. The second
 * builds a two-check suite in-process and steps it by hand. It shows that a failed expectation and
 * a thrown exception both land on the check, and that the next check still runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// The in-game check suites (TestPilot): a suite run from the game program's start, and what a
    /// failing check does to the suite.
    public class PilotTests
    {
        [Fact]
        public void RunsTheQolAddonSuiteFromTheGameAndWritesItsResults()
        {
            var run = GameRun.Prepare();
            // MP_PILOT is set only around Play and cleared in the finally, so a failing run still
            // leaves it unset for later tests.
            Environment.SetEnvironmentVariable("MP_PILOT", "qoladdon");
            try { run.Play("wait 150"); }
            finally { Environment.SetEnvironmentVariable("MP_PILOT", null); }
            // Single throws unless exactly one qoladdon-*.txt is in the results folder, so a
            // second results file also fails the test.
            var file = Directory.GetFiles(Path.Combine(run.Root, "BepInEx", "pilot", "results"), "qoladdon-*.txt").Single();
            var lines = File.ReadAllLines(file);
            Assert.Contains(lines, l => l.Contains("qoladdon | no content is registered | PASS") && l.Contains("MP_items_in_ObjectDB=0"));
            // Six check lines are expected. The closing line begins "Pilot: suite", so it is not
            // counted among them.
            Assert.Equal(6, lines.Count(l => l.StartsWith("Pilot: qoladdon | ")));
            Assert.Contains(lines, l => l.StartsWith("Pilot: suite qoladdon done: "));
        }

        static void Boom() { throw new InvalidOperationException("boom"); }

        [Fact]
        public void AFailingCheckIsRecordedAndTheSuiteGoesOn()
        {
            if (Plugin.Log == null) Plugin.Log = new ManualLogSource("tests");
            var pilot = new GameObject("pilot").AddComponent<TestPilot>();
            TestPilot.Check failed = null;
            var nextRan = false;
            IEnumerator Suite()
            {
                yield return pilot.Run("t", "fails", c =>
                {
                    failed = c;
                    c.Expect(false, "two is not three");
                    c.Put("after", "still checked");
                    Boom();
                });
                yield return pilot.Run("t", "next", c => { nextRan = true; });
            }
            // Steps the suite as the engine steps a coroutine: nested enumerators run inside it.
            var stack = new Stack<IEnumerator>();
            stack.Push(Suite());
            // Each pass moves the top enumerator. A yielded IEnumerator is pushed and runs to its
            // end before its parent resumes, and a finished one is popped.
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) stack.Pop();
                else if (stack.Peek().Current is IEnumerator inner) stack.Push(inner);
            }
            // The failed Expect comes first, then the exception as "threw", its type and message.
            // The Put after Expect still appears in Values, so Expect does not end the check.
            Assert.Equal(new[] { "two is not three", "threw InvalidOperationException: boom" }, failed.Failures);
            Assert.Equal("still checked", failed.Values["after"]);
            Assert.True(nextRan);
        }
    }
}
