// Stand-in for the game's StatusEffect: a timed (or lasting) effect on a character, with its name,
// icon, messages and start/stop effects. SEMan ticks it.
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public string m_tooltip = "";
    public string m_startMessage = "";
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_stopMessage = "";
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();
    // Seconds it lasts; 0 keeps it until it is removed.
    public float m_ttl;

    protected Character m_character;
    protected float m_time;

    public int NameHash()
    {
        return name.GetStableHashCode();
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage) && character is Player player)
            player.Message(m_startMessageType, m_startMessage);
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }

    public void ResetTime()
    {
        m_time = 0f;
    }

    public virtual void Stop()
    {
        if (!string.IsNullOrEmpty(m_stopMessage) && m_character is Player player)
            player.Message(m_stopMessageType, m_stopMessage);
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed)
    {
    }

    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
    }

    public virtual bool OnDamaged(HitData hit, Character attacker)
    {
        return false;
    }

    public StatusEffect Clone()
    {
        return Instantiate(this);
    }
}
