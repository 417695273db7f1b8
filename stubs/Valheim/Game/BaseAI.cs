// Stand-in for the game's BaseAI: a creature's brain. It wanders when idle, runs from a point when
// fleeing and becomes alerted; subclasses (MonsterAI) add hunting.
using System.Collections.Generic;
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    private static readonly List<BaseAI> m_instances = new List<BaseAI>();

    public float m_viewRange = 50f;
    public float m_randomMoveInterval = 5f;
    public float m_randomMoveRange = 4f;

    protected Character m_character;
    protected ZNetView m_nview;
    protected bool m_alerted;
    protected Vector3 m_spawnPoint;
    protected Vector3 m_moveTarget;
    protected bool m_haveMoveTarget;

    private Vector3 m_fleeTarget = Vector3.zero;
    private float m_fleeTargetUpdateTime;
    private Vector3 m_randomMoveTarget = Vector3.zero;
    private float m_randomMoveUpdateTimer;

    protected virtual void Awake()
    {
        m_instances.Add(this);
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
        m_spawnPoint = transform.position;
    }

    protected virtual void OnDestroy()
    {
        m_instances.Remove(this);
    }

    public static List<BaseAI> GetAllInstances()
    {
        return m_instances;
    }

    private void FixedUpdate()
    {
        if (m_character == null || m_character.IsDead()) return;
        UpdateAI(Time.fixedDeltaTime);
        UpdateMovement(Time.fixedDeltaTime);
    }

    public virtual bool UpdateAI(float dt)
    {
        return m_nview == null || m_nview.IsOwner();
    }

    // Walks toward the move target at walking speed.
    private void UpdateMovement(float dt)
    {
        if (!m_haveMoveTarget) return;
        Vector3 to = m_moveTarget - transform.position;
        to.y = 0f;
        float step = m_character.m_walkSpeed * dt;
        if (to.magnitude <= step)
        {
            transform.position = new Vector3(m_moveTarget.x, transform.position.y, m_moveTarget.z);
            m_haveMoveTarget = false;
            return;
        }
        Vector3 dir = to.normalized;
        transform.position += dir * step;
        m_character.SetLookDir(dir);
        m_character.FaceLookDirection();
    }

    /// <summary>
    /// The run flag is ignored, and no path is searched. UpdateMovement then steps the transform
    /// straight toward the point at walking speed, whereas the game's BaseAI steers the character
    /// along a navmesh path.
    /// </summary>
    protected bool MoveTo(float dt, Vector3 point, float dist, bool run)
    {
        if (Vector3.Distance(new Vector3(point.x, transform.position.y, point.z), transform.position) <= dist)
        {
            m_haveMoveTarget = false;
            return true;
        }
        m_moveTarget = point;
        m_haveMoveTarget = true;
        return false;
    }

    // Picks a new spot near home now and then and strolls to it.
    protected void IdleMovement(float dt)
    {
        m_randomMoveUpdateTimer += dt;
        if (m_randomMoveUpdateTimer > m_randomMoveInterval)
        {
            m_randomMoveUpdateTimer = 0f;
            Vector2 offset = UnityEngine.Random.insideUnitCircle * m_randomMoveRange;
            m_randomMoveTarget = m_spawnPoint + new Vector3(offset.x, 0f, offset.y);
        }
        if (m_randomMoveTarget != Vector3.zero) MoveTo(dt, m_randomMoveTarget, 0.5f, false);
    }

    // Runs away from 'from': a spot 25 units off in the opposite direction, renewed every few seconds.
    protected bool Flee(float dt, Vector3 from)
    {
        float now = Time.time;
        if (now - m_fleeTargetUpdateTime > 2f)
        {
            m_fleeTargetUpdateTime = now;
            Vector3 away = transform.position - from;
            away.y = 0f;
            if (away.sqrMagnitude < 0.01f) away = transform.forward;
            m_fleeTarget = transform.position + away.normalized * 25f;
        }
        return MoveTo(dt, m_fleeTarget, 1f, true);
    }

    protected void SetAlerted(bool alert)
    {
        m_alerted = alert;
    }

}
