/*
 * Maps a reputation value to one of eight named bands, and gives each band a localized name, a
 * colour, a floor value and whether it counts as hostile. Name, Attacks and Colour go through Of,
 * which scans the ascending floor table from the top and returns the index of the band as a Rank.
 * The floor and key lookups rely on the arrays being in the same band order as Rank.
 */
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>Named standing between the two ends of the reputation scale.
    ///
    /// Reputation runs from -100 to 100. The bands and their names are what the panel
    /// shows; nothing here is applied to anyone's fight.</summary>
    internal static class Renown
    {
        internal const int Bottom = -100;
        internal const int Top = 100;

        // A value belongs to the highest band whose floor it reaches.
        private static readonly int[] Floors =
        {
            -100, // Hated
             -70, // Hostile
             -40, // Unfriendly
             -10, // Neutral
              10, // Friendly
              40, // Honoured
              70, // Revered
              90, // Kin-sworn
        };

        /// <summary>
        /// Localization keys in the same order as Floors, indexed by the rank.
        /// </summary>
        private static readonly string[] Keys =
        {
            "standing_hated",
            "standing_hostile",
            "standing_unfriendly",
            "standing_neutral",
            "standing_friendly",
            "standing_honoured",
            "standing_revered",
            "standing_kinsworn",
        };

        /// <summary>
        /// The first floor reached from the top wins. For example, 45 fails 90 and 70, reaches 40,
        /// and gives index 5, Honoured. Nothing clamps the input, so 150 is still Kin-sworn.
        /// </summary>
        internal static Rank Of(int reputation)
        {
            for (int i = Floors.Length - 1; i >= 0; i--)
            {
                if (reputation >= Floors[i])
                {
                    return (Rank)i;
                }
            }

            // Reached only below -100, for example at -150, which is then counted as Hated.
            return Rank.Hated;
        }

        /// <summary>The word for a standing, in the language the panel is read in.</summary>
        internal static string Name(int reputation) => Loc.T(Keys[(int)Of(reputation)]);

        /// <summary>Only the two lowest bands make a stranger draw on you.</summary>
        internal static bool Attacks(int reputation) => Of(reputation) <= Rank.Hostile;

        /// <summary>The lowest reputation a rank still holds.</summary>
        internal static int FloorOf(Rank rank) => Floors[(int)rank];

        /// <summary>One colour per band for the charm's gauge.</summary>
        internal static Color Colour(int reputation)
        {
            // Every band shares the same alpha of 0.95; only the hue changes across the scale.
            switch (Of(reputation))
            {
                case Rank.Hated:
                    return new Color(0.72f, 0.12f, 0.11f, 0.95f);
                case Rank.Hostile:
                    return new Color(0.82f, 0.28f, 0.14f, 0.95f);
                case Rank.Unfriendly:
                    return new Color(0.85f, 0.55f, 0.18f, 0.95f);
                case Rank.Neutral:
                    return new Color(0.85f, 0.78f, 0.35f, 0.95f);
                case Rank.Friendly:
                    return new Color(0.55f, 0.75f, 0.32f, 0.95f);
                case Rank.Honoured:
                    return new Color(0.35f, 0.74f, 0.35f, 0.95f);
                case Rank.Revered:
                    return new Color(0.30f, 0.72f, 0.60f, 0.95f);
                // Covers Kin-sworn, the top band, and also any value outside the named cases.
                default:
                    return new Color(0.40f, 0.70f, 0.90f, 0.95f);
            }
        }
    }
}
