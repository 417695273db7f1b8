using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using CysaRa.Content;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CysaRa.Tests
{
    /// Heat, vigour and sleep, their meters and perils, summer heat and the edge warnings.
    public class SurvivalTests
    {
        /// A server setting with this value, on a settings file of its own.
        internal static Synced<T> Setting<T>(T value)
        {
            if (Plugin.Log == null) Plugin.Log = new BepInEx.Logging.ManualLogSource("tests");
            var file = new ConfigFile(Path.GetTempFileName(), false);
            return new Synced<T>(file.Bind("test", Guid.NewGuid().ToString("N"), value, "test"), value);
        }

        /// A new local player; a saved survival record makes Survival read its readings from it.
        internal static Player NewPlayer(string record = null)
        {
            var go = new GameObject("Player");
            go.AddComponent<ZSyncAnimation>();
            go.AddComponent<Skills>();
            Player player = go.AddComponent<Player>();
            if (record != null) player.m_customData[Survival.DataKey] = record;
            player.SetLocalPlayer();
            return player;
        }

        /// The game's one HUD: every HUD made is updated each frame, so the tests share one.
        internal static Hud TheHud()
        {
            return Hud.instance != null ? Hud.instance : new GameObject("_Hud").AddComponent<Hud>();
        }

        /// Runs the body with the hooks of one feature class on, as the add-on patches them.
        internal static void Hooked(Type hooks, Action body)
        {
            var harmony = new Harmony("test." + hooks.Name);
            harmony.CreateClassProcessor(hooks).Patch();
            try { body(); }
            finally { harmony.UnpatchAll("test." + hooks.Name); }
        }

        static void SurvivalOn(bool heat, bool vigour, bool sleep)
        {
            Survival.Enabled = Setting(true);
            Survival.HeatOn = Setting(heat);
            Survival.VigourOn = Setting(vigour);
            Survival.SleepOn = Setting(sleep);
        }

        /// Heat, vigour and sleep as the player's saved character holds them.
        static float[] Readings(GameRun run)
        {
            string saved = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(run.Root, "characters", "Player.fch")));
            Match m = Regex.Match(saved, @"(\d+\.\d)\|(\d+\.\d)\|(\d+\.\d)");
            Assert.True(m.Success, "no survival readings in the character");
            return new[] { float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value) };
        }

        [Fact]
        public void HeatFallsInTheColdIsSavedWithThePlayerAndRisesByAFire()
        {
            var run = GameRun.Prepare("[2 - Player]\nSurvival needs = true\n").Play("goto 0 7000", "wait 70");
            Assert.Contains("You are chilled", run.Output);
            float[] cold = Readings(run);
            Assert.True(cold[0] < 25f, "heat " + cold[0]);
            Assert.True(cold[1] < 100f && cold[2] < 100f, "vigour and sleep drain awake");

            // The next session starts from the saved readings, not from a fresh 50.
            Assert.True(Readings(run.Play("wait 1"))[0] < 25f);
            Assert.True(Readings(run.Play("spawn fire_pit", "wait 40"))[0] > 40f);
        }

        [Fact]
        public void AWarmFoodGivesAWarmBelly()
        {
            string output = GameRun.Start("[2 - Player]\nSurvival needs = true\n",
                "spawn CookedMeat 1 1 p", "spawn CarrotSoup 1 1 p", "use CookedMeat", "wait 2", "use CarrotSoup", "wait 2").Output;
            Assert.Single(Regex.Matches(output, "A warm belly"));
            Assert.True(output.IndexOf("A warm belly") > output.IndexOf("Used CookedMeat"), output);
        }

        [Fact]
        public void AFaintInTheHeatIsNoSleep()
        {
            // Ashlands at noon: the heat climbs to a faint, which cools it back to sweltering.
            var run = GameRun.Prepare("[2 - Player]\nSurvival needs = true\nSurvival perils = true\n")
                .Play("goto 0 -7000", "tod 0.5", "env Clear", "wait 400");
            Assert.Matches("(?s)The heat is searing.*You are sweltering", run.Output);
            // Awake all along, sleep only drains; a faint counted as sleep would have filled it.
            Assert.True(Readings(run)[2] < 95f, "sleep " + Readings(run)[2]);
        }

        [Fact]
        public void SummerSunWarmsAndShadeCoolsIt()
        {
            // One-day seasons: day 2 is summer; noon, clear sky, open Meadows.
            const string summer = "[6 - World]\nSeasons = true\nSeason length = 1\nSummer heat = true\n";
            string[] sun = { "wait 1300", "tod 0.5", "env Clear", "wait 25" }, back = { "wait 10", "goto 30 30", "wait 25" };
            // Warmed, cooled in a tree's shade, and warmed again once back in the sun...
            Assert.Equal(2, Regex.Matches(GameRun.Start(summer, sun.Concat(new[] { "spawn Beech1" }).Concat(back).ToArray()).Output,
                "The summer sun warms you").Count);
            // ...while without the shade it stays warm all along.
            Assert.Single(Regex.Matches(GameRun.Start(summer, sun.Concat(back).ToArray()).Output, "The summer sun warms you"));
        }

        [Fact]
        public void FreezingHurtsAfterTheGraceAndNoSleepFellsThePlayer()
        {
            SurvivalOn(true, false, true);
            SurvivalPeril.Enabled = Setting(true);
            SurvivalPeril.Freeze = Setting(60f);
            SurvivalPeril.SleepDeath = Setting(0f);
            Player player = NewPlayer("10.0|100.0|50.0");
            Survival.Tick(player);
            SurvivalPeril.Reset(player);
            float before = player.GetHealth();
            for (int i = 0; i < 29; i++) SurvivalPeril.Second(player, 1f, false);
            Assert.Equal(before, player.GetHealth());
            for (int i = 0; i < 10; i++) SurvivalPeril.Second(player, 1f, false);
            Assert.True(player.GetHealth() <= before - 9f, "health " + player.GetHealth());

            Player tired = NewPlayer("50.0|100.0|0.0");
            Survival.Tick(tired);
            Assert.True(tired.IsSleeping());
            EngineLoop.Frame(SurvivalPeril.SleepHold + 1f);
            SurvivalPeril.Frame(tired);
            Assert.False(tired.IsSleeping());
        }

        [Fact]
        public void SpentStaminaDrainsVigour()
        {
            SurvivalOn(false, true, false);
            Player player = NewPlayer("50.0|50.0|100.0");
            Hooked(typeof(Survival), () =>
            {
                Survival.Tick(player);
                float before = Survival.Vigour;
                // 50 stamina takes 50 * 0.008 = 0.4 vigour, less up to a quarter for vigil; no time passes.
                player.UseStamina(50f);
                Survival.Tick(player);
                Assert.True(Survival.Vigour <= before - 0.3f, "vigour " + before + " -> " + Survival.Vigour);
            });
        }

        [Fact]
        public void MetersShowTheReadings()
        {
            Hooked(typeof(SurvivalHud), () =>
            {
                SurvivalOn(true, true, true);
                Survival.HideMeters = null;
                Hud hud = TheHud();
                Survival.Tick(NewPlayer("50.0|50.0|100.0"));
                EngineLoop.Frame(1f);
                RectTransform vigour = (RectTransform)hud.m_rootObject.transform.Find("MP_SurvivalMeters/MP_SurvivalVigour/Bar/Fill");
                Assert.True(vigour.gameObject.activeInHierarchy);
                Assert.Equal(60f, vigour.sizeDelta.x, 1);
            });
        }

        [Fact]
        public void TheEdgeThrobsRedAtLowHealth()
        {
            EdgeWarnings.Enabled = new ConfigFile(Path.GetTempFileName(), false).Bind("test", "edge", true, "test");
            Hud hud = TheHud();
            Player player = NewPlayer();
            EdgeWarnings.Tick();
            GameObject edge = hud.m_rootObject.transform.Find("CysaRaEdgeWarnings").gameObject;
            Assert.False(edge.activeSelf);
            player.SetHealth(player.GetMaxHealth() * 0.1f);
            EdgeWarnings.Tick();
            Assert.True(edge.activeSelf);
            Assert.True(edge.GetComponent<RawImage>().color.r > 0.7f);
        }

        [Fact]
        public void HeatSettlesBySetRulesAndMovesBackToComfortAtAFixedPace()
        {
            // A fire settles every cold level at 58, however cold; warm levels keep their target.
            Assert.Equal(58f, SurvivalMath.Target(-2, true));
            Assert.Equal(72f, SurvivalMath.Target(1, true));
            // Going back to comfort ignores strength and gear; going away from it does not.
            Assert.Equal(0.03f, SurvivalMath.Rate(70f, 50f, false, 3f, 0f, 0f, false, -1));
            Assert.Equal(SurvivalMath.FireDrift, SurvivalMath.Rate(30f, 50f, true, 3f, 0f, 0f, false, -1));
            Assert.Equal(0.02f * 0.6f * 1.5f, SurvivalMath.Rate(40f, 6f, false, 1f, 0f, 1f, true, -1), 5);
            // Winter takes the plains' heat away, summer noon doubles it.
            Assert.Equal(0, SurvivalMath.HotLevel(Heightmap.Biome.Plains, true, true, 3));
            Assert.Equal(2, SurvivalMath.HotLevel(Heightmap.Biome.Plains, true, true, 1));
        }

        [Fact]
        public void ASavedLineThatIsNotOneLeavesTheReadingsAtRest()
        {
            Assert.True(SurvivalMath.Load(SurvivalMath.Save(12.34f, 150f, -3f), out float h, out float v, out float s));
            Assert.Equal(new[] { 12.3f, 100f, 0f }, new[] { h, v, s });
            Assert.False(SurvivalMath.Load("20|x|30", out h, out v, out s));
            Assert.Equal(new[] { 50f, 100f, 100f }, new[] { h, v, s });
            // Low sleep caps vigour, but never below 40.
            Assert.Equal(40f, SurvivalMath.VigourCap(true, 0f));
            Assert.Equal(100f, SurvivalMath.VigourCap(false, 0f));
        }

        [Fact]
        public void TheWorldBlursOnlyBelowFifteenSleep()
        {
            Assert.Equal(0f, SurvivalPeril.BlurOf(15f));
            Assert.Equal(0.5f, SurvivalPeril.BlurOf(7.5f), 3);
            Assert.Equal(1f, SurvivalPeril.BlurOf(-5f));
        }
    }
}
