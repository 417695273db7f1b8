/*
 * Marks the drops rolled while something is gathered: a tree, a log or a rock hit and broken. A
 * prefix sets the mark for the hit and a finalizer clears it, even when the hit throws, on the
 * thread that rolls the drops. Scale multiplies a drop count by a factor, the part after the point
 * as a chance of one more.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Patches
{
    [HarmonyPatch]
    internal static class GatheringPatches
    {
        [ThreadStatic]
        private static bool _gathering;

        // True while the drops of a gathered tree, log or rock are rolled.
        internal static bool Gathering { get { return _gathering; } }

        // The count times the factor: 1 at 2.5 gives 2, and one more half the time.
        internal static int Scale(int amount, float factor)
        {
            if (amount <= 0 || factor <= 0f) return 0;
            float scaled = amount * factor;
            int whole = Mathf.FloorToInt(scaled);
            return whole + (UnityEngine.Random.value < scaled - whole ? 1 : 0);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static void TreeBaseIn()
        {
            _gathering = true;
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static Exception TreeBaseOut(Exception __exception)
        {
            _gathering = false;
            return __exception;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(TreeLog), "RPC_Damage")]
        private static void TreeLogIn()
        {
            _gathering = true;
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(TreeLog), "RPC_Damage")]
        private static Exception TreeLogOut(Exception __exception)
        {
            _gathering = false;
            return __exception;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        private static void DestructibleIn()
        {
            _gathering = true;
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        private static Exception DestructibleOut(Exception __exception)
        {
            _gathering = false;
            return __exception;
        }
    }
}
