// Stand-in for the game's Piece: a buildable thing, its cost (Requirement), biome limit and who
// built it. Every live piece is listed so pieces near a point can be found.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        BuildingWorkbench = 2,
        BuildingStonecutter = 3,
        Furniture = 4,
        Feasts = 5,
        Food = 6,
        Meads = 7,
        Max = 8,
        All = 100
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

    }

    private static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public Heightmap.Biome m_onlyInBiome;
    public bool m_cultivatedGroundOnly;
    public bool m_canBeRemoved = true;

    private ZNetView m_nview;
    private long m_creator;

    private void Awake()
    {
        s_allPieces.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.GetZDO() != null)
            m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L);
    }

    private void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
        {
            if (piece != null && piece.gameObject.activeInHierarchy && Vector3.Distance(p, piece.transform.position) < radius)
                pieces.Add(piece);
        }
    }

    public void SetCreator(long uid, Splatform.PlatformUserID platformUserID)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public long GetCreator()
    {
        return m_creator;
    }

    public bool IsPlacedByPlayer()
    {
        return GetCreator() != 0L;
    }

    /// <summary>
    /// Only the m_canBeRemoved flag decides removal in this stub; in the game a chest that still
    /// holds items cannot be taken down.
    /// </summary>
    public bool CanBeRemoved()
    {
        return m_canBeRemoved;
    }

    // Drops what the piece cost (the recoverable part) where it stands.
    public void DropResources()
    {
        foreach (Requirement req in m_resources)
        {
            if (req == null || req.m_resItem == null || !req.m_recover || req.m_amount <= 0) continue;
            ItemDrop.DropItem(req.m_resItem.m_itemData.Clone(), req.m_amount, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        }
    }
}
