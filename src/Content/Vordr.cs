/*
 * Vordr of the Reeds: the size he stands at, and his own body, VordrBody, dressed onto him from his
 * bundle when he does not carry it yet.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class Vordr
    {
        internal const string Bundle = "cysara_vordr.bundle";
        internal const string Body = "VordrBody";

        // The size he stands at.
        internal static float BodyScale = 1.5f;

        // His body under him, or null when the bundle or the model in it is missing.
        internal static Transform Dress(GameObject vordr)
        {
            if (vordr == null) return null;
            GameObject model = SupporterLegendaries.ModelOf(Bundle, Body);
            if (model == null) return null;
            GameObject body = Object.Instantiate(model, vordr.transform, false);
            body.name = Body;
            return body.transform;
        }
    }
}
