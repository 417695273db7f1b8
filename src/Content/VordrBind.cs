/*
 * Lets Vordr's own skinned parts wear the abomination's skeleton. Retarget points each part under
 * his body at the skeleton's bones of the same names, moves it up beside the skeleton and names it
 * with Tag; it refuses, changing nothing, when his body has no skinned parts or a bone is missing.
 * Weights tells how many tagged parts ride how many bones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class VordrBind
    {
        internal const string Tag = "MP_Vordr_";

        internal static bool Retarget(GameObject vordr, GameObject body, out string reason)
        {
            SkinnedMeshRenderer[] parts = body.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (parts.Length == 0)
            {
                reason = "his body has no skinned parts";
                return false;
            }
            // The skeleton: every transform of his that is not part of his own body.
            var bones = new Dictionary<string, Transform>();
            foreach (Transform t in vordr.GetComponentsInChildren<Transform>(true))
                if (!t.IsChildOf(body.transform) && !bones.ContainsKey(t.name)) bones[t.name] = t;
            var mapped = new Transform[parts.Length][];
            int count = 0;
            for (int p = 0; p < parts.Length; p++)
            {
                Transform[] own = parts[p].bones;
                mapped[p] = new Transform[own.Length];
                for (int i = 0; i < own.Length; i++)
                {
                    if (own[i] == null) continue;
                    Transform found;
                    if (!bones.TryGetValue(own[i].name, out found))
                    {
                        reason = "the skeleton has no bone " + own[i].name + " for " + parts[p].gameObject.name;
                        return false;
                    }
                    mapped[p][i] = found;
                    count++;
                }
            }
            for (int p = 0; p < parts.Length; p++)
            {
                Transform root = parts[p].rootBone;
                Transform found;
                parts[p].bones = mapped[p];
                if (root != null && bones.TryGetValue(root.name, out found)) parts[p].rootBone = found;
                parts[p].transform.SetParent(vordr.transform, false);
                parts[p].gameObject.name = Tag + parts[p].gameObject.name;
            }
            reason = parts.Length + " part(s) on " + count + " bone link(s)";
            return true;
        }

        internal static string Weights(GameObject vordr)
        {
            int parts = 0;
            var bones = new HashSet<Transform>();
            foreach (SkinnedMeshRenderer part in vordr.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (!part.gameObject.name.StartsWith(Tag, System.StringComparison.Ordinal)) continue;
                parts++;
                foreach (Transform bone in part.bones)
                    if (bone != null) bones.Add(bone);
            }
            return parts + " part(s) ride " + bones.Count + " of the abomination's bone(s).";
        }
    }
}
