/*
 * Parties: a player leads a party and invites others to it with the party console command, up to
 * the Party size limit. The roster holds the leader first, then the members, each with the name,
 * id, character and position last seen; Tick refreshes who is online and where, twice a second, and
 * moves ViewVersion on whenever the roster or anyone's online state changes, which is what
 * PartyApi reads. Switching Parties off empties the party.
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
        }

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

        // Adds the player of that name to the party, the local player leading a new one. The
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
            Roster.Add(MateOf(other));
            ViewVersion++;
            return other.GetPlayerName() + " joined your party.";
        }

        // Leaves the party; with one player left it ends.
        internal static string Leave()
        {
            Player me = Player.m_localPlayer;
            if (Roster.Count == 0 || me == null) return "You are not in a party.";
            Roster.Clear();
            LeaderId = 0;
            ViewVersion++;
            return "You left the party.";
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
            if (Time.time < _next) return;
            _next = Time.time + 0.5f;
            if (!On)
            {
                if (Roster.Count > 0) { Roster.Clear(); LeaderId = 0; ViewVersion++; }
                return;
            }
            bool changed = false;
            List<Player> players = Player.GetAllPlayers();
            foreach (Mate mate in Roster)
            {
                Player found = null;
                foreach (Player player in players) if (player != null && player.GetPlayerID() == mate.Id) found = player;
                if ((found != null) != mate.Online) { mate.Online = found != null; changed = true; }
                if (found == null) continue;
                mate.Position = found.transform.position;
                mate.Character = found.GetZDOID();
            }
            if (changed) ViewVersion++;
        }
    }

    // party invite NAME, party leave, party: who is in it.
    internal sealed class PartyCommand : ConsoleCommand
    {
        public override string Name { get { return "party"; } }
        public override string Help { get { return "party invite NAME, party leave, or party to list the members"; } }
        public override bool IsCheat { get { return false; } }

        public override void Run(string[] args)
        {
            string say;
            if (args.Length >= 2 && args[0] == "invite") say = Parties.Invite(string.Join(" ", args, 1, args.Length - 1));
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
