// Stand-in for the game's SE_Shield: a shield that soaks damage until its total is used up.
using UnityEngine;

public class SE_Shield : StatusEffect
{
    public float m_absorbDamage = 100f;
    public float m_absorbDamageWorldLevel = 100f;
    public float m_absorbDamagePerSkillLevel;
    public Skills.SkillType m_levelUpSkillOnBreak = Skills.SkillType.BloodMagic;
    public float m_ttlPerItemLevel;
    public EffectList m_breakEffects = new EffectList();
    public EffectList m_hitEffects = new EffectList();

    private float m_totalAbsorbDamage;
    private float m_damage;

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        m_totalAbsorbDamage = m_absorbDamage + m_absorbDamagePerSkillLevel * skillLevel;
        m_ttl += m_ttlPerItemLevel * itemLevel;
    }

    public override bool IsDone()
    {
        return m_damage > m_totalAbsorbDamage || base.IsDone();
    }

    // Takes the hit's damage into the shield; the hit is cleared while the shield holds.
    public override bool OnDamaged(HitData hit, Character attacker)
    {
        float total = hit.GetTotalDamage();
        m_damage += total;
        hit.ApplyModifier(0f);
        if (m_damage > m_totalAbsorbDamage && m_character != null)
            m_breakEffects.Create(m_character.transform.position, Quaternion.identity);
        return true;
    }
}
