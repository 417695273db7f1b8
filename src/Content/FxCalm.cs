/*
 * Calms a light the legends make: it casts no shadows and throws no bounced light, so many of them
 * can shine at once without weighing on the frame. The caller sets its type, range and strength.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class FxCalm
    {
        internal static Light Calm(Light light)
        {
            if (light == null) return null;
            light.shadows = LightShadows.None;
            light.bounceIntensity = 0f;
            return light;
        }
    }
}
