// Stand-in for the game's SE_Stats: a status effect that scales regeneration, speed and skill gain.
using UnityEngine;

/// <summary>
/// Scales the regeneration rates, adds a share of base speed and raises gain for one skill or All.
/// </summary>
public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public float m_speedModifier;

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        regenMultiplier *= m_healthRegenMultiplier;
    }

    public override void ModifyStaminaRegen(ref float staminaRegen)
    {
        staminaRegen *= m_staminaRegenMultiplier;
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        eitrRegen *= m_eitrRegenMultiplier;
    }

    public override void ModifySpeed(float baseSpeed, ref float speed)
    {
        speed += baseSpeed * m_speedModifier;
    }

    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        if (m_raiseSkill != Skills.SkillType.None && (m_raiseSkill == Skills.SkillType.All || m_raiseSkill == skill))
            value += m_raiseSkillModifier;
    }
}
