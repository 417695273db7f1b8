/*
 * Two rules the legendary powers share: who a power may strike (Foe), and whether a legendary bow's
 * next shot is its power shot (BeamNext), which it is while the charge bar is full.
 */
namespace CysaRa.Content
{
    internal static class LegendPowers
    {
        internal static bool BeamNext(ItemDrop.ItemData.SharedData shared)
        {
            return LegendCharge.Ready && SupporterLegendaries.Of(shared) != null;
        }

        // Someone a power may strike: alive, not the wielder, and no player or tame of the players.
        internal static bool Foe(Player player, Character who)
        {
            return who != null && who != player && !who.IsDead() && !who.IsPlayer() && !who.IsTamed()
                && who.m_faction != Character.Faction.Players && who.m_faction != Character.Faction.PlayerSpawned;
        }
    }
}
