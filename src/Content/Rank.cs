/*
 * The eight bands of reputation, lowest first. Renown indexes its floor and key tables by a band's
 * value, so the order here must stay the order of those tables.
 */
namespace CysaRa.Content
{
    /// <summary>A named band of reputation, from Hated (-100) to Kin-sworn (90 and up).</summary>
    internal enum Rank
    {
        Hated,
        Hostile,
        Unfriendly,
        Neutral,
        Friendly,
        Honoured,
        Revered,
        KinSworn,
    }
}
