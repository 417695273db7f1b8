/*
 * A power's damage as the game reads it: an amount of one damage type.
 */
namespace CysaRa.Content
{
    /// <summary>
    /// Builds a damage set that holds the given amount under one damage type, with every other type
    /// left at zero.
    /// </summary>
    internal static class JarlPowers
    {
        internal static HitData.DamageTypes Of(HitData.DamageType type, float amount)
        {
            var bite = new HitData.DamageTypes();
            // Each named type writes only its own field, so the result never carries damage under
            // two types at once.
            switch (type)
            {
                case HitData.DamageType.Blunt: bite.m_blunt = amount; break;
                case HitData.DamageType.Slash: bite.m_slash = amount; break;
                case HitData.DamageType.Pierce: bite.m_pierce = amount; break;
                case HitData.DamageType.Chop: bite.m_chop = amount; break;
                case HitData.DamageType.Pickaxe: bite.m_pickaxe = amount; break;
                case HitData.DamageType.Fire: bite.m_fire = amount; break;
                case HitData.DamageType.Frost: bite.m_frost = amount; break;
                case HitData.DamageType.Lightning: bite.m_lightning = amount; break;
                case HitData.DamageType.Poison: bite.m_poison = amount; break;
                case HitData.DamageType.Spirit: bite.m_spirit = amount; break;
                // Any other value, Physical among them, goes into the general m_damage field
                // rather than being dropped.
                default: bite.m_damage = amount; break;
            }
            return bite;
        }
    }
}
