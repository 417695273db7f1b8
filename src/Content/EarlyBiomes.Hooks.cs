/*
 * Adds EarlyBiomes' hook. While Early biomes stay early is on, a spawn at a point in the Meadows up
 * to the Mistlands that needs a later boss's key than that biome's own boss is left out, within the
 * safe radius of the world's middle (0: the whole world); each creature so kept out is logged once.
 */
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static partial class EarlyBiomes
    {
        // The last boss key each biome allows, as an index into Bosses; -1 leaves the biome alone.
        private static int LastAllowed(Heightmap.Biome biome)
        {
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return 0;
                case Heightmap.Biome.BlackForest: return 1;
                case Heightmap.Biome.Swamp: return 2;
                case Heightmap.Biome.Mountain: return 3;
                case Heightmap.Biome.Plains: return 4;
                case Heightmap.Biome.Mistlands: return 5;
                default: return -1;
            }
        }

        // Whether a spawn needing this key stays out of this point.
        internal static bool Blocks(string key, Vector3 point)
        {
            if (!On || string.IsNullOrEmpty(key)) { return false; }
            int radius = Radius != null ? Radius.Value : 0;
            if (radius > 0 && new Vector2(point.x, point.z).magnitude > radius) { return false; }
            int allowed = LastAllowed(Heightmap.FindBiome(point));
            return allowed >= 0 && System.Array.IndexOf(Bosses, key.ToLowerInvariant()) > allowed;
        }

        [HarmonyPatch(typeof(SpawnSystem), "IsSpawnPointGood")]
        [HarmonyPostfix]
        private static void KeepOut(SpawnSystem.SpawnData spawn, ref Vector3 spawnPoint, ref bool __result)
        {
            if (!__result || !Blocks(spawn.m_requiredGlobalKey, spawnPoint)) { return; }
            __result = false;
            string name = spawn.m_prefab != null ? spawn.m_prefab.name : spawn.m_name;
            if (Told.Add(name)) { Plugin.Log.LogInfo($"Early biomes stay early keeps {name} out of the earlier biomes."); }
        }
    }
}
