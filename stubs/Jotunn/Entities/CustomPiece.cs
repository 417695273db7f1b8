// Stand-in for Jotunn.Entities: a build piece a mod adds, with the config that names its piece table,
// its build menu tab, its station and its cost.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        /// <summary>The name of the piece table (or tool) it is built with.</summary>
        public string PieceTable { get; set; }
        public bool FixReference { get; set; }

        private readonly PieceConfig _config;

        /// <summary>Takes the config's name, description and tab now; the station and cost are read once the game's prefabs exist.</summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab != null ? piecePrefab.GetComponent<Piece>() : null;
            FixReference = fixReference;
            _config = pieceConfig;
            PieceTable = pieceConfig?.PieceTable;
            if (Piece != null && pieceConfig != null)
            {
                if (pieceConfig.Name != null) Piece.m_name = pieceConfig.Name;
                if (pieceConfig.Description != null) Piece.m_description = pieceConfig.Description;
                Piece.PieceCategory category;
                if (pieceConfig.Category != null && Enum.TryParse(pieceConfig.Category, out category)) Piece.m_category = category;
            }
        }

        /// <summary>Sets the piece's station, and its cost from the config's requirements, with the items of the game's ObjectDB.</summary>
        internal void ApplyRequirements(ObjectDB db)
        {
            if (Piece == null || _config == null) return;
            if (!string.IsNullOrEmpty(_config.CraftingStation))
                Piece.m_craftingStation = Managers.PrefabManager.Cache.GetPrefab<GameObject>(_config.CraftingStation)?.GetComponent<CraftingStation>();
            if (_config.Requirements == null) return;
            var resources = new List<Piece.Requirement>();
            foreach (RequirementConfig requirement in _config.Requirements)
            {
                GameObject item = requirement != null ? db.GetItemPrefab(requirement.Item) : null;
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                if (drop == null)
                {
                    Managers.PrefabManager.Log.LogWarning("Piece " + PiecePrefab.name + " needs item " + requirement?.Item + ", which the game does not have");
                    continue;
                }
                resources.Add(new Piece.Requirement { m_resItem = drop, m_amount = requirement.Amount, m_recover = requirement.Recover });
            }
            Piece.m_resources = resources.ToArray();
        }
    }
}
