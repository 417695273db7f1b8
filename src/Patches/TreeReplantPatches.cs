/*
 * Holds the tree replant settings, and makes felled trees follow Tree stumps: with No stump a
 * felled tree leaves no stump, and with Break in one hit any stump goes with one hit of a tool that
 * can cut it. Stumps are known by the stump prefabs the scene's trees name.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Patches
{
    [HarmonyPatch]
    internal static class TreeReplantPatches
    {
        internal static Synced<int> KeepClear;
        internal static Synced<string> Species;
        internal static Synced<bool> FollowSeasons;

        private const string OneHit = "Break in one hit";
        /// <summary>Damage that breaks any stump the hit can cut.</summary>
        private const float Breaks = 1000000f;

        private static ZNetScene _scanned;
        private static readonly HashSet<string> Stumps = new HashSet<string>(StringComparer.Ordinal);

        // A felled tree leaves no stump with No stump.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static void NoStump(TreeBase __instance)
        {
            if (Content.TreeStumps.NoStumps) __instance.m_stubPrefab = null;
        }

        // A stump goes with one cutting hit with Break in one hit.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        private static void OneHitStump(Destructible __instance, HitData hit)
        {
            if (hit == null || Content.TreeStumps.Mode == null || Content.TreeStumps.Mode.Value != OneHit) return;
            if (hit.m_damage.m_chop <= 0f || !IsStump(__instance.gameObject)) return;
            hit.m_damage.m_chop = Breaks;
        }

        /// <summary>
        /// Whether the object is one of the stumps the scene's trees leave.
        /// </summary>
        internal static bool IsStump(GameObject thing)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene != null && scene != _scanned)
            {
                _scanned = scene;
                Stumps.Clear();
                foreach (GameObject prefab in scene.m_prefabs)
                {
                    TreeBase tree = prefab != null ? prefab.GetComponent<TreeBase>() : null;
                    if (tree != null && tree.m_stubPrefab != null) Stumps.Add(tree.m_stubPrefab.name);
                }
            }
            return thing != null && Stumps.Contains(Utils.GetPrefabName(thing));
        }
    }
}
