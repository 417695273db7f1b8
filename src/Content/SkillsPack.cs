/*
 * The three survival skills, Hardiness, Vigil and Vitality, kept on the local player like the
 * game's own skills. Each has its own skill type, made the way Jotunn makes a custom skill's type
 * from its name. Factor reads how far the local player has come in one, Raise lifts it.
 */
using System;

namespace CysaRa.Content
{
    /// <summary>Skills that grow from the body's state rather than from a tool.</summary>
    internal static class SkillsPack
    {
        /// <summary>Standing heat and cold.</summary>
        internal static readonly Skills.SkillType Hardiness = Of("cysara.hardiness");

        /// <summary>Staying awake.</summary>
        internal static readonly Skills.SkillType Vigil = Of("cysara.vigil");

        /// <summary>Coming back from being worn or cold.</summary>
        internal static readonly Skills.SkillType Vitality = Of("cysara.vitality");

        private static Skills.SkillType Of(string name)
        {
            return (Skills.SkillType)Math.Abs(name.GetStableHashCode());
        }

        /// <summary>The local player's level in the skill as a share from 0 to 1; 0 without a player.</summary>
        internal static float Factor(Skills.SkillType skill)
        {
            Player player = Player.m_localPlayer;
            return player != null ? player.GetSkillFactor(skill) : 0f;
        }

        /// <summary>Lifts the local player's skill by this much of one raise.</summary>
        internal static void Raise(Skills.SkillType skill, float amount)
        {
            Player player = Player.m_localPlayer;
            if (player != null && amount > 0f)
            {
                player.RaiseSkill(skill, amount);
            }
        }
    }
}
