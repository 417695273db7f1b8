// Stand-in for the game's TimedDestruction: removes its object after m_timeout seconds.
using UnityEngine;

public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake;

    private void Awake()
    {
        if (m_triggerOnAwake) Trigger();
    }

    public void Trigger()
    {
        Invoke("DestroyNow", m_timeout);
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
