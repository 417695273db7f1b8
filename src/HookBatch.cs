/*
 * Times the patching of the hook classes as one batch and says how it went in one line. Harmony
 * patches each class as it is taken, so a class that fails shows at once, where the caller reports
 * it; none is left to fail later when the batch finishes.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace CysaRa
{
    internal static class HookBatch
    {
        private static int _classes;
        private static double _ms;
        private static string _id = "";

        internal sealed class Session : IDisposable
        {
            private readonly long _started = Stopwatch.GetTimestamp();
            private bool _finished;

            internal void Finish()
            {
                if (_finished) return;
                _finished = true;
                _ms = (Stopwatch.GetTimestamp() - _started) * 1000.0 / Stopwatch.Frequency;
            }

            public void Dispose()
            {
                Finish();
            }
        }

        /// Starts a batch for the Harmony id. brokeWhenBuilt is for a class that fails after it was
        /// taken; with each class patched as it is taken, that never happens here.
        internal static Session Begin(string harmonyId, Action<Type, Exception> brokeWhenBuilt)
        {
            _id = harmonyId ?? "";
            _classes = 0;
            _ms = 0;
            return new Session();
        }

        /// A hook class taken into the batch.
        internal static void Class(Type type)
        {
            _classes++;
        }

        internal static string Line()
        {
            return "CysaRa QoL hooks (" + _id + "): " + _classes + " class(es) taken in "
                + Math.Round(_ms).ToString(CultureInfo.InvariantCulture) + " ms.";
        }
    }
}
