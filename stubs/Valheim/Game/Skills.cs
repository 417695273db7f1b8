// Stand-in for the game's Skills: a character's skill levels and the skill definitions (name, icon).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps levels per skill type, each made on first use from its definition or a blank one.
/// </summary>
public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Crossbows = 14,
        Jump = 100,
        Sneak = 101,
        Run = 102,
        Swim = 103,
        Fishing = 104,
        Cooking = 105,
        Farming = 106,
        Crafting = 107,
        Ride = 110,
        All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }
    }

    public List<SkillDef> m_skills = new List<SkillDef>();

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private Skill GetSkill(SkillType skillType)
    {
        Skill skill;
        if (m_skillData.TryGetValue(skillType, out skill)) return skill;
        SkillDef def = m_skills.Find(d => d.m_skill == skillType) ?? new SkillDef { m_skill = skillType };
        skill = new Skill(def);
        m_skillData[skillType] = skill;
        return skill;
    }

    public float GetSkillLevel(SkillType skillType)
    {
        return skillType == SkillType.None ? 0f : GetSkill(skillType).m_level;
    }

    public float GetSkillFactor(SkillType skillType)
    {
        return Mathf.Clamp01(GetSkillLevel(skillType) / 100f);
    }

    // One level per 'increseStep' worth of raises, capped at 100.
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        skill.m_accumulator += skill.m_info.m_increseStep * factor;
        // Every whole unit buys one level, a flat cost, whereas the game's skills need more per
        // level as they rise.
        while (skill.m_accumulator >= 1f && skill.m_level < 100f)
        {
            skill.m_accumulator -= 1f;
            skill.m_level += 1f;
        }
    }
}
