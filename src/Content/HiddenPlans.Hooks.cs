/*
 * Adds HiddenPlans' hook: while Haldor sells building plans is on, the trader offers the plan of
 * each kind whose boss is dead and that the character has not found or bought.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace CysaRa.Content
{
    internal static partial class HiddenPlans
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
        private static void Offer(Trader __instance, List<Trader.TradeItem> __result)
        {
            if (!On || __result == null || Utils.GetPrefabName(__instance.gameObject) != Seller) { return; }
            Player player = Player.m_localPlayer;
            if (player == null) { return; }
            foreach (Plan plan in Plans)
            {
                if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(plan.Boss)) { continue; }
                if (HiddenPieces.Bought(player, plan.Kind) || HiddenPieces.KindFound(player, plan.Kind)) { continue; }
                __result.Add(Item(plan));
            }
        }
    }
}
