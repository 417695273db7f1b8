// Stand-in for the game's Hud: the in-game overlay. Its root object holds the panels; the user
// can hide it. Nothing is drawn by the stand-in.
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;

    private bool m_userHidden;

    private void Awake()
    {
        instance = this;
        if (m_rootObject == null)
        {
            m_rootObject = new GameObject("hudroot");
            m_rootObject.transform.SetParent(transform, false);
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Shows the overlay unless the user hid it or there is no player to show it for.
    public void Update()
    {
        bool show = !m_userHidden && Player.m_localPlayer != null;
        if (m_rootObject.activeSelf != show) m_rootObject.SetActive(show);
    }

    public static bool IsUserHidden() { return instance != null && instance.m_userHidden; }

    public void SetUserHidden(bool hidden) { m_userHidden = hidden; }
}
