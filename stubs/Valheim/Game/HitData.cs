// Stand-in for the game's HitData: one hit (damage by type, point, direction, who dealt it) and the
// damage types and modifiers it carries.
using System;
using UnityEngine;

public class HitData
{
    [Flags]
    public enum DamageType
    {
        Blunt = 1,
        Slash = 2,
        Pierce = 4,
        Chop = 8,
        Pickaxe = 16,
        Fire = 32,
        Frost = 64,
        Lightning = 128,
        Poison = 256,
        Spirit = 512,
        Physical = 31,
        Elemental = 224
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak,
        SlightlyResistant,
        SlightlyWeak
    }

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public DamageTypes Clone()
        {
            return (DamageTypes)MemberwiseClone();
        }

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }

        // Applies each type's modifier: resistant halves, weak adds half, immune and ignore clear.
        public void ApplyResistance(DamageModifiers mods)
        {
            m_blunt = Apply(m_blunt, mods.m_blunt);
            m_slash = Apply(m_slash, mods.m_slash);
            m_pierce = Apply(m_pierce, mods.m_pierce);
            m_chop = Apply(m_chop, mods.m_chop);
            m_pickaxe = Apply(m_pickaxe, mods.m_pickaxe);
            m_fire = Apply(m_fire, mods.m_fire);
            m_frost = Apply(m_frost, mods.m_frost);
            m_lightning = Apply(m_lightning, mods.m_lightning);
            m_poison = Apply(m_poison, mods.m_poison);
            m_spirit = Apply(m_spirit, mods.m_spirit);
        }

        private static float Apply(float value, DamageModifier mod)
        {
            switch (mod)
            {
                case DamageModifier.Resistant: return value * 0.5f;
                case DamageModifier.VeryResistant: return value * 0.25f;
                case DamageModifier.SlightlyResistant: return value * 0.75f;
                case DamageModifier.Weak: return value * 1.5f;
                case DamageModifier.VeryWeak: return value * 2f;
                case DamageModifier.SlightlyWeak: return value * 1.25f;
                case DamageModifier.Immune:
                case DamageModifier.Ignore: return 0f;
                default: return value;
            }
        }
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        public DamageModifier GetModifier(DamageType type)
        {
            switch (type)
            {
                case DamageType.Blunt: return m_blunt;
                case DamageType.Slash: return m_slash;
                case DamageType.Pierce: return m_pierce;
                case DamageType.Chop: return m_chop;
                case DamageType.Pickaxe: return m_pickaxe;
                case DamageType.Fire: return m_fire;
                case DamageType.Frost: return m_frost;
                case DamageType.Lightning: return m_lightning;
                case DamageType.Poison: return m_poison;
                case DamageType.Spirit: return m_spirit;
                default: return DamageModifier.Normal;
            }
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public string m_statusEffect = "";
    public Skills.SkillType m_skill;
    public Character m_attacker;

    public HitData()
    {
    }

    public HitData(float damage)
    {
        m_damage.m_damage = damage;
    }

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public Character GetAttacker()
    {
        return m_attacker;
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        // The significant modifier always comes back as Normal in this stub, while the game
        // reports the resistance or weakness that changed the hit, so code that shows "resistant"
        // or "weak" feedback from it gets nothing here.
        significantModifier = DamageModifier.Normal;
        m_damage.ApplyResistance(modifiers);
    }

    public HitData Clone()
    {
        return (HitData)MemberwiseClone();
    }
}
