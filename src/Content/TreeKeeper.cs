/*
 * The server's side of the Great Tree: it holds every character's tree record for the world, in
 * <world>.tree.json beside the world's save, and answers each player's requests. A request names the
 * character and the level its skills reach; the record keeps the higher level, the request is
 * checked against TreeRules and carried out, and the record goes back with a message. Files named
 * <world>.tree.*.json, left by an older copy of the world, are folded in when the records load: they
 * raise level, deeds and bosses but leave the build alone. The records are written when the world
 * is saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CysaRa.Content
{
    /// <summary>The tree records a server keeps, and the requests it carries out.</summary>
    internal static class TreeKeeper
    {
        internal const string AskRpc = "CysaRa_TreeAsk";
        internal const string StateRpc = "CysaRa_TreeState";
        internal const int Format = 1;

        private static Dictionary<long, TreeRecord> _records;
        private static string _world;

        internal static string FilePath(string world)
        {
            return Path.Combine(World.GetWorldSavePath(), world + ".tree.json");
        }

        /// <summary>The records of the world being played, read on first use.</summary>
        internal static Dictionary<long, TreeRecord> Records()
        {
            string world = ZNet.instance != null ? ZNet.instance.GetWorldName() ?? "" : "";
            if (_records != null && _world == world)
            {
                return _records;
            }
            _records = new Dictionary<long, TreeRecord>();
            _world = world;
            string path = FilePath(world);
            try
            {
                if (File.Exists(path))
                {
                    TreeRecords.Parse(File.ReadAllText(path), _records);
                }
                if (Directory.Exists(Path.GetDirectoryName(path)))
                {
                    foreach (string left in Directory.GetFiles(Path.GetDirectoryName(path), world + ".tree.*.json"))
                    {
                        Dictionary<long, TreeRecord> other = new Dictionary<long, TreeRecord>();
                        TreeRecords.Parse(File.ReadAllText(left), other);
                        TreeRecords.Merge(_records, other);
                        Plugin.Log?.LogInfo("Folded the tree records left in " + Path.GetFileName(left) + " into " + Path.GetFileName(path) + ".");
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("Could not read the tree records of " + world + ": " + e.Message);
            }
            return _records;
        }

        /// <summary>Writes the records with the world; nothing before they were read.</summary>
        internal static void Save()
        {
            if (_records == null || ZNet.instance == null || !ZNet.instance.IsServer() || ZNet.instance.GetWorldName() != _world)
            {
                return;
            }
            string path = FilePath(_world);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, TreeRecords.ToJson(_records.Values, Format));
        }

        /// <summary>A request: op, its argument, the character's id and name, and its skills' level.</summary>
        internal static void Asked(long sender, ZPackage package)
        {
            TreeDef def = GreatTree.Def;
            if (def == null || ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            string op = package.ReadString();
            string arg = package.ReadString();
            long id = package.ReadLong();
            string name = package.ReadString();
            int level = package.ReadInt();
            if (id == 0)
            {
                return;
            }
            Dictionary<long, TreeRecord> records = Records();
            TreeRecord record;
            if (!records.TryGetValue(id, out record))
            {
                // A new character gets the free resets and moves the tree gives.
                record = new TreeRecord { Id = id, FreeResets = def.FreeResets, FreeMoves = def.FreeMoves, Seeded = 1 };
                records[id] = record;
            }
            record.Name = name;
            record.Host = _world;
            record.Level = Math.Max(record.Level, Math.Min(level, def.LevelTop));
            List<string> say = new List<string>();
            // Switching a town for the whole world is for admins; the map offers it to them alone,
            // and the server holds to that too.
            if (op == "switch" && !Admin(sender))
            {
                Say(say, "qoladmin_admin_only");
            }
            else
            {
                Apply(def, record, op, arg, say);
            }
            ZPackage answer = new ZPackage();
            answer.Write(TreeRecords.ToJson(new[] { record }, Format));
            answer.Write(say.Count > 0 ? say[0] : "");
            answer.Write(string.Join("\n", say.Count > 1 ? say.GetRange(1, say.Count - 1).ToArray() : new string[0]));
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, StateRpc, answer);
        }

        /// <summary>Carries out one request on the record; say gets a message key and its values.</summary>
        internal static void Apply(TreeDef def, TreeRecord record, string op, string arg, List<string> say)
        {
            HashSet<string> off = GreatTree.Off;
            TreeNodeDef node = def.Of(arg);
            switch (op)
            {
                case "take":
                    if (node == null)
                    {
                        return;
                    }
                    GreatTree.Spot state = TreeRules.StateOf(def, record, off, node);
                    if (state == GreatTree.Spot.Open)
                    {
                        Take(record, node.Id);
                        Say(say, "tree_msg_taken", GreatTree.NodeName(node));
                    }
                    else
                    {
                        Say(say, state == GreatTree.Spot.Short ? "tree_msg_short" : state == GreatTree.Spot.Locked ? "tree_msg_locked" : "tree_msg_barred",
                            GreatTree.NodeName(node));
                    }
                    return;
                case "path":
                    int cost;
                    List<string> path = TreeRules.PathFrom(def, record, off, arg, out cost);
                    if (path.Count == 0)
                    {
                        Say(say, "tree_msg_no_path");
                    }
                    else if (TreeRules.Over(def, record) > 0 || cost > TreeRules.Available(def, record))
                    {
                        Say(say, "tree_msg_short", GreatTree.NodeName(node));
                    }
                    else
                    {
                        foreach (string step in path)
                        {
                            Take(record, step);
                        }
                        Say(say, "tree_msg_path", path.Count.ToString(CultureInfo.InvariantCulture), cost.ToString(CultureInfo.InvariantCulture));
                    }
                    return;
                case "back":
                    if (TreeRules.CanTakeBack(def, record, node))
                    {
                        record.Nodes.Remove(node.Id);
                        record.TakenAt.Remove(node.Id);
                        Say(say, "tree_msg_back", GreatTree.NodeName(node));
                    }
                    else if (node != null)
                    {
                        Say(say, "tree_msg_no_back", GreatTree.NodeName(node));
                    }
                    return;
                case "reset":
                    Reset(def, record, say);
                    return;
                case "start":
                    Start(def, record, arg, say);
                    return;
                case "moved":
                    if (arg == "1")
                    {
                        TreeMove move = Rebuild(def, record, off);
                        Say(say, "tree_msg_rebuilt", move.Rebuilt.ToString(CultureInfo.InvariantCulture), move.Back.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        record.OldBuild.Clear();
                        Say(say, "tree_msg_fresh");
                    }
                    return;
                case "follow":
                    int taken = Follow(def, record, off, arg.Split(','));
                    Say(say, "tree_msg_followed", taken.ToString(CultureInfo.InvariantCulture));
                    return;
                case "switch":
                    if (node != null && ZoneSystem.instance != null)
                    {
                        bool wasOff = TreeRules.WorldKey(GreatTree.OffKey + node.Id);
                        if (wasOff)
                        {
                            ZoneSystem.instance.RemoveGlobalKey(GreatTree.OffKey + node.Id);
                        }
                        else
                        {
                            ZoneSystem.instance.SetGlobalKey(GreatTree.OffKey + node.Id);
                        }
                        Say(say, wasOff ? "tree_msg_switched_on" : "tree_msg_switched_off", GreatTree.NodeName(node));
                    }
                    return;
            }
        }

        /// <summary>The host's own requests, or a player whose id is on the server's admin list.</summary>
        private static bool Admin(long sender)
        {
            if (sender == ZNet.instance.GetUID())
            {
                return true;
            }
            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            return peer != null && peer.m_socket != null && ZNet.instance.IsAdmin(peer.m_socket.GetHostName());
        }

        private static void Say(List<string> say, string key, params string[] values)
        {
            say.Clear();
            say.Add(key);
            say.AddRange(values);
        }

        private static void Take(TreeRecord record, string id)
        {
            record.Nodes.Add(id);
            record.TakenAt[id] = DateTime.UtcNow.Ticks;
        }

        /// <summary>A free reset when one is left, else one after the wait; the whole build goes.</summary>
        private static void Reset(TreeDef def, TreeRecord record, List<string> say)
        {
            if (record.FreeResets > 0)
            {
                record.FreeResets--;
            }
            else if (def.ResetMinutes > 0 && record.ResetAt + def.ResetMinutes * 60L * TimeSpan.TicksPerSecond > DateTime.UtcNow.Ticks)
            {
                Say(say, "tree_msg_reset_wait", def.ResetMinutes.ToString(CultureInfo.InvariantCulture));
                return;
            }
            int back = TreeRules.Cost(def, record.Nodes);
            record.Nodes.Clear();
            record.TakenAt.Clear();
            record.OldBuild.Clear();
            record.Resets++;
            record.ResetAt = DateTime.UtcNow.Ticks;
            Say(say, "tree_msg_reset", back.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Starts in a district. With a build held it is a move: the build is kept aside as the old
        /// build, to be rebuilt from the new start or let go.
        /// </summary>
        private static void Start(TreeDef def, TreeRecord record, string regionId, List<string> say)
        {
            TreeRegionDef region = def.RegionDef(regionId);
            if (region == null || !def.Starts.ContainsKey(region.Start) || region.Id == record.Start)
            {
                Say(say, "tree_msg_no_start");
                return;
            }
            if (record.Nodes.Count > 0)
            {
                if (record.FreeMoves > 0)
                {
                    record.FreeMoves--;
                }
                record.OldBuild.Clear();
                record.OldBuild.AddRange(record.Nodes.GetRange(0, Math.Min(record.Nodes.Count, TreeRecords.MaxIds)));
                record.Nodes.Clear();
                record.TakenAt.Clear();
                record.Moved++;
            }
            record.Start = region.Id;
            Say(say, record.OldBuild.Count > 0 ? "tree_msg_moved" : "tree_msg_started", GreatTree.Text(region.Name, region.Id));
        }

        /// <summary>Takes back, from the new start, every town of the old build that roads and points allow.</summary>
        internal static TreeMove Rebuild(TreeDef def, TreeRecord record, ICollection<string> off)
        {
            TreeMove move = new TreeMove { OldPoints = TreeRules.Cost(def, record.OldBuild), Start = TreeRules.StartOf(def, record) };
            move.Kept.AddRange(Takeable(def, record, off, record.OldBuild));
            move.KeptPoints = TreeRules.Cost(def, move.Kept);
            move.Rebuilt = move.Kept.Count;
            record.OldBuild.Clear();
            return move;
        }

        private static int Follow(TreeDef def, TreeRecord record, ICollection<string> off, IEnumerable<string> plan)
        {
            return Takeable(def, record, off, new List<string>(plan)).Count;
        }

        /// <summary>Takes the listed towns as they open, in list order, until none more can be taken.</summary>
        private static List<string> Takeable(TreeDef def, TreeRecord record, ICollection<string> off, List<string> wanted)
        {
            List<string> taken = new List<string>();
            bool grew = true;
            while (grew)
            {
                grew = false;
                foreach (string id in wanted)
                {
                    TreeNodeDef node = def.Of(id);
                    if (node != null && TreeRules.StateOf(def, record, off, node) == GreatTree.Spot.Open)
                    {
                        Take(record, id);
                        taken.Add(id);
                        grew = true;
                    }
                }
            }
            return taken;
        }
    }
}
