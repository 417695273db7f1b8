/*
 * The halo shell of a legendary's model: a see-through copy of a skinned part, a little larger and
 * in the halo's colour, drawn over it. The higher the rarity step, the larger and stronger the
 * shell; step 0 or below draws none. Each shell made is added to the caller's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class RarityShell
    {
        internal static void Wrap(GameObject part, int step, Color tint, List<GameObject> rings)
        {
            SkinnedMeshRenderer skin = part != null ? part.GetComponent<SkinnedMeshRenderer>() : null;
            if (skin == null || skin.sharedMesh == null || step <= 0) return;
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null) return;
            var shell = new GameObject("MP_RarityShell");
            shell.transform.SetParent(part.transform, false);
            shell.transform.localScale = Vector3.one * (1f + 0.02f * step);
            SkinnedMeshRenderer copy = shell.AddComponent<SkinnedMeshRenderer>();
            copy.sharedMesh = skin.sharedMesh;
            copy.bones = skin.bones;
            copy.rootBone = skin.rootBone;
            copy.localBounds = skin.localBounds;
            copy.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            copy.receiveShadows = false;
            copy.sharedMaterial = new Material(shader)
            {
                name = "MP_RarityShell",
                color = new Color(tint.r, tint.g, tint.b, Mathf.Clamp01(0.08f * step))
            };
            if (rings != null) rings.Add(shell);
        }
    }
}
