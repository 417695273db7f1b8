/*
 * The glowing trim of a legendary's model. Again lights it once more after the model's looks have
 * changed: every material with an emission colour has its emission switched on.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class GlowTrim
    {
        internal static void Again(GameObject model)
        {
            if (model == null) return;
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material == null || !material.HasProperty("_EmissionColor")) continue;
                    material.EnableKeyword("_EMISSION");
                    material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                }
            }
        }
    }
}
