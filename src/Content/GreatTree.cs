/*
 * The Great Tree as the local player sees it: the definition, shipped as embedded JSON, and this
 * character's record as the server last sent it. The map reads the build, the points and each
 * town's state from here, and every change it asks for (take, path, refund, start, reset, the old
 * build after a move, following the plan, switching a town off) goes as a request through the
 * game's routed calls to the server, where TreeKeeper holds the player's record and answers with
 * it. Each answer, and each change of the plan, moves ViewVersion on, which is what the map
 * recolours on. Tick runs with the local player: it opens and closes the map on its key and keeps
 * the map going.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace CysaRa.Content
{
    /// <summary>The tree's state for the local player, and the requests that change it.</summary>
    internal static class GreatTree
    {
        /// <summary>What a town is to the current build, and how the map colours it.</summary>
        internal enum Spot
        {
            Locked,
            Open,
            Short,
            Owned,
            Off,
            OffOwned,
            Needs,
            Bosses
        }

        private const string DefResource = "CysaRa.Trees.great_tree.json";

        /// <summary>A world key per town an admin switched off; the world keeps it.</summary>
        internal const string OffKey = "cysara_tree_off_";

        /// <summary>The skill tree setting; bound with the other settings.</summary>
        internal static Synced<bool> Enabled;

        internal static bool MapOn
        {
            get { return Enabled != null && Enabled.Value; }
        }

        private static TreeDef _def;
        private static bool _defTried;

        /// <summary>The tree from the embedded definition, or <c>null</c> when it cannot be read.</summary>
        internal static TreeDef Def
        {
            get
            {
                if (_def == null && !_defTried)
                {
                    _defTried = true;
                    using (Stream stream = typeof(GreatTree).Assembly.GetManifestResourceStream(DefResource))
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                            {
                                _def = TreeModel.Build(reader.ReadToEnd());
                            }
                        }
                    }
                    if (_def == null)
                    {
                        Plugin.Log?.LogWarning("The Great Tree's definition " + DefResource + " could not be read, so the skill tree stays closed.");
                    }
                }
                return _def;
            }
        }

        /// <summary>This character's record as the server last sent it.</summary>
        internal static TreeRecord Mine = new TreeRecord();

        /// <summary>Moves on with every answer and every change of the plan.</summary>
        internal static int ViewVersion { get; private set; }

        /// <summary>The towns a pasted code planned, in its order.</summary>
        internal static readonly List<string> Plan = new List<string>();

        private static long _playerSeen;
        private static ZRoutedRpc _registeredOn;
        private static bool _askDue;
        private static int _offFrame = -1;
        private static readonly HashSet<string> OffSet = new HashSet<string>(StringComparer.Ordinal);

        internal static List<string> Held
        {
            get { return Mine.Nodes; }
        }

        internal static List<string> OldBuild
        {
            get { return Mine.OldBuild; }
        }

        /// <summary>The towns switched off on this world, read from its keys once a frame.</summary>
        internal static HashSet<string> Off
        {
            get
            {
                if (_offFrame != Time.frameCount)
                {
                    _offFrame = Time.frameCount;
                    OffSet.Clear();
                    if (Def != null)
                    {
                        foreach (TreeNodeDef node in Def.Nodes)
                        {
                            if (TreeRules.WorldKey(OffKey + node.Id))
                            {
                                OffSet.Add(node.Id);
                            }
                        }
                    }
                }
                return OffSet;
            }
        }

        internal static int Level
        {
            get { return Mine.Level; }
        }

        internal static int LevelTop()
        {
            return Def.LevelTop;
        }

        /// <summary>The skill total the next level asks for.</summary>
        internal static int NextLevelNeed()
        {
            return TreeRules.Need(Def, Level + 1);
        }

        internal static TreeRules.Points Tally
        {
            get { return TreeRules.Tally(Def, Mine); }
        }

        internal static int Spent
        {
            get { return TreeRules.Cost(Def, Mine.Nodes); }
        }

        internal static int Available
        {
            get { return TreeRules.Available(Def, Mine); }
        }

        internal static int Over
        {
            get { return TreeRules.Over(Def, Mine); }
        }

        internal static bool StartPicked
        {
            get { return Mine.Start.Length > 0; }
        }

        internal static string StartId
        {
            get { return TreeRules.StartOf(Def, Mine); }
        }

        /// <summary>The district started from: the chosen one, or the root's.</summary>
        internal static string StartRegion
        {
            get
            {
                if (StartPicked)
                {
                    return Mine.Start;
                }
                foreach (TreeRegionDef region in Def.Regions)
                {
                    if (region.Start == Def.Root)
                    {
                        return region.Id;
                    }
                }
                return "";
            }
        }

        internal static Spot StateOf(TreeNodeDef node)
        {
            return TreeRules.StateOf(Def, Mine, Off, node);
        }

        internal static List<string> PathFromHeld(string id, out int cost)
        {
            return TreeRules.PathFrom(Def, Mine, Off, id, out cost);
        }

        internal static bool CanTakeBack(TreeNodeDef node)
        {
            return TreeRules.CanTakeBack(Def, Mine, node);
        }

        /// <summary>Coins a refund costs.</summary>
        internal static int BackPrice(TreeNodeDef node)
        {
            return Def.BackPrice;
        }

        internal static bool FreeResetLeft
        {
            get { return Mine.FreeResets > 0; }
        }

        internal static int ResetPrice
        {
            get { return Def.ResetPrice; }
        }

        /// <summary>Seconds until a paid reset may follow the last reset.</summary>
        internal static long ResetSecondsLeft()
        {
            if (Def.ResetMinutes <= 0 || Mine.ResetAt == 0)
            {
                return 0;
            }
            long left = Mine.ResetAt + Def.ResetMinutes * 60L * TimeSpan.TicksPerSecond - DateTime.UtcNow.Ticks;
            return Math.Max(0L, left / TimeSpan.TicksPerSecond);
        }

        /// <summary>Coins a move of the start costs; nothing while free moves are left.</summary>
        internal static int MoveStartPrice()
        {
            return Mine.FreeMoves > 0 ? 0 : Def.MovePrice;
        }

        internal static bool InPlan(string id)
        {
            return Plan.Contains(id);
        }

        /// <summary>Loads a plan, or clears it with null.</summary>
        internal static void SetPlan(List<string> plan)
        {
            Plan.Clear();
            if (plan != null)
            {
                Plan.AddRange(plan);
            }
            ViewVersion++;
        }

        /// <summary>The code of the build as it stands.</summary>
        internal static string CurrentCode()
        {
            return TreeModel.Encode(Held);
        }

        internal static void Tell(string text)
        {
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, text, 0, null);
            }
        }

        /// <summary>A text from the definition, a $token in the game's language, or the fallback when empty.</summary>
        internal static string Text(string text, string fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback ?? "";
            }
            return text.StartsWith("$", StringComparison.Ordinal) && Localization.instance != null ? Localization.instance.Localize(text) : text;
        }

        internal static string NodeName(TreeNodeDef node)
        {
            return Text(node.Name, node.Id);
        }

        internal static string NodeGloss(TreeNodeDef node)
        {
            return Text(node.Gloss, "");
        }

        internal static string ClusterName(TreeNodeDef node)
        {
            TreeClusterDef cluster;
            return Def.Clusters.TryGetValue(node.Cluster, out cluster) ? Text(cluster.Name, "") : "";
        }

        internal static string RegionName(string id)
        {
            TreeRegionDef region = Def.RegionDef(id);
            return region != null ? Text(region.Name, region.Id) : id ?? "";
        }

        /// <summary>What the town gives, then its drawbacks, each flagged true.</summary>
        internal static List<KeyValuePair<string, bool>> StatLines(TreeNodeDef node)
        {
            List<KeyValuePair<string, bool>> lines = new List<KeyValuePair<string, bool>>();
            foreach (string stat in node.Stats)
            {
                lines.Add(new KeyValuePair<string, bool>(Text(stat, ""), false));
            }
            foreach (string drawback in node.Drawbacks)
            {
                lines.Add(new KeyValuePair<string, bool>(Text(drawback, ""), true));
            }
            return lines;
        }

        /// <summary>Asks the server for the record on the next tick.</summary>
        internal static void AskSoon()
        {
            _askDue = true;
        }

        internal static void SendTake(string id)
        {
            Send("take", id);
        }

        internal static void SendPath(string id)
        {
            Send("path", id);
        }

        internal static void SendBack(string id)
        {
            if (Pay(BackPrice(Def.Of(id))))
            {
                Send("back", id);
            }
        }

        internal static void SendReset()
        {
            if (!FreeResetLeft && ResetSecondsLeft() > 0)
            {
                Tell(Loc.T("tree_msg_reset_wait", ((ResetSecondsLeft() + 59) / 60).ToString(CultureInfo.InvariantCulture)));
                return;
            }
            if (FreeResetLeft || Pay(ResetPrice))
            {
                Send("reset", "");
            }
        }

        /// <summary>Starts in the district, or moves the build's start there.</summary>
        internal static void SendStart(string region)
        {
            if (Held.Count == 0 || Pay(MoveStartPrice()))
            {
                Send("start", region);
            }
        }

        /// <summary>After a move: true takes the old build back where roads allow, false lets it go.</summary>
        internal static void SendMoved(bool rebuild)
        {
            Send("moved", rebuild ? "1" : "0");
        }

        /// <summary>Takes the plan's towns, in its order, as far as the points go.</summary>
        internal static void SendFollow()
        {
            Send("follow", string.Join(",", Plan.ToArray()));
        }

        /// <summary>Switches a town off for the whole world, or back on; admins only.</summary>
        internal static void SwitchNode(string id)
        {
            if (AdminPanel.TreeSwitchAllowed)
            {
                Send("switch", id);
            }
        }

        /// <summary>Takes the price in coins from the player's bag; false, with a message, when short.</summary>
        private static bool Pay(int price)
        {
            if (price <= 0)
            {
                return true;
            }
            Inventory bag = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
            if (bag == null || bag.CountItems("$item_coins") < price)
            {
                Tell(Loc.T("tree_msg_no_coins", price.ToString(CultureInfo.InvariantCulture)));
                return false;
            }
            bag.RemoveItem("$item_coins", price);
            return true;
        }

        /// <summary>The tree level the player's skills reach now.</summary>
        private static int LevelNow()
        {
            return TreeRules.LevelFor(Def, UpgradeTree.SkillTotal(Player.m_localPlayer));
        }

        private static void Send(string op, string arg)
        {
            Player player = Player.m_localPlayer;
            if (!Hook() || player == null || Def == null)
            {
                return;
            }
            ZNetPeer peer = ZNet.instance.IsServer() ? null : ZNet.instance.GetServerPeer();
            if (!ZNet.instance.IsServer() && peer == null)
            {
                return;
            }
            ZPackage package = new ZPackage();
            package.Write(op);
            package.Write(arg ?? "");
            package.Write(player.GetPlayerID());
            package.Write(player.GetPlayerName());
            package.Write(LevelNow());
            ZRoutedRpc.instance.InvokeRoutedRPC(peer != null ? peer.m_uid : ZNet.instance.GetUID(), TreeKeeper.AskRpc, package);
        }

        /// <summary>Registers the requests and answers on the current network; false while there is none.</summary>
        internal static bool Hook()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null || ZNet.instance == null)
            {
                return false;
            }
            if (rpc != _registeredOn)
            {
                _registeredOn = rpc;
                rpc.Register<ZPackage>(TreeKeeper.AskRpc, TreeKeeper.Asked);
                rpc.Register<ZPackage>(TreeKeeper.StateRpc, Answered);
            }
            return true;
        }

        /// <summary>The server's answer: this character's record, and what to tell the player.</summary>
        private static void Answered(long sender, ZPackage package)
        {
            Dictionary<long, TreeRecord> table = new Dictionary<long, TreeRecord>();
            TreeRecords.Parse(package.ReadString(), table);
            string say = package.ReadString();
            string[] args = package.ReadString().Split('\n');
            foreach (TreeRecord record in table.Values)
            {
                Mine = record;
            }
            ViewVersion++;
            if (say.Length > 0)
            {
                Tell(Loc.T(say, (object[])args));
            }
        }

        /// <summary>Adds the tree console command, once the settings are bound.</summary>
        internal static void Ready()
        {
            CommandManager.Instance.AddConsoleCommand(new TreeCommand());
        }

        /// <summary>With the local player, every frame: the key, the first answer, and the map.</summary>
        internal static void Tick()
        {
            Hook();
            Player player = Player.m_localPlayer;
            // Another character starts from an empty record until the server answers.
            if (player != null && player.GetPlayerID() != _playerSeen)
            {
                _playerSeen = player.GetPlayerID();
                Mine = new TreeRecord();
                ViewVersion++;
                _askDue = true;
            }
            if (_askDue && MapOn && Def != null)
            {
                _askDue = false;
                Send("ask", "");
            }
            // The key opens the map, or says that the skill tree is off.
            if (Plugin.UpgradeTreeKey != null && Shortcuts.Down(Plugin.UpgradeTreeKey.Value))
            {
                Toggle();
            }
            GreatTreeMap.Tick();
        }

        /// <summary>Opens the map, or closes it when open.</summary>
        internal static void Toggle()
        {
            if (GreatTreeMap.IsOpen)
            {
                GreatTreeMap.Close();
            }
            else
            {
                GreatTreeMap.Open();
            }
        }
    }
}
