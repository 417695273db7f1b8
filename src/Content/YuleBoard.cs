/*
 * The Yule pieces for the title screen, taken off the first build board (a tool's piece table)
 * that holds any of them. Only their looks are copied, so nothing of the pieces runs on the menu.
 * Found names the board they came off.
 */
using System;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class YuleBoard
    {
        private static readonly string[] Pieces = { "piece_xmastree", "piece_xmascrown", "piece_xmasgarland" };

        /// <summary>
        /// The board the Yule pieces came off, or not found.
        /// </summary>
        internal static string Found = "not found";

        /// <summary>
        /// Puts the looks of the Yule pieces under the given place, a metre and a half apart.
        /// </summary>
        internal static void Dress(Transform under)
        {
            Found = "not found";
            if (ObjectDB.instance == null)
            {
                return;
            }
            foreach (var item in ObjectDB.instance.m_items)
            {
                var drop = item != null ? item.GetComponent<ItemDrop>() : null;
                var board = drop != null ? drop.m_itemData.m_shared.m_buildPieces : null;
                if (board == null)
                {
                    continue;
                }
                var placed = 0;
                foreach (var piece in board.m_pieces)
                {
                    if (piece == null || Array.IndexOf(Pieces, piece.name) < 0)
                    {
                        continue;
                    }
                    var look = new GameObject(piece.name);
                    look.transform.SetParent(under, false);
                    look.transform.localPosition = new Vector3(placed * 1.5f, 0f, 0f);
                    foreach (var mesh in piece.GetComponentsInChildren<MeshFilter>(true))
                    {
                        var part = new GameObject(mesh.name);
                        part.transform.SetParent(look.transform, false);
                        part.transform.localPosition = piece.transform.InverseTransformPoint(mesh.transform.position);
                        part.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
                        var shown = mesh.GetComponent<MeshRenderer>();
                        if (shown != null)
                        {
                            part.AddComponent<MeshRenderer>().sharedMaterials = shown.sharedMaterials;
                        }
                    }
                    placed++;
                }
                if (placed > 0)
                {
                    Found = board.name;
                    return;
                }
            }
        }
    }
}
