/*
 * The skill total the tree's levels are counted in: every skill's level added up, whole levels only.
 */
using System;

namespace CysaRa.Content
{
    internal static class UpgradeTree
    {
        /// <summary>The player's skill levels added up; 0 without a player.</summary>
        internal static int SkillTotal(Player player)
        {
            Skills skills = player != null ? player.GetSkills() : null;
            if (skills == null)
            {
                return 0;
            }
            float total = 0f;
            foreach (Skills.SkillType skill in Enum.GetValues(typeof(Skills.SkillType)))
            {
                if (skill != Skills.SkillType.None && skill != Skills.SkillType.All)
                {
                    total += (float)Math.Floor(skills.GetSkillLevel(skill));
                }
            }
            return (int)total;
        }
    }
}
