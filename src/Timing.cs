/*
 * Times the add-on's work while Detailed log is on. A tick or a step that takes TickSlowMs or more
 * is noted in the log, each at most once a minute. Parts are pieces of work that run many times a
 * frame: Begin and Add sum them over a frame, and EndFrame notes a part whose frame came out slow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;

namespace CysaRa
{
    internal static class Timing
    {
        /// A step this slow or slower is worth a line.
        internal const double TickSlowMs = 5.0;

        /// Garbage made by one tick that is worth a line, in bytes.
        private const long MadeMuch = 1024 * 1024;

        internal static bool Active { get; private set; }

        private static readonly List<string> PartNames = new List<string>();
        private static readonly List<double> PartMs = new List<double>();
        private static readonly Dictionary<string, float> NextNote = new Dictionary<string, float>(StringComparer.Ordinal);
        private static int _frames;

        /// Timing follows Detailed log.
        internal static void Refresh()
        {
            Active = Plugin.DetailedLog != null && Plugin.DetailedLog.Value;
        }

        internal static void Frame()
        {
            _frames++;
        }

        /// Notes the parts whose time over the frame that ended was slow, and starts them again.
        internal static void EndFrame()
        {
            for (int i = 0; i < PartMs.Count; i++)
            {
                if (PartMs[i] >= TickSlowMs) Note(PartNames[i], PartMs[i]);
                PartMs[i] = 0;
            }
        }

        internal static long Heap()
        {
            return GC.GetTotalMemory(false);
        }

        /// Milliseconds since a Stopwatch stamp.
        internal static double Since(long stamp)
        {
            return (Stopwatch.GetTimestamp() - stamp) * 1000.0 / Stopwatch.Frequency;
        }

        /// Notes a tick that left a lot of garbage behind since the heap size it started at.
        internal static void Made(string name, long heap)
        {
            long made = Heap() - heap;
            if (made < MadeMuch || !Due("made " + name)) return;
            Plugin.Log.LogInfo("Garbage: " + (name ?? "a tick") + " made " + MemoryReport.Mb(made)
                + " MB on frame " + _frames + ".");
        }

        /// True at most once a minute for the same thing.
        private static bool Due(string what)
        {
            float now = Time.realtimeSinceStartup;
            if (NextNote.TryGetValue(what, out float next) && now < next) return false;
            NextNote[what] = now + 60f;
            return true;
        }

        internal static void Note(string what, double ms)
        {
            if (!Due(what)) return;
            Plugin.Log.LogInfo("Slow: " + what + " took " + Math.Round(ms, 1).ToString(CultureInfo.InvariantCulture)
                + " ms on frame " + _frames + ".");
        }

        /// Notes a step begun at stamp when it came out slow.
        internal static void Check(long stamp, string what)
        {
            double ms = Since(stamp);
            if (ms >= TickSlowMs) Note(what, ms);
        }

        /// A part of the work that is summed over each frame; gives its number for Add.
        internal static int Part(string name)
        {
            PartNames.Add(name);
            PartMs.Add(0);
            return PartNames.Count - 1;
        }

        /// A stamp for Add, or 0 while timing is off.
        internal static long Begin()
        {
            return Active ? Stopwatch.GetTimestamp() : 0;
        }

        internal static void Add(int part, long started)
        {
            if (started == 0 || part < 0 || part >= PartMs.Count) return;
            PartMs[part] += Since(started);
        }
    }
}
