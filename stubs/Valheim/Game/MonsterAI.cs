// Stand-in for the game's MonsterAI: a creature that hunts the nearest enemy it sees and attacks it
// in reach, and otherwise idles.
using UnityEngine;

public class MonsterAI : BaseAI
{
    public bool m_enableHuntPlayer;
    public float m_attackRange = 2f;

    private Character m_targetCreature;

    public void SetHuntPlayer(bool hunt)
    {
        m_enableHuntPlayer = hunt;
    }

    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt)) return false;
        if (m_targetCreature == null || m_targetCreature.IsDead()) m_targetCreature = FindEnemy();
        if (m_targetCreature == null)
        {
            SetAlerted(false);
            IdleMovement(dt);
            return true;
        }
        SetAlerted(true);
        if (MoveTo(dt, m_targetCreature.transform.position, m_attackRange, true))
        {
            Humanoid humanoid = m_character as Humanoid;
            if (humanoid != null) humanoid.StartAttack(m_targetCreature, false);
        }
        return true;
    }

    /// <summary>
    /// The nearest live enemy inside m_viewRange becomes the target here with no line-of-sight or
    /// hearing check, unlike the game's monster AI, which must see or hear a target before it hunts
    /// it.
    /// </summary>
    private Character FindEnemy()
    {
        Character best = null;
        float bestDist = m_viewRange;
        foreach (Character other in Character.GetAllCharacters())
        {
            if (other == null || other == m_character || other.IsDead()) continue;
            if (!IsEnemy(m_character, other)) continue;
            float dist = Vector3.Distance(other.transform.position, transform.position);
            if (dist < bestDist)
            {
                best = other;
                bestDist = dist;
            }
        }
        return best;
    }

    // Players and their tamed creatures against the wild; bosses and monsters against players.
    private static bool IsEnemy(Character a, Character b)
    {
        bool aSide = a.IsPlayer() || a.IsTamed();
        bool bSide = b.IsPlayer() || b.IsTamed();
        if (aSide == bSide) return false;
        Character wild = aSide ? b : a;
        return wild.m_faction != Character.Faction.AnimalsVeg;
    }
}
