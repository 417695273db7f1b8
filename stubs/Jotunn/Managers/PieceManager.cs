// Stand-in for Jotunn.Managers: the build pieces a mod adds. Each piece's prefab is added to the
// PrefabManager; once the game's ObjectDB exists the piece gets its cost from its config and goes
// into its piece table, and OnPiecesRegistered is raised for each new ObjectDB.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private static PieceManager _instance;
        public static PieceManager Instance { get { return _instance ?? (_instance = new PieceManager()); } }

        /// <summary>Raised after the added pieces went into the game's piece tables.</summary>
        public static event Action OnPiecesRegistered;

        internal readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        /// <summary>False when the piece is not whole or one of that name is already added.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || customPiece.PiecePrefab == null || customPiece.Piece == null || string.IsNullOrEmpty(customPiece.PieceTable))
            {
                PrefabManager.Log.LogWarning("Tried to add a piece without a prefab, a Piece or a piece table");
                return false;
            }
            string name = customPiece.PiecePrefab.name;
            if (Pieces.Exists(x => x.PiecePrefab.name == name))
            {
                PrefabManager.Log.LogWarning("Piece " + name + " already exists");
                return false;
            }
            Pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(new CustomPrefab(customPiece.PiecePrefab, customPiece.FixReference));
            if (ObjectDB.instance != null) Register(ObjectDB.instance, customPiece);
            return true;
        }

        /// <summary>The piece table of that name, or of the tool item of that name; null when there is none.</summary>
        public PieceTable GetPieceTable(string name)
        {
            if (ObjectDB.instance == null || string.IsNullOrEmpty(name)) return null;
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                PieceTable table = drop?.m_itemData?.m_shared?.m_buildPieces;
                if (table != null && (table.name == name || item.name == name)) return table;
            }
            return null;
        }

        /// <summary>Puts every added piece into its piece table, then raises OnPiecesRegistered.</summary>
        internal void RegisterAll()
        {
            if (ObjectDB.instance == null) return;
            foreach (CustomPiece custom in Pieces) Register(ObjectDB.instance, custom);
            PrefabManager.Raise(OnPiecesRegistered, nameof(OnPiecesRegistered));
        }

        private void Register(ObjectDB db, CustomPiece custom)
        {
            PieceTable table = GetPieceTable(custom.PieceTable);
            if (table == null)
            {
                PrefabManager.Log.LogWarning("Piece " + custom.PiecePrefab.name + " has no piece table " + custom.PieceTable);
                return;
            }
            custom.ApplyRequirements(db);
            if (!table.m_pieces.Contains(custom.PiecePrefab)) table.m_pieces.Add(custom.PiecePrefab);
        }
    }
}
