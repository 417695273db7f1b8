/*
 * Joins the Great Tree to the game: its tick runs with the local player's, the network hears its
 * requests and answers from the start, a server with no player of its own included, and the server
 * writes the tree records when it saves the world.
 */
using HarmonyLib;

namespace CysaRa.Content
{
    [HarmonyPatch]
    internal static class GreatTreeHooks
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void AfterUpdate(Player __instance)
        {
            if (__instance == Player.m_localPlayer)
            {
                GreatTree.Tick();
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Update))]
        private static void AfterNetUpdate()
        {
            GreatTree.Hook();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Save))]
        private static void AfterSave()
        {
            TreeKeeper.Save();
        }
    }
}
