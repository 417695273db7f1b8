/*
 * "Load only what you use": notes which of the add-on's hook classes patched, and which could not.
 * The hooks list already holds only what the add-on uses, so every listed class patches at the
 * start and none waits for a later tick. The legendary weapons' own looks are put on when they are
 * first needed rather than at the start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace CysaRa
{
    internal static class HookGate
    {
        private static Harmony _harmony;
        private static readonly Dictionary<Type, int> Made = new Dictionary<Type, int>();
        private static readonly HashSet<Type> Broken = new HashSet<Type>();

        /// The legendary weapons' looks wait until somebody is about to see them.
        internal static bool LegendsLater { get { return true; } }

        internal static void Begin(Harmony harmony)
        {
            _harmony = harmony;
            Made.Clear();
            Broken.Clear();
        }

        internal static bool SkipAtStart(Type type)
        {
            return false;
        }

        internal static void Patched(Type type, List<MethodInfo> made)
        {
            Made[type] = made?.Count ?? 0;
        }

        internal static void Failed(Type type)
        {
            Broken.Add(type);
        }

        /// A class whose patches failed when Harmony built them, after the class had been taken.
        internal static void FailedLater(Type type)
        {
            Made.Remove(type);
            Broken.Add(type);
        }

        internal static void Done()
        {
            int methods = 0;
            foreach (int count in Made.Values) methods += count;
            Plugin.Detail("Hooks: " + Made.Count + " class(es) patched " + methods + " method(s) under the Harmony id "
                + (_harmony?.Id ?? "none") + (Broken.Count > 0 ? "; " + Broken.Count + " could not patch." : "."));
        }

        /// Nothing waits to patch later in the add-on.
        internal static void Tick()
        {
        }
    }
}
