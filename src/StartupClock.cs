/*
 * Times startup in two ways. Mark measures the time between named phases for a one-line summary.
 * Hook records how long each type took to patch and how many methods it hooked. SayHooks logs
 * totals and the 40 slowest hooked types, then writes every record to a tab-separated file. The
 * state lives in static lists that only Reset clears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;

namespace CysaRa
{
    internal static class StartupClock
    {
        /// <summary>
        /// Set when the class is first used, so the first Mark measures from then unless Reset has
        /// run.
        /// </summary>
        private static long _last = Stopwatch.GetTimestamp();
        private static readonly List<KeyValuePair<string, double>> Marks = new List<KeyValuePair<string, double>>();

        private static double Ms(long ticks)
        {
            // Converts a tick difference to milliseconds. At a Frequency of 10,000,000, a
            // difference of 25,000,000 ticks gives 2500 ms.
            return ticks * 1000.0 / Stopwatch.Frequency;
        }

        internal static void Reset()
        {
            _last = Stopwatch.GetTimestamp();
            Marks.Clear();
        }

        internal static void Mark(string name)
        {
            long now = Stopwatch.GetTimestamp();
            // Each entry holds only the time since the previous Mark or Reset, not the time since
            // start.
            Marks.Add(new KeyValuePair<string, double>(name, Ms(now - _last)));
            _last = now;
        }

        internal static string Line()
        {
            return "CysaRa start phases in ms: " + string.Join(", ", Marks.Select(m => m.Key + " "
                + Math.Round(m.Value).ToString(CultureInfo.InvariantCulture)).ToArray()) + ".";
        }

        private sealed class HookTime
        {
            internal Type Type;
            internal double Ms;
            internal int Methods;
        }

        private static readonly List<HookTime> Hooks = new List<HookTime>();

        internal static long Now()
        {
            return Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// started should be a value taken from Now before the work. methods is 0 or less when the
        /// type hooked nothing, which puts its time in the "other" total.
        /// </summary>
        internal static void Hook(Type type, long started, int methods)
        {
            Hooks.Add(new HookTime { Type = type, Ms = Ms(Stopwatch.GetTimestamp() - started), Methods = methods });
        }

        internal static void SayHooks()
        {
            try
            {
                var hooked = Hooks.Where(h => h.Methods > 0).ToList();
                double hookedMs = hooked.Sum(h => h.Ms);
                // Types that hooked nothing are summed separately, so their time stays out of the
                // hooked total and the slowest list.
                double otherMs = Hooks.Where(h => h.Methods <= 0).Sum(h => h.Ms);
                Plugin.Log.LogInfo("CysaRa hook times: " + Hooks.Count + " type(s) looked at, "
                    + hooked.Count + " of them hooked " + hooked.Sum(h => h.Methods) + " method(s) in "
                    + Math.Round(hookedMs).ToString(CultureInfo.InvariantCulture) + " ms, the other types took "
                    + Math.Round(otherMs).ToString(CultureInfo.InvariantCulture) + " ms. Slowest: "
                    + string.Join(", ", hooked.OrderByDescending(h => h.Ms).Take(40)
                        .Select(h => h.Type.FullName + " "
                            + Math.Round(h.Ms).ToString(CultureInfo.InvariantCulture) + " ms/" + h.Methods).ToArray()) + ".");
                var all = new StringBuilder();
                all.AppendLine("type\tms\tmethods");
                foreach (var h in Hooks.OrderByDescending(x => x.Ms))
                    all.AppendLine(h.Type.FullName + "\t" + h.Ms.ToString("0.00", CultureInfo.InvariantCulture) + "\t" + h.Methods.ToString(CultureInfo.InvariantCulture));
                // The file in the BepInEx root is overwritten on each call, and every type is
                // listed slowest first with two decimals. Any failure, including in the log line
                // above, becomes a warning instead of an exception.
                File.WriteAllText(Path.Combine(Paths.BepInExRootPath, "mp-hooktimes.tsv"), all.ToString());
            }
            catch (Exception e) { Plugin.Log.LogWarning("hook times: " + e.Message); }
        }
    }
}
