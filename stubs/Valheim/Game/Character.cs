// Stand-in for the game's Character: anything alive (player, creature, boss). It keeps health,
// level, status effects, swimming and ground state, takes hits and dies.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
        TrainingDummy
    }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public float m_health = 10f;
    public float m_swimDepth = 2f;
    public float m_walkSpeed = 1.6f;
    public HitData.DamageModifiers m_damageModifiers;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();

    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected SEMan m_seman;
    protected int m_level = 1;
    protected bool m_swimming;
    protected bool m_onGround = true;
    protected bool m_tamed;
    protected bool m_dead;
    protected Vector3 m_lookDir = Vector3.forward;
    protected float m_maxHealth;
    protected float m_currentHealth;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this, m_nview);
        m_maxHealth = m_health;
        m_currentHealth = m_health;
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        if (zdo != null)
        {
            m_level = zdo.GetInt("level", 1);
            m_tamed = zdo.GetBool("tamed", false);
            m_maxHealth = zdo.GetFloat("max_health", m_health * m_level);
            m_currentHealth = zdo.GetFloat("health", m_maxHealth);
        }
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters()
    {
        return s_characters;
    }

    // The frame's body work: water and ground, the swimming step while in deep water, then the
    // status effects.
    protected virtual void FixedUpdate()
    {
        if (IsDead()) return;
        float dt = Time.fixedDeltaTime;
        UpdateWater(dt);
        if (IsSwimming()) UpdateSwimming(dt);
        m_seman.Update(dt);
    }

    // Under the water surface deeper than m_swimDepth means swimming (and not standing on ground).
    private void UpdateWater(float dt)
    {
        float depth = GetLiquidLevel() - transform.position.y;
        m_swimming = depth > m_swimDepth;
        m_onGround = !m_swimming;
    }

    // A swimming body has no ground under it. Kept out of line, so a hook on it always runs.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected void UpdateSwimming(float dt)
    {
        // Only the ground flag changes here, while the game's swimming step also drives the body's
        // motion in water.
        m_onGround = false;
    }

    public float GetLiquidLevel()
    {
        return Floating.GetLiquidLevel(transform.position, 1f, LiquidType.All);
    }

    public bool IsSwimming()
    {
        return m_swimming;
    }

    public bool IsOnGround()
    {
        return m_onGround;
    }

    public bool InWater()
    {
        return GetLiquidLevel() > transform.position.y;
    }

    public bool InInterior()
    {
        return transform.position.y > 3000f;
    }

    public virtual bool InCutscene()
    {
        return false;
    }

    public virtual bool IsAttached()
    {
        return false;
    }

    public virtual bool InAttack()
    {
        return false;
    }

    public virtual bool InDodge()
    {
        return false;
    }

    public virtual bool IsSitting()
    {
        return false;
    }

    public virtual bool IsPlayer()
    {
        return false;
    }

    public bool IsBoss()
    {
        return m_boss;
    }

    public virtual bool IsTamed()
    {
        return m_tamed;
    }

    public virtual bool IsDead()
    {
        return m_dead;
    }

    public int GetLevel()
    {
        return m_level;
    }

    // A level above one scales the health as the game does (a star per level).
    public void SetLevel(int level)
    {
        if (level < 1) return;
        m_level = level;
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set("level", level);
        SetMaxHealth(m_health * level);
        SetHealth(GetMaxHealth());
    }

    public float GetHealth()
    {
        return m_currentHealth;
    }

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Clamp(health, 0f, GetMaxHealth());
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set("health", m_currentHealth);
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set("max_health", health);
        if (m_currentHealth > health) SetHealth(health);
    }

    public float GetHealthPercentage()
    {
        return GetMaxHealth() > 0f ? GetHealth() / GetMaxHealth() : 0f;
    }

    /// <summary>
    /// showText is ignored, so no heal number appears, unlike the game, which shows the healed
    /// amount.
    /// </summary>
    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        SetHealth(GetHealth() + hp);
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public ZSyncAnimation GetZAnim()
    {
        return m_zanim;
    }

    /// <summary>
    /// The point is fixed one unit above the transform's position, while the game's Character uses
    /// the centre of its collider bounds.
    /// </summary>
    public Vector3 GetCenterPoint()
    {
        return transform.position + Vector3.up;
    }

    public void SetLookDir(Vector3 dir)
    {
        if (dir.sqrMagnitude > 0f) m_lookDir = dir.normalized;
    }

    public Vector3 GetAimDir(Vector3 fromPoint)
    {
        return m_lookDir;
    }

    // Turns the body to where it looks (on the ground plane).
    public void FaceLookDirection()
    {
        Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z);
        if (flat.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(flat.normalized);
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }

    // A hit from outside: status effects (a shield) take it first, then the body's resistances, then health.
    public void Damage(HitData hit)
    {
        // The hit is applied at once on this instance. The game sends it by RPC to the owner of
        // the character, which then applies it.
        if (hit == null || IsDead()) return;
        BlockAttack(hit, hit.GetAttacker());
        m_seman.OnDamaged(hit, hit.GetAttacker());
        HitData.DamageModifier mod;
        hit.ApplyResistance(m_damageModifiers, out mod);
        ApplyDamage(hit, true, true, mod);
    }

    protected virtual bool BlockAttack(HitData hit, Character attacker)
    {
        return false;
    }

    /// <summary>
    /// showDamageText is ignored, so no damage number appears, whereas the game shows one when it
    /// is set.
    /// </summary>
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead()) return;
        float total = hit.GetTotalDamage();
        if (total <= 0f) return;
        if (triggerEffects) m_hitEffects.Create(hit.m_point, Quaternion.identity);
        SetHealth(GetHealth() - total);
        if (GetHealth() <= 0f) OnDeath();
    }

    protected virtual void OnDeath()
    {
        m_dead = true;
        m_deathEffects.Create(transform.position, transform.rotation);
        CharacterDrop drops = GetComponent<CharacterDrop>();
        if (drops != null) drops.OnDeath();
        if (m_nview != null && m_nview.IsValid()) m_nview.Destroy();
        else Destroy(gameObject);
    }
}
