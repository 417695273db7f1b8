/*
 * Enlarges room-by-room dungeon generation by rewriting a generator's minimum and maximum room
 * counts just before it runs. Grow, a Harmony prefix on DungeonGenerator.Generate, reads the
 * number of bosses beaten from BossGates and hands the generator's themes and counts to Plan. Plan
 * picks the setting for the theme, applies the per-boss growth and clamps the result. The game's
 * original counts are recorded in the patch state with a Changed flag, and Restore puts them back
 * once the generation is done, so a generator that generates again starts from the game's own.
 */
using HarmonyLib;
using CysaRa.Patches;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>
    /// More rooms in the dungeons that already exist: one setting per kind of
    /// dungeon for the rooms a generation tries, and an optional percentage more
    /// for each boss already beaten in the world. Nothing is built new — the same
    /// rooms, just more of them.
    /// </summary>
    [HarmonyPatch]
    internal static class DungeonRooms
    {
        internal static Synced<int> BurialChambers;
        internal static Synced<int> SunkenCrypts;
        internal static Synced<int> FrostCaves;
        internal static Synced<int> InfestedMines;
        internal static Synced<int> AshlandsForts;

        /// <summary>Percent more rooms for each boss beaten, 0 for off.</summary>
        internal static Synced<int> GrowthPerBoss;

        /// <summary>The most rooms a generation is ever asked for.</summary>
        private const int Most = 200;

        /// <summary>
        /// The rooms a generation in these themes asks for. Returns false to leave
        /// the game's numbers alone.
        /// </summary>
        internal static bool Plan(Room.Theme themes, int min, int max, int bosses, out int newMin, out int newMax)
        {
            // Starting from the game's values means every early return leaves the outputs
            // unchanged.
            newMin = min;
            newMax = max;
            Synced<int> setting = SettingFor(themes);
            // A missing setting counts as 0, and 0 or less means this theme has no room count of
            // its own.
            int rooms = setting != null ? setting.Value : 0;
            // Growth is held to 0 to 50 percent per boss, whatever the setting says.
            int per = GrowthPerBoss != null ? Mathf.Clamp(GrowthPerBoss.Value, 0, 50) : 0;
            if (rooms <= 0 && (per <= 0 || bosses <= 0))
            {
                return false;
            }
            // Without its own room count the theme grows from the game's maximum. Example: max 30,
            // min 20, 10 percent and 3 bosses give round(30 × 1.3) = 39 rooms. The floor becomes
            // max(20, 39 × 3 / 4 = 29 in integer division) = 29, so the plan is 29 to 39.
            int wanted = rooms > 0 ? rooms : max;
            if (per > 0 && bosses > 0)
            {
                wanted = Mathf.RoundToInt(wanted * (1f + per * bosses / 100f));
            }
            // Never fewer than 3 and never more than Most, so a huge setting or many bosses cannot
            // ask for an endless dungeon.
            wanted = Mathf.Clamp(wanted, 3, Most);
            int stop = rooms > 0 || per > 0 ? Mathf.Max(min, wanted * 3 / 4) : min;
            newMax = wanted;
            // Keeping the minimum at least 1 and at least one below the maximum means the floor
            // never meets or passes the ceiling.
            newMin = Mathf.Clamp(stop, 1, Mathf.Max(1, wanted - 1));
            // True only when something really changed, so a setting equal to the game's own
            // numbers is treated as no change.
            return newMin != min || newMax != max;
        }

        /// <summary>Which setting covers this generation's themes; the first match decides.</summary>
        private static Synced<int> SettingFor(Room.Theme themes)
        {
            // Themes are flags, so a generator can carry several. The checks run in this order and
            // the first hit wins; a generator with none of these bits gets no setting.
            if ((themes & (Room.Theme.ForestCrypt | Room.Theme.ForestCryptHildir)) != 0)
            {
                return BurialChambers;
            }
            if ((themes & (Room.Theme.Crypt | Room.Theme.SunkenCrypt)) != 0)
            {
                return SunkenCrypts;
            }
            if ((themes & (Room.Theme.Cave | Room.Theme.CaveHildir)) != 0)
            {
                return FrostCaves;
            }
            if ((themes & (Room.Theme.DvergerTown | Room.Theme.DvergerBoss)) != 0)
            {
                return InfestedMines;
            }
            if ((themes & (Room.Theme.AshlandRuins | Room.Theme.FortressRuins)) != 0)
            {
                return AshlandsForts;
            }
            return null;
        }

        /// <summary>What <see cref="Grow"/> changed.</summary>
        internal struct Kept
        {
            public bool Changed;
            public int Min;
            public int Max;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(DungeonGenerator), "Generate", new[] { typeof(int), typeof(ZoneSystem.SpawnMode) })]
        private static void Grow(DungeonGenerator __instance, out Kept __state)
        {
            __state = default(Kept);
            if (__instance == null || __instance.m_algorithm != DungeonGenerator.Algorithm.Dungeon)
            {
                // Only the room-by-room layout has a room count to change.
                return;
            }
            try
            {
                int wanted;
                int stop;
                // Plan's outputs come back as the new minimum, then the new maximum.
                if (!Plan(__instance.m_themes, __instance.m_minRooms, __instance.m_maxRooms, BossGates.WorldBeaten(), out stop, out wanted))
                {
                    return;
                }
                __state = new Kept { Changed = true, Min = __instance.m_minRooms, Max = __instance.m_maxRooms };
                __instance.m_minRooms = stop;
                __instance.m_maxRooms = wanted;
                Plugin.Log.LogInfo("Bigger dungeons: " + __instance.name + " (" + __instance.m_themes + ") tries up to " + wanted + " rooms and keeps going past " + stop + ", where the game would try " + __state.Max + " and stop past " + __state.Min + ".");
            }
            catch (System.Exception exception)
            {
                Plugin.Log.LogWarning("Bigger dungeons left a dungeon at the game's own size: " + exception.Message);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(DungeonGenerator), "Generate", new[] { typeof(int), typeof(ZoneSystem.SpawnMode) })]
        private static void Restore(DungeonGenerator __instance, Kept __state)
        {
            if (!__state.Changed || __instance == null)
            {
                return;
            }
            __instance.m_minRooms = __state.Min;
            __instance.m_maxRooms = __state.Max;
        }
    }
}
