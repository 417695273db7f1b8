/*
 * Adds every smelter to StationRegistry as soon as it wakes.
 */
using HarmonyLib;

namespace CysaRa
{
    [HarmonyPatch(typeof(Smelter), "Awake")]
    internal static class SmelterRegistryPatch
    {
        private static void Postfix(Smelter __instance)
        {
            StationRegistry.Add(__instance);
        }
    }
}
