/*
 * Adds TreeStumps' hooks: with No stump a felled tree leaves no stump, and with Break in one hit
 * any stump goes with one hit of a tool that can cut it. Stumps are known by the stump prefabs the
 * scene's trees name.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static partial class TreeStumps
    {
        /// <summary>Damage that breaks any stump the hit can cut.</summary>
        private const float Breaks = 1000000f;

        // A felled tree leaves no stump with No stump.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static void NoStump(TreeBase __instance)
        {
            if (NoStumps) { __instance.m_stubPrefab = null; }
        }

        // A stump goes with one cutting hit with Break in one hit.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Destructible), "RPC_Damage")]
        private static void OneHitStump(Destructible __instance, HitData hit)
        {
            if (hit == null || Current != OneHit || hit.m_damage.m_chop <= 0f || !IsStump(__instance.gameObject)) { return; }
            hit.m_damage.m_chop = Breaks;
        }

        /// <summary>Whether the object is one of the stumps the scene's trees leave.</summary>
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
                    if (tree != null && tree.m_stubPrefab != null) { Stumps.Add(tree.m_stubPrefab.name); }
                }
            }
            return thing != null && Stumps.Contains(Utils.GetPrefabName(thing));
        }
    }
}
