/*
 * Parses one text setting into star ranges per biome, per boss prefab and for all bosses, caching
 * the last text so it is reparsed only when it changes. Harmony prefixes and finalizers on three
 * spawn methods count how deeply the current thread is inside a spawn, and the SetLevel prefix
 * fits a creature's level to its biome's range only inside that window. Bosses are handled
 * separately on Awake: the ZDO owner rolls stars once from the boss's own range or the shared one,
 * and marks the ZDO so the roll is never repeated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    // Star ranges: a creature spawned in a biome with a range gets its level fitted to that
    // range, and a boss gets its stars picked once from its own range or the one for all
    // bosses.
    [HarmonyPatch]
    internal static class QolAdminStars
    {
        /// <summary>
        /// ZDO key that marks a boss whose stars were already picked.
        /// </summary>
        private const string Marker = "MP_QolStars";
        private static readonly Dictionary<Heightmap.Biome, Range> ByBiome =
            new Dictionary<Heightmap.Biome, Range>();
        /// <summary>
        /// Keyed by boss prefab name, ignoring case, after aliases in BossNames are resolved.
        /// </summary>
        private static readonly Dictionary<string, Range> ByBoss = new Dictionary<string, Range>(
            StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The range for every boss without its own entry; it only counts when _hasAnyBoss is true.
        /// </summary>
        private static Range _anyBoss;
        private static bool _hasAnyBoss;
        /// <summary>
        /// The last text parsed; Read returns early while the setting still equals it.
        /// </summary>
        private static string _seen;

        // How deep inside the spawning code this thread is. The level is only fitted while a
        // spawn is taking place, so other SetLevel callers are left alone.
        [ThreadStatic]
        private static int _spawning;

        internal static bool On => QolAdmin.On(QolAdmin.StarRangesOn);

        // Common boss names and the prefab each stands for.
        private static readonly Dictionary<string, string> BossNames =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Elder", "gd_king" }, { "TheElder", "gd_king" }, { "Moder", "Dragon" },
            { "Yagluth", "GoblinKing" }, { "Queen", "SeekerQueen" }, { "TheQueen", "SeekerQueen" },
        };

        // Reads the ranges again from scratch. Only runs when the text changed.
        internal static void Read()
        {
            string text = QolAdmin.StarRanges == null ? "" : QolAdmin.StarRanges.Value ?? "";
            if (string.Equals(text, _seen, StringComparison.Ordinal)) return;
            _seen = text;
            ByBiome.Clear();
            ByBoss.Clear();
            _hasAnyBoss = false;
            // Items are split on commas or semicolons; one without an equals sign, or with nothing
            // before it, is skipped. For example, "Meadows=0-2, Moder=1-1" gives Meadows a range
            // of 0 to 2 and the Dragon prefab a range of 1 to 1.
            foreach (string item in text.Split(',', ';'))
            {
                int equals = item.IndexOf('=');
                if (equals <= 0) continue;
                // Spaces inside the name are removed as well, so "Black Forest" reads as
                // BlackForest.
                string name = item.Substring(0, equals).Trim().Replace(" ", "");
                if (Parse(item.Substring(equals + 1).Trim(), out var range))
                {
                    if (string.Equals(name, "Boss", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "Bosses", StringComparison.OrdinalIgnoreCase))
                    {
                        _anyBoss = range;
                        _hasAnyBoss = true;
                        continue;
                    }
                    string biomeName = name;
                    // The biome enum is spelled differently from the zone names.
                    if (string.Equals(biomeName, "Ashlands", StringComparison.OrdinalIgnoreCase)) biomeName = "AshLands";
                    // Biome names parse without regard to case and None is refused; any other name
                    // is taken as a boss, through BossNames when it is an alias.
                    if (Enum.TryParse(biomeName, true, out Heightmap.Biome biome) && biome != Heightmap.Biome.None)
                    {
                        ByBiome[biome] = range;
                    }
                    else ByBoss[BossNames.TryGetValue(name, out string prefab) ? prefab : name] = range;
                }
            }
        }

        // A number or a range, "1-3" or just "2".
        internal static bool Parse(string text, out Range range)
        {
            range = new Range();
            string[] parts = text.Split('-');
            // An empty text or one with two dashes fails, and so does "-1", because the part
            // before the dash is empty.
            if (parts.Length == 0 || parts.Length > 2 ||
                !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int low)) return false;
            int high = low;
            if (parts.Length == 2 && !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out high)) return false;
            // Both ends are clamped to 0 to 10 and put in order, so "3-1" gives 1 to 3 and "12"
            // gives 10 to 10.
            low = Mathf.Clamp(low, 0, 10);
            high = Mathf.Clamp(high, 0, 10);
            range = new Range { Low = Mathf.Min(low, high), High = Mathf.Max(low, high) };
            return true;
        }

        internal static int Fit(int level, Range range)
        {
            // Levels are stars plus one, so the range in stars is shifted up by one before
            // clamping.
            return Mathf.Clamp(level, range.Low + 1, range.High + 1);
        }

        internal static bool ForBiome(Vector3 at, out Range range)
        {
            range = new Range();
            // No ranges, or no world generator to name the biome, means no range applies.
            if (ByBiome.Count == 0 || WorldGenerator.instance == null) return false;
            return ByBiome.TryGetValue(WorldGenerator.instance.GetBiome(at), out range);
        }

        internal static bool ForBoss(string prefab, out Range range)
        {
            // A boss's own range wins; otherwise the shared boss range is handed back, and the
            // result says whether one was set.
            if (ByBoss.TryGetValue(prefab, out range)) return true;
            range = _anyBoss;
            return _hasAnyBoss;
        }

        internal struct Range { public int Low; public int High; }

        // Counts the spawn calls this thread is inside of.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SpawnSystem), "Spawn")]
        private static void SpawnIn() { _spawning++; }
        /// <summary>
        /// The finalizer lowers the count even when Spawn throws, and returning the exception lets
        /// it propagate as before.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(SpawnSystem), "Spawn")]
        private static Exception SpawnOut(Exception __exception) { _spawning--; return __exception; }
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SpawnArea), "SpawnOne")]
        private static void AreaIn() { _spawning++; }
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(SpawnArea), "SpawnOne")]
        private static Exception AreaOut(Exception __exception) { _spawning--; return __exception; }
        [HarmonyPrefix]
        [HarmonyPatch(typeof(CreatureSpawner), "Spawn")]
        private static void SpawnerIn() { _spawning++; }
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(CreatureSpawner), "Spawn")]
        private static Exception SpawnerOut(Exception __exception) { _spawning--; return __exception; }

        /// <summary>
        /// Running last among prefixes means the level it fits is the one other prefixes have
        /// already settled on.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(Character), "SetLevel")]
        private static void FitStars(Character __instance, ref int level)
        {
            // Only creatures set during a spawn are fitted; players, bosses and tamed creatures
            // keep the level they were given.
            if (_spawning <= 0 || !On || __instance == null || __instance.IsPlayer() || __instance.IsBoss() ||
                __instance.IsTamed()) return;
            Read();
            if (ForBiome(__instance.transform.position, out var range)) level = Fit(level, range);
        }

        // A boss gets its stars once, on the owner, and its ZDO is marked so they are not
        // picked again.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Character), "Awake")]
        private static void BossStars(Character __instance)
        {
            if (!On || __instance == null || !__instance.IsBoss()) return;
            ZNetView view = __instance.GetComponent<ZNetView>();
            if (view == null || !view.IsValid() || !view.IsOwner() || view.GetZDO().GetInt(Marker, 0) != 0) return;
            Read();
            if (!ForBoss(Utils.GetPrefabName(__instance.gameObject), out Range range)) return;
            // The marker is written before the roll, so a boss that rolls 0 stars is also never
            // rolled again.
            view.GetZDO().Set(Marker, 1);
            // The integer Random.Range leaves out its upper bound, hence High + 1; a range of 1-3
            // rolls 1, 2 or 3 stars.
            int stars = UnityEngine.Random.Range(range.Low, range.High + 1);
            // Zero stars leaves the boss at the level it already has.
            if (stars > 0) __instance.SetLevel(stars + 1);
        }
    }
}
