// Stand-in for the game's SEMan: the status effects on one character, added, removed and ticked.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a character's status effects in a plain list, at most one per name hash, ticked and
/// removed locally. The Modify methods pass a value by reference through every effect in list
/// order, so each effect works on what the earlier ones left.
/// </summary>
public class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectCold = "Cold".GetStableHashCode();
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly Character m_character;
    private readonly ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (nameHash == 0 || ObjectDB.instance == null) return null;
        StatusEffect template = ObjectDB.instance.GetStatusEffect(nameHash);
        return template == null ? null : AddStatusEffect(template, resetTime, itemLevel, skillLevel);
    }

    // Adds a copy of the effect; when one of that name is on already it is kept (its time reset when asked).
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int worldLevel = -1)
    {
        if (statusEffect == null) return null;
        StatusEffect have = GetStatusEffect(statusEffect.NameHash());
        if (have != null)
        {
            if (resetTime) have.ResetTime();
            return have;
        }
        StatusEffect made = statusEffect.Clone();
        made.name = statusEffect.name;
        m_statusEffects.Add(made);
        made.Setup(m_character);
        made.SetLevel(itemLevel, skillLevel);
        return made;
    }

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        return se != null && RemoveStatusEffect(se.NameHash(), quiet);
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            StatusEffect se = m_statusEffects[i];
            if (se.NameHash() != nameHash) continue;
            if (!quiet) se.Stop();
            m_statusEffects.RemoveAt(i);
            return true;
        }
        return false;
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            if (m_statusEffects[i].NameHash() == nameHash) return m_statusEffects[i];
        }
        return null;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    // Ticks every effect and drops the ones whose time is up.
    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            se.UpdateStatusEffect(dt);
            if (se.IsDone())
            {
                se.Stop();
                m_statusEffects.RemoveAt(i);
            }
        }
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyHealthRegen(ref regenMultiplier);
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyStaminaRegen(ref staminaMultiplier);
    }

    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyEitrRegen(ref eitrMultiplier);
    }

    public void ModifySpeed(float baseSpeed, ref float speed)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifySpeed(baseSpeed, ref speed);
    }

    public void ModifyRaiseSkill(Skills.SkillType skill, ref float multiplier)
    {
        foreach (StatusEffect se in m_statusEffects) se.ModifyRaiseSkill(skill, ref multiplier);
    }

    // Lets each effect (a shield, say) take the hit first.
    public void OnDamaged(HitData hit, Character attacker)
    {
        for (int i = 0; i < m_statusEffects.Count; i++) m_statusEffects[i].OnDamaged(hit, attacker);
    }
}
