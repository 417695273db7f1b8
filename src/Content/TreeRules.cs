/*
 * The rules of the Great Tree over one character's record, the same for the player who asks and
 * the server that answers. Points come from the tree level, the world's bosses, the character's
 * own bosses, deeds and the free points; a floor tops them up and a ceiling caps them, both by the
 * number of bosses beaten. A town is open when a road joins it to the build or the start, nothing
 * bars it and the points cover it; a refund is allowed while the rest of the build stays joined to
 * the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>Points, states, paths and refunds.</summary>
    internal static class TreeRules
    {
        /// <summary>Where a character's points come from, and the cap on them.</summary>
        internal sealed class Points
        {
            internal int FromLevels;
            internal int FromBosses;
            internal int FromMidgardBosses;
            internal int FromDeeds;
            internal int FromFloors;
            internal int FromFree;
            internal int Raw;
            internal int Ceiling;
            internal int NextCeiling;

            /// <summary>Raw, capped at the ceiling.</summary>
            internal int Earned;
        }

        internal static bool WorldKey(string key)
        {
            return ZoneSystem.instance != null && key.Length > 0 && ZoneSystem.instance.GetGlobalKey(key);
        }

        internal static int BossesBeaten(TreeDef def)
        {
            int beaten = 0;
            foreach (string key in def.Bosses)
            {
                if (WorldKey(key))
                {
                    beaten++;
                }
            }
            return beaten;
        }

        /// <summary>The skill total that reaches a tree level: CurveBase * level ^ CurveSteep, rounded up.</summary>
        internal static int Need(TreeDef def, int level)
        {
            return Mathf.CeilToInt(def.CurveBase * Mathf.Pow(level, def.CurveSteep));
        }

        /// <summary>The highest level a skill total reaches, up to the top level.</summary>
        internal static int LevelFor(TreeDef def, int skillTotal)
        {
            int level = 0;
            while (level < def.LevelTop && Need(def, level + 1) <= skillTotal)
            {
                level++;
            }
            return level;
        }

        private static int ByBosses(int[] table, int bosses)
        {
            return table[Math.Min(Math.Max(0, bosses), table.Length - 1)];
        }

        internal static Points Tally(TreeDef def, TreeRecord record)
        {
            int bosses = BossesBeaten(def);
            Points points = new Points
            {
                FromLevels = record.Level * def.PerLevel,
                FromBosses = bosses * def.PerBoss,
                FromMidgardBosses = record.MidgardBosses.Count * def.PerMidgardBoss,
                FromDeeds = record.Deeds,
                FromFree = def.Free,
                Ceiling = ByBosses(def.Ceilings, bosses),
                NextCeiling = ByBosses(def.Ceilings, bosses + 1)
            };
            int sum = points.FromLevels + points.FromBosses + points.FromMidgardBosses + points.FromDeeds + points.FromFree;
            // The floor tops a late character up to what the world's progress promises.
            points.FromFloors = Math.Max(0, ByBosses(def.Floors, bosses) - sum);
            points.Raw = sum + points.FromFloors;
            points.Earned = Math.Min(points.Raw, points.Ceiling);
            return points;
        }

        internal static int Cost(TreeDef def, IEnumerable<string> ids)
        {
            int cost = 0;
            foreach (string id in ids)
            {
                TreeNodeDef node = def.Of(id);
                cost += node != null ? node.Cost : 0;
            }
            return cost;
        }

        internal static int Available(TreeDef def, TreeRecord record)
        {
            return Math.Max(0, Tally(def, record).Earned - Cost(def, record.Nodes));
        }

        /// <summary>Points held past what is earned, after a ceiling fell or points were lost.</summary>
        internal static int Over(TreeDef def, TreeRecord record)
        {
            return Math.Max(0, Cost(def, record.Nodes) - Tally(def, record).Earned);
        }

        /// <summary>The start the build grows from: the chosen district's, or the root.</summary>
        internal static string StartOf(TreeDef def, TreeRecord record)
        {
            TreeRegionDef region = record.Start.Length > 0 ? def.RegionDef(record.Start) : null;
            return region != null && def.Starts.ContainsKey(region.Start) ? region.Start : def.Root;
        }

        /// <summary>Whether anything other than roads and points keeps the town from being taken.</summary>
        private static GreatTree.Spot Barred(TreeDef def, ICollection<string> off, TreeNodeDef node)
        {
            if (off.Contains(node.Id))
            {
                return GreatTree.Spot.Off;
            }
            if (node.Bosses > BossesBeaten(def))
            {
                return GreatTree.Spot.Bosses;
            }
            if (node.Needs.Length > 0 && !WorldKey(node.Needs))
            {
                return GreatTree.Spot.Needs;
            }
            return GreatTree.Spot.Open;
        }

        internal static GreatTree.Spot StateOf(TreeDef def, TreeRecord record, ICollection<string> off, TreeNodeDef node)
        {
            if (record.Nodes.Contains(node.Id))
            {
                return off.Contains(node.Id) ? GreatTree.Spot.OffOwned : GreatTree.Spot.Owned;
            }
            GreatTree.Spot barred = Barred(def, off, node);
            if (barred != GreatTree.Spot.Open)
            {
                return barred;
            }
            string start = StartOf(def, record);
            bool joined = false;
            foreach (string other in def.Neighbours(node.Id))
            {
                joined |= other == start || record.Nodes.Contains(other);
            }
            if (!joined)
            {
                return GreatTree.Spot.Locked;
            }
            return node.Cost > Available(def, record) ? GreatTree.Spot.Short : GreatTree.Spot.Open;
        }

        /// <summary>
        /// The cheapest run of towns not yet held that joins the build or the start to the town,
        /// nearest first and the town last, with its total cost. Empty, at cost 0, for a town held
        /// already, a start, or one no road reaches past barred towns.
        /// </summary>
        internal static List<string> PathFrom(TreeDef def, TreeRecord record, ICollection<string> off, string id, out int cost)
        {
            cost = 0;
            List<string> path = new List<string>();
            if (def.Of(id) == null || record.Nodes.Contains(id))
            {
                return path;
            }
            Dictionary<string, int> best = new Dictionary<string, int>(StringComparer.Ordinal);
            Dictionary<string, string> from = new Dictionary<string, string>(StringComparer.Ordinal);
            List<string> open = new List<string>();
            best[StartOf(def, record)] = 0;
            open.Add(StartOf(def, record));
            foreach (string held in record.Nodes)
            {
                best[held] = 0;
                open.Add(held);
            }
            while (open.Count > 0)
            {
                // The nearest open place next; the tree is small, so a list does.
                string here = open[0];
                foreach (string candidate in open)
                {
                    if (best[candidate] < best[here])
                    {
                        here = candidate;
                    }
                }
                open.Remove(here);
                if (here == id)
                {
                    break;
                }
                foreach (string next in def.Neighbours(here))
                {
                    TreeNodeDef node = def.Of(next);
                    if (node == null || record.Nodes.Contains(next) || Barred(def, off, node) != GreatTree.Spot.Open)
                    {
                        continue;
                    }
                    int through = best[here] + node.Cost;
                    int known;
                    if (!best.TryGetValue(next, out known) || through < known)
                    {
                        best[next] = through;
                        from[next] = here;
                        if (!open.Contains(next))
                        {
                            open.Add(next);
                        }
                    }
                }
            }
            if (!from.ContainsKey(id))
            {
                return path;
            }
            for (string step = id; from.ContainsKey(step); step = from[step])
            {
                path.Insert(0, step);
            }
            cost = best[id];
            return path;
        }

        /// <summary>True for a held town whose loss leaves every other held town joined to the start.</summary>
        internal static bool CanTakeBack(TreeDef def, TreeRecord record, TreeNodeDef node)
        {
            if (node == null || !record.Nodes.Contains(node.Id))
            {
                return false;
            }
            HashSet<string> left = new HashSet<string>(record.Nodes, StringComparer.Ordinal);
            left.Remove(node.Id);
            HashSet<string> reached = new HashSet<string>(StringComparer.Ordinal);
            Queue<string> walk = new Queue<string>();
            walk.Enqueue(StartOf(def, record));
            while (walk.Count > 0)
            {
                foreach (string next in def.Neighbours(walk.Dequeue()))
                {
                    if (left.Contains(next) && reached.Add(next))
                    {
                        walk.Enqueue(next);
                    }
                }
            }
            return reached.Count == left.Count;
        }
    }
}
