/*
 * Runs the in-game check suites. Boot is called at the end of the plug-in's start: it lists the
 * suites and, when the MP_PILOT environment variable names one, puts a pilot in the scene that
 * waits for the local player and runs that suite in the world. Each check gets a Check to put its
 * values on and to say what it expected; a failed expectation marks the check failed and the check
 * goes on, a check that throws or runs out of time is failed, and the suite goes on to the next
 * check either way. Every check's result and values are written as one line into
 * BepInEx/pilot/results and into the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using CysaRa.Content;
using UnityEngine;

namespace CysaRa
{
    internal class TestPilot : MonoBehaviour
    {
        /// <summary>
        /// The suites by key, each a coroutine that runs its checks through Run.
        /// </summary>
        internal static readonly Dictionary<string, Func<TestPilot, IEnumerator>> Suites =
            new Dictionary<string, Func<TestPilot, IEnumerator>>(StringComparer.Ordinal);

        /// <summary>
        /// The pilot of the run going on, null when no run was asked for.
        /// </summary>
        internal static TestPilot Instance;

        /// <summary>
        /// Where the result lines go; pictures go in the shots folder beside it.
        /// </summary>
        internal string OutDir;

        /// <summary>
        /// The run's time stamp, in the names of what it writes.
        /// </summary>
        internal string Tag;

        private string _suite;
        private string _file;
        private int _passed, _failed, _skipped;

        // Frame times in milliseconds while a measurement runs.
        private List<double> _frames;
        private long _last;

        /// Lists the suites, and starts a check run when MP_PILOT names one.
        internal static void Boot()
        {
            PilotQolAddon.Register();
            PilotQolChests.Register();
            PilotQolSlots.Register();
            var asked = Environment.GetEnvironmentVariable("MP_PILOT");
            if (string.IsNullOrEmpty(asked) || Instance != null) return;
            var go = new GameObject("MP_TestPilot");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<TestPilot>();
            Instance._suite = asked.Trim();
        }

        private void Start()
        {
            StartCoroutine(Fly());
        }

        /// <summary>
        /// Waits for the world and the local player, runs the suite that was asked for and says
        /// how it went.
        /// </summary>
        private IEnumerator Fly()
        {
            while (Player.m_localPlayer == null || ZNetScene.instance == null || ObjectDB.instance == null)
            {
                yield return null;
            }
            // A moment for the world and the features to settle around the player.
            yield return new WaitForSeconds(2f);
            Tag = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            OutDir = Path.Combine(Path.Combine(Paths.BepInExRootPath, "pilot"), "results");
            Directory.CreateDirectory(OutDir);
            _file = Path.Combine(OutDir, _suite + "-" + Tag + ".txt");
            Func<TestPilot, IEnumerator> suite;
            if (!Suites.TryGetValue(_suite, out suite))
            {
                Write("Pilot: there is no suite " + _suite + "; the suites are " +
                      string.Join(", ", Suites.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray()) + ".");
                yield break;
            }
            Write("Pilot: suite " + _suite + " starts.");
            yield return suite(this);
            if (PilotTitleShots.Wanted)
            {
                yield return PilotTitleShots.Run(this);
            }
            Write("Pilot: suite " + _suite + " done: " + _passed + " passed, " + _failed + " failed, " +
                  _skipped + " skipped.");
        }

        private void Update()
        {
            if (_frames == null)
            {
                return;
            }
            var now = Stopwatch.GetTimestamp();
            _frames.Add((now - _last) * 1000.0 / Stopwatch.Frequency);
            _last = now;
        }

        /// <summary>
        /// Starts timing the frames.
        /// </summary>
        internal void StartMeasure()
        {
            _frames = new List<double>();
            _last = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Stops timing the frames and gives how many there were, their average, the slowest one
        /// in a hundred and the slowest, in milliseconds.
        /// </summary>
        internal Dictionary<string, string> StopMeasure()
        {
            var frames = _frames ?? new List<double>();
            _frames = null;
            var r = new Dictionary<string, string>();
            r["frames"] = frames.Count.ToString(CultureInfo.InvariantCulture);
            if (frames.Count == 0)
            {
                return r;
            }
            frames.Sort();
            r["frame_ms_avg"] = PilotKit.F((float)frames.Average());
            r["frame_ms_p99"] = PilotKit.F((float)frames[Math.Min(frames.Count - 1, (int)(frames.Count * 0.99))]);
            r["frame_ms_max"] = PilotKit.F((float)frames[frames.Count - 1]);
            return r;
        }

        /// <summary>
        /// A check that is done in one call.
        /// </summary>
        internal IEnumerator Run(string suite, string name, Action<Check> body, float most = 60f)
        {
            return Run(suite, name, c =>
            {
                body(c);
                return (IEnumerator)null;
            }, most);
        }

        /// <summary>
        /// A check that takes frames. Its coroutine is stepped here, so a throw or running past
        /// most seconds ends only this check: the coroutines it was in are disposed, which runs
        /// their finally blocks, and the check is failed.
        /// </summary>
        internal IEnumerator Run(string suite, string name, Func<Check, IEnumerator> body, float most = 60f)
        {
            var c = new Check();
            var start = Time.realtimeSinceStartup;
            var stack = new Stack<IEnumerator>();
            try
            {
                var first = body(c);
                if (first != null)
                {
                    stack.Push(first);
                }
            }
            catch (Exception e)
            {
                c.Fail("threw " + e.GetType().Name + ": " + e.Message);
            }
            while (stack.Count > 0)
            {
                if (Time.realtimeSinceStartup - start > most)
                {
                    c.Fail("not done after " + most + " s");
                    break;
                }
                var top = stack.Peek();
                object next;
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    next = top.Current;
                }
                catch (Exception e)
                {
                    stack.Pop();
                    c.Fail("threw " + e.GetType().Name + ": " + e.Message);
                    break;
                }
                if (next is IEnumerator inner)
                {
                    stack.Push(inner);
                    continue;
                }
                yield return next;
            }
            while (stack.Count > 0)
            {
                try
                {
                    (stack.Pop() as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    c.Fail("threw while cleaning up " + e.GetType().Name + ": " + e.Message);
                }
            }
            var result = c.Failures.Count > 0 ? "FAIL" : c.Skipped != null ? "SKIP" : "PASS";
            if (result == "FAIL") _failed++;
            else if (result == "SKIP") _skipped++;
            else _passed++;
            var why = c.Failures.Count > 0 ? string.Join("; ", c.Failures.ToArray()) : c.Skipped ?? "";
            if (c.Notes.Count > 0)
            {
                c.Values["notes"] = string.Join("; ", c.Notes.ToArray());
            }
            Line(suite, name, result, why, Time.realtimeSinceStartup - start, c.Values);
        }

        /// <summary>
        /// One result line: suite, check, result, seconds, why, and the values.
        /// </summary>
        internal void Line(string suite, string name, string result, string why, float seconds,
            Dictionary<string, string> values)
        {
            var pairs = values.Select(kv => kv.Key + "=" + kv.Value).ToArray();
            Write("Pilot: " + suite + " | " + name + " | " + result + " | " +
                  seconds.ToString("0.0", CultureInfo.InvariantCulture) + " s | " + why + " | " +
                  string.Join("; ", pairs));
        }

        private void Write(string line)
        {
            line = line.Replace("\r", "").Replace("\n", " / ");
            Plugin.Log.LogInfo(line);
            if (_file != null)
            {
                File.AppendAllText(_file, line + Environment.NewLine);
            }
        }

        /// <summary>
        /// The text cut to most characters, with how much was left out.
        /// </summary>
        internal static string Short(string text, int most)
        {
            if (text == null)
            {
                return "";
            }
            return text.Length <= most ? text : text.Substring(0, most) + "... (" + (text.Length - most) + " more)";
        }

        /// <summary>
        /// What one check saw and what it found wrong.
        /// </summary>
        internal class Check
        {
            internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            internal readonly List<string> Failures = new List<string>();
            internal readonly List<string> Notes = new List<string>();
            internal string Skipped;

            /// <summary>
            /// Records a value; a later value under the same name replaces it.
            /// </summary>
            internal void Put(string key, object value)
            {
                Values[key] = value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Fails the check with why when ok is false; the check goes on, and the answer is ok.
            /// </summary>
            internal bool Expect(bool ok, string why)
            {
                if (!ok)
                {
                    Failures.Add(why);
                }
                return ok;
            }

            internal void Fail(string why)
            {
                Failures.Add(why);
            }

            /// <summary>
            /// The check does not apply here; it counts as skipped unless something failed.
            /// </summary>
            internal void Skip(string why)
            {
                Skipped = why;
            }

            internal void Note(string text)
            {
                Notes.Add(text);
            }
        }
    }
}
