/*
 * Runs survival from the local player's update. Every frame it lets SurvivalPeril watch a lying
 * body and lets the edge warnings draw; once every Survival.TickEvery seconds it runs the needs and
 * the summer heat, which measure their own steps from the time between calls.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>The clock behind heat, vigour, sleep, their perils, summer heat and the edge warnings.</summary>
    [HarmonyPatch]
    internal static class SurvivalTicks
    {
        private static float _next;
        private static bool _toldTrouble;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void Run(Player __instance)
        {
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return;
            }
            try
            {
                SurvivalPeril.Frame(__instance);
                EdgeWarnings.Tick();
                if (Time.time < _next)
                {
                    return;
                }
                _next = Time.time + Survival.TickEvery;
                Survival.Tick(__instance);
                SummerHeat.Tick(Seasons.Active);
            }
            catch (Exception e)
            {
                // Logged once, so a broken tick never floods the log or stops the game's update.
                if (!_toldTrouble)
                {
                    _toldTrouble = true;
                    Plugin.Log.LogError("Survival tripped up on its tick. The game carries on, and this is only logged once. " + e);
                }
            }
        }
    }
}
