/*
 * The Great Tree as its definition gives it: the towns, starts, districts, clusters and roads, and
 * the numbers the points follow (the level curve, the points per level and boss, the ceilings and
 * floors by bosses beaten, and the prices of resets, moves and refunds). TreeModel.Build fills it
 * from the embedded JSON; Of, RegionDef and Neighbours look things up by id.
 */
using System;
using System.Collections.Generic;

namespace CysaRa.Content
{
    /// <summary>The definition of the tree.</summary>
    internal sealed class TreeDef
    {
        /// <summary>True when every town has a place on the map.</summary>
        internal bool IsMap;
        internal string Root = "";
        internal readonly List<TreeNodeDef> Nodes = new List<TreeNodeDef>();
        internal readonly Dictionary<string, TreeStartDef> Starts = new Dictionary<string, TreeStartDef>(StringComparer.Ordinal);
        internal readonly List<TreeRegionDef> Regions = new List<TreeRegionDef>();
        internal readonly List<TreeEdgeDef> Edges = new List<TreeEdgeDef>();
        internal readonly Dictionary<string, TreeClusterDef> Clusters = new Dictionary<string, TreeClusterDef>(StringComparer.Ordinal);

        /// <summary>Map radius by kind, over the map's own sizes.</summary>
        internal readonly Dictionary<string, float> Sizes = new Dictionary<string, float>(StringComparer.Ordinal);

        /// <summary>The readable name of each world key a town needs.</summary>
        internal readonly Dictionary<string, string> Features = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>The skill total for level L is CurveBase * L ^ CurveSteep.</summary>
        internal float CurveBase = 10f;
        internal float CurveSteep = 1.25f;
        internal int LevelTop = 60;
        internal int PerLevel = 1;
        internal int PerBoss = 3;
        internal int PerMidgardBoss = 2;
        internal int Free;

        /// <summary>The most points, and the least, by the number of bosses beaten.</summary>
        internal int[] Ceilings = { 1000 };
        internal int[] Floors = { 0 };

        /// <summary>The world keys that mark the bosses beaten.</summary>
        internal readonly List<string> Bosses = new List<string>();

        /// <summary>Coins for a reset, a move of the start and a refund; 0 is free.</summary>
        internal int ResetPrice;
        internal int MovePrice;
        internal int BackPrice;

        /// <summary>How long a paid reset waits after the last reset.</summary>
        internal int ResetMinutes;

        /// <summary>Free resets and moves each new character gets.</summary>
        internal int FreeResets;
        internal int FreeMoves;

        private Dictionary<string, TreeNodeDef> _byId;
        private Dictionary<string, List<string>> _links;

        /// <summary>The town of that id, or <c>null</c> for a start, an unknown id or null.</summary>
        internal TreeNodeDef Of(string id)
        {
            if (_byId == null)
            {
                _byId = new Dictionary<string, TreeNodeDef>(StringComparer.Ordinal);
                foreach (TreeNodeDef node in Nodes)
                {
                    _byId[node.Id] = node;
                }
            }
            TreeNodeDef found;
            return id != null && _byId.TryGetValue(id, out found) ? found : null;
        }

        internal TreeRegionDef RegionDef(string id)
        {
            foreach (TreeRegionDef region in Regions)
            {
                if (region.Id == id)
                {
                    return region;
                }
            }
            return null;
        }

        /// <summary>Every town or start one road away, by edges and links alike.</summary>
        internal List<string> Neighbours(string id)
        {
            if (_links == null)
            {
                _links = new Dictionary<string, List<string>>(StringComparer.Ordinal);
                foreach (TreeEdgeDef edge in Edges)
                {
                    Join(edge.A, edge.B);
                }
                foreach (TreeNodeDef node in Nodes)
                {
                    foreach (string other in node.Links)
                    {
                        Join(node.Id, other);
                    }
                }
            }
            List<string> found;
            return id != null && _links.TryGetValue(id, out found) ? found : new List<string>();
        }

        private void Join(string a, string b)
        {
            // A road given both as an edge and as a link counts once.
            if (!Side(a).Contains(b))
            {
                Side(a).Add(b);
                Side(b).Add(a);
            }
        }

        private List<string> Side(string id)
        {
            List<string> list;
            if (!_links.TryGetValue(id, out list))
            {
                list = new List<string>();
                _links[id] = list;
            }
            return list;
        }
    }
}
