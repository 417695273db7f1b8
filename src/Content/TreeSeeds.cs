/*
 * Scales the seeds in tree drop lists and can guarantee that a felled tree drops its own seed. A
 * prefix and finalizer on TreeBase.RPC_Damage mark which tree is being hit on the current thread.
 * A postfix on DropTable.GetDropList first multiplies seed entries. Then, if the table is that
 * tree's destroy table, it appends the tree's seed when it is missing.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>More seeds from trees, and a guaranteed one from a felled tree.</summary>
    [HarmonyPatch]
    internal static class TreeSeeds
    {
        /// <summary>
        /// Names are matched by prefix in order and the first hit wins, so FirTree_big must stay
        /// before FirTree, which would also match it.
        /// </summary>
        private static readonly string[][] KindSeeds =
        {
            new[] { "SnowFirTree", "FirConeFrost" },
            new[] { "FirTree_big", "FirConeFrost" },
            new[] { "FirTree", "FirCone" },
            new[] { "Pinetree", "PineCone" },
            new[] { "Beech", "BeechSeeds" },
            new[] { "Birch", "BirchSeeds" },
            new[] { "Oak", "Acorn" }
        };

        /// <summary>The seeds a tree can drop.</summary>
        internal static readonly string[] Seeds = { "PineCone", "FirCone", "FirConeFrost", "BeechSeeds", "BirchSeeds", "Acorn" };

        /// <summary>
        /// A seed is recognised only by an exact object name match against Seeds.
        /// </summary>
        internal static bool IsSeed(GameObject item)
        {
            return item != null && Array.IndexOf(Seeds, item.name) >= 0;
        }

        internal static Synced<float> Multiplier;
        internal static float Factor
        {
            // Defaults to 1, leaving drops untouched, until the synced setting exists; otherwise
            // the value is clamped to 0..10.
            get { return Multiplier != null ? Mathf.Clamp(Multiplier.Value, 0f, 10f) : 1f; }
        }

        internal static Synced<bool> Always;
        internal static bool Guarantee
        {
            get { return Always != null && Always.Value; }
        }

        /// <summary>
        /// Prefers a seed already listed in the tree's destroy drops. Otherwise it maps the prefab
        /// name through KindSeeds and looks the seed up in the scene, giving null when nothing
        /// matches or no scene is loaded.
        /// </summary>
        internal static GameObject OwnSeed(TreeBase tree)
        {
            if (tree == null)
            {
                return null;
            }
            if (tree.m_dropWhenDestroyed != null && tree.m_dropWhenDestroyed.m_drops != null)
            {
                foreach (DropTable.DropData drop in tree.m_dropWhenDestroyed.m_drops)
                {
                    if (IsSeed(drop.m_item))
                    {
                        return drop.m_item;
                    }
                }
            }
            string name = Utils.GetPrefabName(tree.gameObject);
            string seed = null;
            foreach (string[] pair in KindSeeds)
            {
                if (seed == null && name.StartsWith(pair[0], StringComparison.OrdinalIgnoreCase))
                {
                    seed = pair[1];
                }
            }
            return seed != null && ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(seed) : null;
        }

        /// <summary>
        /// Kept per thread so a drop roll on another thread never sees this tree.
        /// </summary>
        [ThreadStatic]
        private static TreeBase _felling;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static void FellingIn(TreeBase __instance)
        {
            _felling = __instance;
        }

        /// <summary>
        /// A finalizer runs even when RPC_Damage throws, so the marker never outlives the call.
        /// Returning the exception unchanged leaves any error as it was.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        private static Exception FellingOut(Exception __exception)
        {
            _felling = null;
            return __exception;
        }

        /// <summary>
        /// The original list comes back untouched when there is nothing to do. Otherwise a new list
        /// holds each non-seed item once and each seed entry repeated Scale(1, factor) times, in
        /// the original order.
        /// </summary>
        internal static List<GameObject> Apply(List<GameObject> drops, float factor, bool gathering)
        {
            if (drops == null || !gathering || Mathf.Approximately(factor, 1f))
            {
                return drops;
            }
            bool any = false;
            foreach (GameObject item in drops)
            {
                if (IsSeed(item))
                {
                    any = true;
                    break;
                }
            }
            if (!any)
            {
                return drops;
            }
            List<GameObject> after = new List<GameObject>(drops.Count);
            foreach (GameObject item in drops)
            {
                if (!IsSeed(item))
                {
                    after.Add(item);
                    continue;
                }
                int copies = Patches.GatheringPatches.Scale(1, factor);
                for (int i = 0; i < copies; i++)
                {
                    after.Add(item);
                }
            }
            return after;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(DropTable), "GetDropList", new Type[0])]
        private static void SeedDrops(DropTable __instance, ref List<GameObject> __result)
        {
            if (__result == null)
            {
                return;
            }
            // Scaling runs before the guarantee, so the guaranteed seed is added once and not
            // multiplied.
            __result = Apply(__result, Factor, Patches.GatheringPatches.Gathering);
            if (!Guarantee || _felling == null || !ReferenceEquals(_felling.m_dropWhenDestroyed, __instance))
            {
                return;
            }
            GameObject own = OwnSeed(_felling);
            if (own == null)
            {
                return;
            }
            // If scaling or the table itself already produced this seed, nothing is added.
            foreach (GameObject item in __result)
            {
                if (item == own)
                {
                    return;
                }
            }
            __result.Add(own);
        }
    }
}
