// Stand-in for the game's GameCamera: the camera that follows the local player from behind and
// above; it can be shaken.
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_distance = 4f;
    public float m_height = 1.8f;

    private float m_shakeIntensity;

    private void Awake() { instance = this; }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Transform target = player.transform;
        transform.position = target.position + Vector3.up * m_height - target.forward * m_distance;
        transform.rotation = target.rotation;
        m_shakeIntensity = Mathf.Max(0f, m_shakeIntensity - Time.deltaTime);
    }

    // A shake felt by a camera within range of the point, weaker further away.
    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        float distance = Vector3.Distance(point, transform.position);
        if (distance > range) return;
        m_shakeIntensity = Mathf.Max(m_shakeIntensity, strength * (1f - distance / range));
    }
}
