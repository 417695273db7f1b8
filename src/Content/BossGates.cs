/*
 * Counts the bosses beaten in this world from the world's global keys, the ones the game sets when
 * each boss dies.
 */
namespace CysaRa.Content
{
    /// <summary>What the world has earned by beating its bosses.</summary>
    internal static class BossGates
    {
        /// <summary>The global key each boss leaves, in the order they are met.</summary>
        private static readonly string[] Keys = { "defeated_eikthyr", "defeated_gdking", "defeated_bonemass",
            "defeated_dragon", "defeated_goblinking", "defeated_queen", "defeated_fader" };

        /// <summary>How many of the bosses are beaten in this world; 0 before the world is up.</summary>
        internal static int WorldBeaten()
        {
            ZoneSystem zones = ZoneSystem.instance;
            if (zones == null)
            {
                return 0;
            }
            int beaten = 0;
            foreach (string key in Keys)
            {
                if (zones.GetGlobalKey(key))
                {
                    beaten++;
                }
            }
            return beaten;
        }
    }
}
