// Stand-in for the game's PrivateArea: a ward. While enabled, only its builder and the players it
// permits may build, open or take down things within its radius.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public string m_name = "Guard stone";
    public float m_radius = 10f;
    public bool m_enabledByDefault;

    private ZNetView m_nview;
    private Piece m_piece;

    private static readonly int s_enabled = "enabled".GetStableHashCode();

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    private bool IsEnabled()
    {
        return m_nview != null && m_nview.GetZDO() != null ? m_nview.GetZDO().GetBool(s_enabled, m_enabledByDefault) : m_enabledByDefault;
    }

    private bool IsPermitted(long playerID)
    {
        return m_piece != null && m_piece.GetCreator() == playerID;
    }

    private bool IsInside(Vector3 point, float radius)
    {
        return Utils.DistanceXZ(transform.position, point) < m_radius + radius;
    }

    // Whether the local player may act at the point; with flash, a refusal is told.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        Player player = Player.m_localPlayer;
        long id = player != null ? player.GetPlayerID() : 0L;
        foreach (PrivateArea area in m_allAreas)
        {
            if (area == null || !area.IsEnabled() || !area.IsInside(point, radius)) continue;
            if (!area.IsPermitted(id))
            {
                if (flash && player != null) player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                return false;
            }
        }
        return true;
    }
}
