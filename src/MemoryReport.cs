/*
 * Measures the game's memory: Take reads the committed memory of the process, Start notes it when
 * the plug-in starts, and Later keeps what a part cost when it loaded after the start, so the
 * status report can say where the memory went.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace CysaRa
{
    internal static class MemoryReport
    {
        /// The process's memory at one moment, in bytes.
        internal struct Snap
        {
            internal long Commit;
            internal long Heap;
        }

        private static Snap _atStart;
        private static readonly List<KeyValuePair<string, long>> LaterParts = new List<KeyValuePair<string, long>>();

        internal static Snap Take()
        {
            long commit = 0;
            try
            {
                using (Process self = Process.GetCurrentProcess()) commit = self.PrivateMemorySize64;
            }
            catch (Exception) { }
            return new Snap { Commit = commit, Heap = GC.GetTotalMemory(false) };
        }

        internal static void Start()
        {
            _atStart = Take();
            LaterParts.Clear();
        }

        /// A part that loaded after the start and what it added to the committed memory.
        internal static void Later(string part, long bytes)
        {
            LaterParts.Add(new KeyValuePair<string, long>(part, bytes));
        }

        /// Bytes as megabytes with one decimal.
        internal static string Mb(long bytes)
        {
            return (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// The memory since the start, and each part that loaded later.
        internal static string Line()
        {
            Snap now = Take();
            string line = "Memory: " + Mb(now.Commit) + " MB committed, " + Mb(now.Commit - _atStart.Commit)
                + " MB more than when CysaRa QoL started; managed heap " + Mb(now.Heap) + " MB.";
            foreach (KeyValuePair<string, long> part in LaterParts)
                line += " " + part.Key + " loaded later with " + Mb(part.Value) + " MB.";
            return line;
        }
    }
}
