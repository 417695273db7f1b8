/*
 * Adds Survival's hooks: the stamina the local player spends is counted, and Weariness takes it
 * from vigour on the next tick, so vigour drains with effort; and a warming or cooling food the
 * local player eats gives the warm or cool belly that the heat rules read.
 */
using System;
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

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "EatFood")]
        private static void Ate(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            if (!__result || !HeatActive || item == null || __instance != Player.m_localPlayer) { return; }
            string name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
            if (Matches(SurvivalMath.WarmFoods, name)) { Set(__instance, Mark.WarmBelly, true); }
            else if (Matches(SurvivalMath.CoolFoods, name)) { Set(__instance, Mark.CoolBelly, true); }
        }

        private static bool Matches(string[] fragments, string name)
        {
            foreach (string fragment in fragments)
                if (name.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0) { return true; }
            return false;
        }
    }
}
