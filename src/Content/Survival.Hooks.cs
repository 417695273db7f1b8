/*
 * Adds Survival's hook: the stamina the local player spends is counted, and Weariness takes it
 * from vigour on the next tick, so vigour drains with effort.
 */
using HarmonyLib;

namespace CysaRa.Content
{
    internal static partial class Survival
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.UseStamina))]
        private static void Spent(Player __instance, float v)
        {
            if (__instance == Player.m_localPlayer && v > 0f) { _spentStamina += v; }
        }
    }
}
