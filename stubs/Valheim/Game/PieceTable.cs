// Stand-in for the game's PieceTable: the pieces a build tool (hammer, cultivator) offers.
using System.Collections.Generic;
using UnityEngine;

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();

    private List<List<Piece>> m_availablePiecesByCategory = new List<List<Piece>>();

    // Sorts the pieces the player may build by category.
    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePiecesByCategory.Clear();
        for (int i = 0; i < (int)Piece.PieceCategory.Max; i++) m_availablePiecesByCategory.Add(new List<Piece>());
        foreach (GameObject go in m_pieces)
        {
            Piece piece = go != null ? go.GetComponent<Piece>() : null;
            if (piece == null || !piece.m_enabled) continue;
            int category = (int)piece.m_category;
            if (category < 0 || category >= m_availablePiecesByCategory.Count) category = 0;
            m_availablePiecesByCategory[category].Add(piece);
        }
    }

    // The stand-in's menu has one tab: every category's available pieces.
    public List<Piece> GetPiecesInSelectedCategory()
    {
        List<Piece> pieces = new List<Piece>();
        foreach (List<Piece> category in m_availablePiecesByCategory) pieces.AddRange(category);
        return pieces;
    }
}
