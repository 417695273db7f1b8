/*
 * Exposes the local player's party state to other mods as plain values and fresh copies. Every
 * answer is read from Parties and forced to empty, false or 0 unless IsActive holds. A Harmony
 * postfix on Parties.Tick calls Look, which compares Parties.ViewVersion with the last value it
 * saw and raises Changed once for each new value. Callers can subscribe to Changed or poll
 * ChangeStamp, and both rest on the same version number.
 */
using System;
using HarmonyLib;
using UnityEngine;
using CysaRa.Content;

namespace CysaRa
{
    // A read-only view over the party system, for other mods. Everything answers from the
    // Parties class.
    //
    // An answer reads empty when no party exists, when Parties is switched off, or when this
    // mod's PartyApi switch is off. The Changed event fires once each time the roster view changes.
    public static class PartyApi
    {
        /// <summary>
        /// A const, so mods compiled against this class carry their own copy of the value instead
        /// of reading it here at run time.
        /// </summary>
        public const int Version = 1;

        public static bool IsActive
        {
            // Both switches must be on; every query below goes through this or through InParty,
            // which also requires membership.
            get { return QolSlots.PartyApiOn && Parties.On; }
        }

        public static event Action Changed;

        // Bumps once per roster change. Cheap to read every frame: a number comparison, nothing else.
        public static int ChangeStamp
        {
            // Not gated by IsActive: the stamp keeps moving even while the API reads as off.
            get { return Parties.ViewVersion; }
        }

        public static bool InParty()
        {
            return IsActive && Parties.InParty;
        }

        public static bool IsLeader()
        {
            return IsActive && Parties.AmLeader;
        }

        // 0 when there is no party.
        public static long GetLeaderId()
        {
            return InParty() ? Parties.LeaderId : 0;
        }

        // The player limit of the party feature. The party can be smaller than this.
        public static int GetSizeLimit()
        {
            // Gated only by IsActive and not by membership, so the limit is reported outside a
            // party too.
            return IsActive ? Parties.Limit : 0;
        }

        // Number of party members, 0 when there is no party.
        public static int GetSize()
        {
            return InParty() ? Parties.Roster.Count : 0;
        }

        public sealed class Member
        {
            public long Id;
            public string Name = "";
            public bool Online;
            public ZDOID Character;
            public Vector3 Position;
            public bool IsLeader;
        }

        // A SNAPSHOT of the roster, fresh on every call: modifying the returned array or its
        // members changes nothing in the party. Empty when there is no party.
        public static Member[] GetMembers()
        {
            // Returns a new empty array, never null, so callers can loop over it without a check.
            if (!InParty()) return new Member[0];
            var roster = Parties.Roster;
            var members = new Member[roster.Count];
            for (var i = 0; i < members.Length; i++)
            {
                var mate = roster[i];
                // IsLeader is worked out here by comparing the id with Parties.LeaderId, and a
                // null name becomes an empty string.
                members[i] = new Member
                {
                    Id = mate.Id,
                    Name = mate.Name ?? "",
                    Online = mate.Online,
                    Character = mate.Character,
                    Position = mate.Position,
                    IsLeader = mate.Id == Parties.LeaderId
                };
            }
            return members;
        }

        public static bool IsMember(long playerId)
        {
            return InParty() && Parties.HasMate(playerId);
        }

        // Case-insensitive match against each member's name. Only for names the game
        // already knows (a nearby player's character name, a minion's creator): a name says nothing
        // about WHICH player it is, so a caller must never use it for anything sensitive.
        public static bool IsMemberName(string playerName)
        {
            if (!InParty() || string.IsNullOrEmpty(playerName)) return false;
            foreach (var mate in Parties.Roster)
                if (string.Equals(mate.Name, playerName, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Whether two player ids are in the same party, as Parties sees it.
        public static bool SameParty(long a, long b)
        {
            return InParty() && Parties.SameParty(a, b);
        }

        // The convenient form: this player and the other player, from this mod's point of view.
        public static bool IsPartyMateOf(Player other)
        {
            if (!InParty() || other == null) return false;
            var id = other.GetPlayerID();
            // An id of 0 is treated as no player and never matches.
            return id != 0 && Parties.HasMate(id);
        }

        /// <summary>
        /// Last ViewVersion handed out; starting at -1 makes the first Look raise Changed unless
        /// the version itself is -1.
        /// </summary>
        private static int _seen = -1;

        // Called after every Parties.Tick.
        internal static void Look()
        {
            int v = Parties.ViewVersion;
            if (v == _seen) return;
            // Recorded before the listener check, so a change that happened while nobody listened
            // or the switch was off is not replayed later.
            _seen = v;
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate.
            var handler = Changed;
            if (handler == null || !QolSlots.PartyApiOn) return;
            // If one listener throws, the later listeners in the same invocation list are skipped
            // for this change; the exception is logged and not passed on to Parties.Tick.
            try { handler(); }
            catch (Exception ex) { Plugin.Log.LogWarning("A mod listening to PartyApi.Changed threw: " + ex.Message); }
        }
    }

    // The single hook: the view is compared right after each Parties.Tick.
    [HarmonyPatch]
    internal static class PartyApiPatches
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Parties), "Tick")]
        private static void AfterTick()
        {
            // Runs after Parties.Tick has updated its view, so Look reads the version from this
            // same tick.
            if (QolSlots.PartyApiOn) PartyApi.Look();
        }
    }
}
