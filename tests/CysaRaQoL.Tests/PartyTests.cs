using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// Parties shared by their members over the game's routed calls, as another mod reads them.
    public class PartyTests
    {
        // Another mod: prints the party as PartyApi gives it, each time it changes.
        const string Reader = @"
[BepInEx.BepInPlugin(""test.partyreader"", ""PartyReader"", ""1.0.0"")]
public class PartyReader : BepInEx.BaseUnityPlugin
{
    void Awake()
    {
        CysaRa.PartyApi.Changed += () =>
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (var m in CysaRa.PartyApi.GetMembers()) names.Add(m.Name + (m.IsLeader ? "" leads"" : """") + "" at "" + m.Position.x);
            System.Console.WriteLine(""PartyApi: in party "" + CysaRa.PartyApi.InParty() + "": "" + string.Join("", "", names.ToArray()));
        };
    }
}";

        [Fact]
        public void AnInvitedPlayerJoinsOnceTheLeaderTakesHimAndKeepsIt()
        {
            var run = GameRun.Prepare("[6 - World]\nParty API for other mods = true\n");
            var options = new CompilerParameters(new[] { "System.dll", typeof(BepInEx.BaseUnityPlugin).Assembly.Location,
                typeof(PartyApi).Assembly.Location, typeof(Vector3).Assembly.Location, typeof(ZDOID).Assembly.Location },
                Path.Combine(run.Root, "BepInEx", "plugins", "PartyReader.dll"));
            var built = new CSharpCodeProvider().CompileAssemblyFromSource(options, Reader);
            Assert.False(built.Errors.HasErrors);

            // The character of this game, and its player id.
            run.Play("party invite");
            Assert.Contains("Usage: party invite NAME", run.Output);
            var profile = new ZPackage(File.ReadAllBytes(Path.Combine(run.Root, "characters", "Player.fch")));
            profile.ReadInt();
            profile.ReadString();
            long me = profile.ReadLong();

            // The server turns Parties on; its host, far away, invites this player, who accepts: the host,
            // who has left, answers with no party; the next time it takes him, then says where it is.
            ZPackage invite = HostInvites();
            var none = new ZPackage();
            none.Write(0L);
            none.Write(0);
            var roster = new ZPackage();
            roster.Write(777L);
            roster.Write(2);
            Mate(roster, 777L, "Host", 500f);
            Mate(roster, me, "Player", 0f);
            var where = new ZPackage();
            Mate(where, 777L, "Host", 900f);
            string invited = "fromserver CysaRaQoL_PartyInvite " + invite.GetBase64();
            run.Play("join", "fromserver CysaRaQoL_Settings " + PartiesOn, invited, "party accept",
                "fromserver CysaRaQoL_Party " + none.GetBase64(), "party", invited, "party accept",
                "fromserver CysaRaQoL_Party " + roster.GetBase64(), "wait 1", "fromserver CysaRaQoL_PartyWhere " + where.GetBase64(), "wait 1");
            Assert.Contains("[Center] Host invites you to a party. Type party accept to join it.", run.Output);
            Assert.Contains("You accepted Host's invitation.", run.Output);
            Assert.Contains("[TopLeft] There is no party to join.\nYou are not in a party.", run.Output.Replace("\r", ""));
            Assert.Contains("[TopLeft] You joined Host's party.", run.Output);
            Assert.Contains("PartyApi: in party True: Host leads at 500, Player at 0", run.Output);
            Assert.Contains("PartyApi: in party True: Host leads at 900, Player at 0", run.Output);

            // The party is kept with the character: the next game, with Parties on, has it again.
            File.WriteAllText(run.ConfigPath, run.Cfg.Replace("Parties = false", "Parties = true"));
            run.Play("wait 1", "party");
            Assert.Contains("Party: Host (away), Player", run.Output);
        }

        // That player, on peer 7, accepts the local player's invitation (for the in-process party tests).
        internal static void Answer(Player who)
        {
            new ZRoutedRpc(true);
            Content.Parties.Tick();
            var answer = new ZPackage();
            answer.Write(who.GetPlayerID());
            answer.Write(who.GetPlayerName());
            answer.Write(new ZDOID(7L, 1u));
            answer.Write(who.transform.position);
            ZRoutedRpc.instance.HandleRoutedRPC(7L, "CysaRaQoL_PartyAnswer", answer);
        }

        [Fact]
        public void LeaveWithOnlyAnInvitationOutSaysSoAndWithdrawsIt()
        {
            var answer = new ZPackage();
            Mate(answer, 42L, "Bob", 0f);
            GameRun run = GameRun.Start("[6 - World]\nParties = true\n", "near Bob 42 1", "party invite Bob", "party leave",
                "fromserver CysaRaQoL_PartyAnswer " + answer.GetBase64(), "party");
            Assert.Contains("You invited Bob to your party.\nYou are not in a party.", run.Output.Replace("\r", ""));
            Assert.DoesNotContain("joined your party", run.Output);
        }

        [Fact]
        public void AnInvitationFromAGameThatLeftTheSessionJoinsNoParty()
        {
            // The host invites, restarts as game 2, and this game joins it.
            GameRun run = GameRun.Start("", "join", "fromserver CysaRaQoL_Settings " + PartiesOn,
                "fromserver CysaRaQoL_PartyInvite " + HostInvites().GetBase64(), "join 2", "party accept", "party accept", "party");
            Assert.Contains("There is no party to join.\nNobody has invited you to a party.\nYou are not in a party.", run.Output.Replace("\r", ""));
            Assert.DoesNotContain("CysaRaQoL_PartyAnswer", run.Output);
        }

        // The server's settings, Parties on.
        static readonly string PartiesOn = StartTests.ServerPackage("6 - World/Parties", "true");

        // The host, on the server's peer, invites this player to its party.
        static ZPackage HostInvites()
        {
            var invite = new ZPackage();
            invite.Write(777L);
            invite.Write(1);
            Mate(invite, 777L, "Host", 500f);
            return invite;
        }

        // A player as a party member: its id, name, character (on the server's peer) and position.
        static void Mate(ZPackage package, long id, string name, float x)
        {
            package.Write(id);
            package.Write(name);
            package.Write(new ZDOID(1L, 1u));
            package.Write(new Vector3(x, 0f, 0f));
        }
    }
}
