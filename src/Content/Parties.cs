/*
 * Parties: a player leads a party and invites others to it with the party console command, up to
 * the Party size limit; the invited player is told over the game's routed calls and answers with
 * party accept, and is in the party once the leader's roster with him in it comes back. The
 * roster holds the leader first, then the members, each with the name, id, character and position
 * last seen. It is one list that every member holds: whoever changes it
 * sends it to the others, and each member sends where it is to the others twice a second. Tick
 * refreshes who is online and where, and moves ViewVersion on whenever the roster or anyone's
 * online state changes, which is what PartyApi reads. The roster is kept in the player's custom
 * data, so it outlasts the session. Switching Parties off empties the party.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using UnityEngine;

namespace CysaRa.Content
{
    // The local player's party.
    internal static class Parties
    {
        internal sealed class Mate
        {
            internal long Id;
            internal string Name;
            internal bool Online;
            internal ZDOID Character;
            internal Vector3 Position;
            // Online until then, unless seen nearby: a member heard from over the network.
            internal float Until;
        }

        // The routed calls: an invitation, its answer, the roster, and where a member is.
        private const string InviteRpc = "CysaRaQoL_PartyInvite";
        private const string AnswerRpc = "CysaRaQoL_PartyAnswer";
        private const string RosterRpc = "CysaRaQoL_Party";
        private const string WhereRpc = "CysaRaQoL_PartyWhere";
        // The player's custom data key the roster is kept under.
        private const string DataKey = "CysaRaQoL_Party";
        // A member neither seen nor heard from for this long is away.
        private const float Quiet = 3f;

        internal static Synced<bool> Enabled;
        internal static Synced<int> Size;

        internal static bool On { get { return Enabled != null && Enabled.Value; } }
        internal static int Limit { get { return Size != null ? Size.Value : 5; } }

        // The leader first, then the members.
        internal static readonly List<Mate> Roster = new List<Mate>();
        internal static long LeaderId { get; private set; }
        // Moves on with every change to the roster or to who is online.
        internal static int ViewVersion { get; private set; }

        internal static bool InParty { get { return On && Roster.Count > 1; } }
        internal static bool AmLeader
        {
            get { return InParty && Player.m_localPlayer != null && LeaderId == Player.m_localPlayer.GetPlayerID(); }
        }

        private static float _next;
        private static ZRoutedRpc _registeredOn;
        // The character whose kept roster was loaded.
        private static long _loadedId;
        // The invitation waiting for an answer: its roster and the peer that sent it; the peer whose
        // roster answers party accept.
        private static List<Mate> _offer;
        private static long _inviter, _asked;
        // The players this leader invited who have not answered.
        private static readonly HashSet<long> _invited = new HashSet<long>();

        internal static bool HasMate(long id)
        {
            if (id == 0) return false;
            foreach (Mate mate in Roster) if (mate.Id == id) return true;
            return false;
        }

        internal static bool SameParty(long a, long b)
        {
            return InParty && HasMate(a) && HasMate(b);
        }

        // Invites the player of that name to the party, the local player leading a new one. The
        // answer says what happened.
        internal static string Invite(string name)
        {
            Player me = Player.m_localPlayer;
            if (!On) return "Parties is off.";
            if (me == null) return "There is no player.";
            Player other = null;
            foreach (Player player in Player.GetAllPlayers())
                if (player != me && string.Equals(player.GetPlayerName(), name, StringComparison.OrdinalIgnoreCase)) other = player;
            if (other == null) return "No player called " + name + " is here.";
            if (Roster.Count == 0)
            {
                Roster.Add(MateOf(me));
                LeaderId = me.GetPlayerID();
            }
            else if (LeaderId != me.GetPlayerID()) return "Only the leader invites.";
            if (HasMate(other.GetPlayerID())) return other.GetPlayerName() + " is in your party already.";
            if (Roster.Count >= Limit) return "The party is full at " + Limit + ".";
            _invited.Add(other.GetPlayerID());
            Call(other.GetZDOID().UserID, InviteRpc, Pack());
            return "You invited " + other.GetPlayerName() + " to your party.";
        }

        // Answers the last invitation: its leader's roster, with this player in it or not, says
        // whether the leader took him.
        internal static string Accept()
        {
            Player me = Player.m_localPlayer;
            if (!On) return "Parties is off.";
            if (me == null) return "There is no player.";
            if (_offer == null) return "Nobody has invited you to a party.";
            if (InParty) return "Leave your party first.";
            // The leader's game has left the session: nobody would answer.
            if (ZNet.instance != null && !ZNet.instance.GetPlayerList().Exists(player => player.m_characterID.UserID == _inviter))
            {
                _offer = null;
                return "There is no party to join.";
            }
            _asked = _inviter;
            Call(_inviter, AnswerRpc, Where(me));
            string leader = _offer[0].Name;
            _offer = null;
            return "You accepted " + leader + "'s invitation.";
        }

        // Leaves the party; with one player left it ends.
        internal static string Leave()
        {
            Player me = Player.m_localPlayer;
            _invited.Clear();
            if (!InParty || me == null) return "You are not in a party.";
            // The others get the roster without this player; the next in line leads.
            Roster.RemoveAll(mate => mate.Id == me.GetPlayerID());
            if (LeaderId == me.GetPlayerID()) LeaderId = Roster.Count > 0 ? Roster[0].Id : 0;
            Share();
            Roster.Clear();
            LeaderId = 0;
            Changed();
            return "You left the party.";
        }

        // A roster change: PartyApi sees it and the player's data keeps it.
        private static void Changed()
        {
            ViewVersion++;
            Player me = Player.m_localPlayer;
            if (me == null) return;
            if (Roster.Count > 0) me.m_customData[DataKey] = Pack().GetBase64();
            else me.m_customData.Remove(DataKey);
        }

        private static void Call(long peer, string rpc, ZPackage package)
        {
            if (peer != 0 && ZRoutedRpc.instance != null) ZRoutedRpc.instance.InvokeRoutedRPC(peer, rpc, package);
        }

        // Sends the roster to every other member.
        private static void Share() { ToOthers(RosterRpc, Pack()); }

        // Sends a call to every other member, at the peer that owns its character.
        private static void ToOthers(string rpc, ZPackage package)
        {
            long me = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0;
            foreach (Mate mate in Roster) if (mate.Id != me) Call(mate.Character.UserID, rpc, package);
        }

        // The leader, then the count and each member.
        private static ZPackage Pack()
        {
            var package = new ZPackage();
            package.Write(LeaderId);
            package.Write(Roster.Count);
            foreach (Mate mate in Roster) Write(package, mate);
            return package;
        }

        private static List<Mate> Unpack(ZPackage package, out long leader)
        {
            leader = package.ReadLong();
            var mates = new List<Mate>();
            for (int i = package.ReadInt(); i > 0; i--) mates.Add(Read(package));
            return mates;
        }

        private static void Write(ZPackage package, Mate mate)
        {
            package.Write(mate.Id);
            package.Write(mate.Name);
            package.Write(mate.Character);
            package.Write(mate.Position);
        }

        private static Mate Read(ZPackage package)
        {
            return new Mate { Id = package.ReadLong(), Name = package.ReadString(), Character = package.ReadZDOID(), Position = package.ReadVector3() };
        }

        // This player as a member, where it is now.
        private static ZPackage Where(Player me)
        {
            var package = new ZPackage();
            Write(package, MateOf(me));
            return package;
        }

        // An invitation: the player is told, and party accept answers it.
        private static void Invited(long sender, ZPackage package)
        {
            Player me = Player.m_localPlayer;
            if (!On || me == null) return;
            List<Mate> offer = Unpack(package, out _);
            if (offer.Count == 0) return;
            _offer = offer;
            _inviter = sender;
            me.Message(MessageHud.MessageType.Center, offer[0].Name + " invites you to a party. Type party accept to join it.");
        }

        // On the leader: an invited player accepted. It joins while there is room, and everyone
        // gets the roster; a player turned away, or no longer invited, gets it too, without itself.
        private static void Answered(long sender, ZPackage package)
        {
            Player me = Player.m_localPlayer;
            if (!On || me == null) return;
            Mate mate = Read(package);
            mate.Online = true;
            mate.Until = Time.time + Quiet;
            if (Roster.Count == 0 || LeaderId != me.GetPlayerID() || !_invited.Remove(mate.Id) || HasMate(mate.Id) || Roster.Count >= Limit)
            {
                Call(sender, RosterRpc, Pack());
                return;
            }
            Roster.Add(mate);
            Changed();
            Share();
            me.Message(MessageHud.MessageType.TopLeft, mate.Name + " joined your party.");
        }

        // The roster from a member of this player's party, or the leader's answer to party accept.
        // Without this player in it, or with one player left, this player is not in that party.
        private static void Received(long sender, ZPackage package)
        {
            Player me = Player.m_localPlayer;
            bool asked = _asked != 0 && sender == _asked;
            if (!On || me == null || !asked && !Roster.Exists(mate => mate.Character.UserID == sender)) return;
            if (asked) _asked = 0;
            List<Mate> party = Unpack(package, out long leader);
            bool stays = party.Count > 1 && party.Exists(mate => mate.Id == me.GetPlayerID());
            if (asked && !stays)
            {
                me.Message(MessageHud.MessageType.TopLeft, party.Count >= Limit ? party[0].Name + "'s party is full." : "There is no party to join.");
                return;
            }
            foreach (Mate mate in party)
            {
                Mate was = Roster.Find(old => old.Id == mate.Id);
                if (was != null) { mate.Online = was.Online; mate.Until = was.Until; }
            }
            Roster.Clear();
            LeaderId = stays ? leader : 0;
            if (stays) Roster.AddRange(party);
            else me.Message(MessageHud.MessageType.TopLeft, "You are no longer in a party.");
            if (asked) me.Message(MessageHud.MessageType.TopLeft, "You joined " + party[0].Name + "'s party.");
            Changed();
        }

        // Where a member is. One coming back online is told where this player is and, by the
        // leader, the roster.
        private static void Heard(long sender, ZPackage package)
        {
            Player me = Player.m_localPlayer;
            if (!On || me == null) return;
            Mate heard = Read(package);
            Mate mate = heard.Id != me.GetPlayerID() ? Roster.Find(m => m.Id == heard.Id) : null;
            if (mate == null) return;
            mate.Character = heard.Character;
            mate.Position = heard.Position;
            mate.Until = Time.time + Quiet;
            if (mate.Online) return;
            mate.Online = true;
            ViewVersion++;
            Call(sender, WhereRpc, Where(me));
            if (AmLeader) Call(sender, RosterRpc, Pack());
        }

        // The kept roster of this player's character, in place of another character's; the others
        // hear that it is back.
        private static void Load(Player me)
        {
            bool switched = _loadedId != 0;
            _loadedId = me.GetPlayerID();
            string kept;
            bool has = me.m_customData.TryGetValue(DataKey, out kept);
            if (!has && !switched) return;
            long leader = 0;
            Roster.Clear();
            if (has) Roster.AddRange(Unpack(new ZPackage(kept), out leader));
            LeaderId = leader;
            ViewVersion++;
            if (InParty && ZRoutedRpc.instance != null) ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, WhereRpc, Where(me));
        }

        private static Mate MateOf(Player player)
        {
            return new Mate
            {
                Id = player.GetPlayerID(), Name = player.GetPlayerName(), Online = true,
                Character = player.GetZDOID(), Position = player.transform.position,
            };
        }

        // Refreshes who is online and where, and ends the party when Parties goes off.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Tick()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc != null && rpc != _registeredOn)
            {
                _registeredOn = rpc;
                rpc.Register<ZPackage>(InviteRpc, Invited);
                rpc.Register<ZPackage>(AnswerRpc, Answered);
                rpc.Register<ZPackage>(RosterRpc, Received);
                rpc.Register<ZPackage>(WhereRpc, Heard);
            }
            if (Time.time < _next) return;
            _next = Time.time + 0.5f;
            if (!On)
            {
                if (Roster.Count > 0) { Roster.Clear(); LeaderId = 0; Changed(); }
                return;
            }
            // Loaded once Parties is on: on a remote server that is when the server's settings came.
            Player me = Player.m_localPlayer;
            if (me != null && me.GetPlayerID() != _loadedId) Load(me);
            bool changed = false;
            List<Player> players = Player.GetAllPlayers();
            foreach (Mate mate in Roster)
            {
                Player found = null;
                foreach (Player player in players) if (player != null && player.GetPlayerID() == mate.Id) found = player;
                if (found != null)
                {
                    mate.Position = found.transform.position;
                    mate.Character = found.GetZDOID();
                }
                bool online = found != null || Time.time < mate.Until;
                if (online != mate.Online) { mate.Online = online; changed = true; }
            }
            if (changed) ViewVersion++;
            // The others far away learn where this player is.
            if (InParty && me != null) ToOthers(WhereRpc, Where(me));
        }
    }

    // party invite NAME, party accept, party leave, party: who is in it.
    internal sealed class PartyCommand : ConsoleCommand
    {
        public override string Name { get { return "party"; } }
        public override string Help { get { return "party invite NAME, party accept, party leave, or party to list the members"; } }
        public override bool IsCheat { get { return false; } }

        public override void Run(string[] args)
        {
            string say;
            if (args.Length >= 1 && args[0] == "invite")
                say = args.Length >= 2 ? Parties.Invite(string.Join(" ", args, 1, args.Length - 1)) : "Usage: party invite NAME";
            else if (args.Length >= 1 && args[0] == "accept") say = Parties.Accept();
            else if (args.Length >= 1 && args[0] == "leave") say = Parties.Leave();
            else
            {
                var names = new List<string>();
                foreach (Parties.Mate mate in Parties.Roster) names.Add(mate.Name + (mate.Online ? "" : " (away)"));
                say = Parties.InParty ? "Party: " + string.Join(", ", names.ToArray()) : "You are not in a party.";
            }
            if (global::Console.instance != null) global::Console.instance.Print(say);
        }
    }

    // The party's tick runs with the local player's.
    [HarmonyPatch]
    internal static class PartyHooks
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void AfterUpdate(Player __instance)
        {
            if (__instance == Player.m_localPlayer) Parties.Tick();
        }
    }
}
