/*
 * Tests world and quality features, mostly in-process: settings are set through Setting, then each
 * feature's effect on game objects is checked. Patched behaviour runs inside Hooked for the
 * feature's type. World() and Item build the bare game singletons and items. A few tests run the
 * game program with a config and commands and read its output. Others call pure helpers: regen
 * factor, room plans, reputation bands and list parsing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using CysaRa.Content;
using CysaRa.Patches;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static CysaRa.Tests.SurvivalTests;

namespace CysaRa.Tests
{
    /// Regen scale, durability left out, dungeon rooms, the Dvergr hammer, tools back after a
    /// swim, creature fear, trophy plates, the loot add-on check, the tracker panel and standing.
    public class WorldFeatureTests
    {
        /// <summary>
        /// A bare item with 100 of 100 durability. Its name is $item_ plus the lowercase prefab
        /// name, so Torch becomes $item_torch.
        /// </summary>
        static ItemDrop.ItemData Item(string prefab, ItemDrop.ItemData.ItemType type)
        {
            var item = new ItemDrop.ItemData { m_dropPrefab = new GameObject(prefab), m_durability = 100f };
            item.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
            item.m_shared.m_itemType = type;
            item.m_shared.m_useDurability = true;
            item.m_shared.m_maxDurability = 100f;
            return item;
        }

        static void World()
        {
            // Each singleton is created only when missing, so tests that call this share them.
            if (ZDOMan.instance == null) new ZDOMan(1L);
            if (ZNetScene.instance == null) new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            if (ObjectDB.instance == null) new GameObject("_ObjectDB").AddComponent<ObjectDB>();
            if (ZoneSystem.instance == null) new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        }

        [Fact]
        public void RegenerationFollowsThePool()
        {
            Hooked(typeof(RegenScale), () =>
            {
                RegenScale.Enabled = Setting(true);
                // With a reference of 50, regen is scaled by the pool over 50. A 25-point pool
                // would give 0.5.
                RegenScale.Reference = Setting(50f);
                Player player = NewPlayer();
                float health = 1f, stamina = 1f;
                player.GetSEMan().ModifyHealthRegen(ref health);
                player.GetSEMan().ModifyStaminaRegen(ref stamina);
                Assert.Equal(player.GetMaxHealth() / 50f, health, 3);
                Assert.Equal(player.GetMaxStamina() / 50f, stamina, 3);
                RegenScale.Enabled = Setting(false);
                health = 1f;
                player.GetSEMan().ModifyHealthRegen(ref health);
                // Turned off, regen is left as the game passes it.
                Assert.Equal(1f, health);
            });
        }

        [Fact]
        public void AListedItemDrainsAtTheWorldsRate()
        {
            Hooked(typeof(DurabilityLeftOut), () =>
            {
                DurabilityLeftOut.Names = Setting("SwordBronze");
                DurabilityLeftOut.BurnOut = Setting("");
                // Listed items drain at the world rate of 1; others at the game's rate of 3.
                DurabilityPatches.WorldRate = 1f;
                Game.m_durabilityRate = 3f;
                try
                {
                    Humanoid body = new GameObject("Body").AddComponent<Humanoid>();
                    ItemDrop.ItemData listed = Item("SwordBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon);
                    ItemDrop.ItemData other = Item("Axe", ItemDrop.ItemData.ItemType.OneHandedWeapon);
                    listed.m_shared.m_durabilityDrain = other.m_shared.m_durabilityDrain = 1f;
                    body.DrainEquipedItemDurability(listed, 1f);
                    body.DrainEquipedItemDurability(other, 1f);
                    Assert.Equal(99f, listed.m_durability, 3);
                    // The listed sword loses 1 point and the axe loses 3, and the game's rate is
                    // left at 3.
                    Assert.Equal(97f, other.m_durability, 3);
                    Assert.Equal(3f, Game.m_durabilityRate);
                }
                finally { Game.m_durabilityRate = 1f; }
            });
        }

        [Fact]
        public void ADungeonGrowsByTheBossesBeatenAndNoMoreWhenGeneratedAgain()
        {
            // Every burial chamber is laid out by its location's one generator, as in the game.
            string output = GameRun.Start("[6 - World]\nDungeons grow with each boss = 10\n",
                "setkey defeated_eikthyr", "location Crypt2", "location Crypt2").Output;
            // At 10 percent for one boss, 40 rooms become 44, and the floor is three quarters of
            // that, 33. Both location runs print 44, so regenerating does not grow it again.
            Assert.Equal(2, Regex.Matches(output, "Crypt2 \\(ForestCrypt\\) tries up to 44 rooms and keeps going past 33, where the game would try 40 ").Count);
        }

        [Fact]
        public void AMeadowsSpawnNeedingTheElderStaysOutWhileEarlyBiomesIsOn()
        {
            if (WorldGenerator.instance == null) WorldGenerator.Initialize(new World("Early", "Early"));
            SpawnSystem spawner = new GameObject("Spawner").AddComponent<SpawnSystem>();
            var spawn = new SpawnSystem.SpawnData { m_name = "Greydwarf", m_biome = Heightmap.Biome.Meadows, m_requiredGlobalKey = "defeated_gdking" };
            // The game's check is private, so it is reached by reflection.
            var good = AccessTools.Method(typeof(SpawnSystem), "IsSpawnPointGood");
            Hooked(typeof(EarlyBiomes), () =>
            {
                EarlyBiomes.Radius = Setting(0);
                EarlyBiomes.Enabled = Setting(true);
                // With radius 0 and the feature on, a Meadows spawn that needs that boss key is
                // refused at this point. Turned off, the same spawn is allowed.
                Assert.False((bool)good.Invoke(spawner, new object[] { spawn, new Vector3(10f, 0f, 10f) }));
                EarlyBiomes.Enabled = Setting(false);
                Assert.True((bool)good.Invoke(spawner, new object[] { spawn, new Vector3(10f, 0f, 10f) }));
            });
        }

        [Fact]
        public void TheHammerTakesDownOnlyListedPiecesInADvergrPlace()
        {
            World();
            // A Dvergr place at (500, 0, 500). The stool is 5 m from it, on the piece layer, with
            // a collider, a net view and wear.
            new GameObject("Mistlands_DvergrTownEntrance1").AddComponent<Location>().transform.position = new Vector3(500f, 0f, 500f);
            GameObject stool = new GameObject("dvergrprops_stool");
            stool.layer = LayerMask.NameToLayer("piece");
            stool.transform.position = new Vector3(505f, 0f, 500f);
            stool.AddComponent<BoxCollider>();
            stool.AddComponent<ZNetView>();
            stool.AddComponent<WearNTear>();
            // The wall stands in the same spot, but its name is not listed.
            GameObject wall = new GameObject("woodwall");
            wall.transform.position = stool.transform.position;
            GameObject farStool = new GameObject("dvergrprops_stool");
            farStool.transform.position = new Vector3(-900f, 0f, 0f);

            // Only a listed name near a Dvergr place qualifies: the wall fails by name, and the
            // far stool fails by distance.
            Assert.True(DvergrHammer.Qualifies(stool));
            Assert.False(DvergrHammer.Qualifies(wall));
            Assert.False(DvergrHammer.Qualifies(farStool));
            // The game's remove, with the hammer in hand and the camera on the stool.
            Hooked(typeof(DvergrHammer), () =>
            {
                DvergrHammer.Enabled = Setting(true);
                Player player = NewPlayer();
                player.transform.position = new Vector3(502f, 0f, 500f);
                ItemDrop.ItemData hammer = Item("Hammer", ItemDrop.ItemData.ItemType.Tool);
                player.GetInventory().AddItem(hammer);
                player.EquipItem(hammer);
                GameCamera camera = GameCamera.instance != null ? GameCamera.instance : new GameObject("_GameCamera").AddComponent<GameCamera>();
                // The camera stands 1 m east of the player and looks along +x, so the removal aims
                // at the stool at x 505.
                camera.transform.position = new Vector3(501f, 0f, 500f);
                camera.transform.rotation = Quaternion.LookRotation(Vector3.right);
                Assert.True((bool)AccessTools.Method(typeof(Player), "RemovePiece").Invoke(player, null));
                EngineLoop.Frame(0.02f);
                // Unity's == reports a destroyed object as null, so this checks the stool was
                // removed.
                Assert.True(stool == null);
            });
        }

        [Fact]
        public void ToolsComeBackAfterASwim()
        {
            Hooked(typeof(ReequipAfterSwim), () =>
            {
                ReequipAfterSwim.Enabled = Setting(true);
                Player player = NewPlayer();
                ItemDrop.ItemData axe = Item("AxeBronze", ItemDrop.ItemData.ItemType.OneHandedWeapon);
                player.GetInventory().AddItem(axe);
                player.EquipItem(axe);
                Assert.Same(axe, player.RightItem);
                // Five metres under the liquid level, two frames of swimming put the axe away.
                player.transform.position = new Vector3(0f, Floating.GetLiquidLevel(Vector3.zero) - 5f, 0f);
                EngineLoop.Frame(0.02f);
                EngineLoop.Frame(0.02f);
                Assert.Null(player.RightItem);
                player.transform.position = new Vector3(0f, Floating.GetLiquidLevel(Vector3.zero) + 5f, 0f);
                EngineLoop.Frame(0.02f);
                // Back above water, a 0.02 s frame is too short for the axe to return; after a
                // further 1 s frame it is back in hand.
                Assert.Null(player.RightItem);
                EngineLoop.Frame(1f);
                Assert.Same(axe, player.RightItem);
            });
        }

        [Fact]
        public void FearLeavesOutListedCreaturesAndOnlyWildlifePanics()
        {
            // Entries are trimmed and empty ones are skipped.
            CreatureFear.LeftOut = Setting("Boar, , Neck");
            Character boar = new GameObject("Boar_young").AddComponent<Character>();
            Character boar2 = new GameObject("Boar2").AddComponent<Character>();
            Assert.True(CreatureFear.LeftAlone(boar));
            // A name covers the prefab and the prefab with an underscore suffix, nothing longer.
            Assert.False(CreatureFear.LeftAlone(boar2));
            Assert.True(CreatureFear.Wild(boar2));
            // A boar counts as wildlife and a greydwarf does not.
            Assert.False(CreatureFear.Wild(new GameObject("Greydwarf").AddComponent<Character>()));
        }

        [Fact]
        public void WildlifeRunsFromAThunderStrikeAndThenGoesBackHome()
        {
            string output = GameRun.Start("[6 - World]\nCreature fear = true\n",
                "env ThunderStorm", "spawn Boar", "wait 10", "printcreatures", "env Clear", "wait 40", "printcreatures").Output;
            // The boar came at (0, 7) and wanders within a few metres of it while calm.
            float[] away = output.Split(new[] { "Setting debug environment: Clear" }, StringSplitOptions.None).Select(part =>
            {
                Match at = Regex.Match(part, @"Boar level 1 at \((-?\d+), -?\d+, (-?\d+)\)");
                // Takes x and z and measures from (0, 7), where the boar came.
                return new Vector2(float.Parse(at.Groups[1].Value), float.Parse(at.Groups[2].Value) - 7f).magnitude;
            }).ToArray();
            // Must be more than 6 m away after the storm and back within 6 m once calm.
            Assert.True(away[0] > 6f && away[1] < 6f, string.Join(", ", away));
        }

        [Fact]
        public void ASpiritFleesATorchAndWildlifeFleesAStrike()
        {
            World();
            Hooked(typeof(CreatureFear), () =>
            {
                CreatureFear.Enabled = Setting(true);
                CreatureFear.Shy = Setting(true);
                CreatureFear.Thunder = Setting(true);
                Player player = NewPlayer();
                // The player holds a torch with the ghost 4 m east of it. The 3 s frame comes
                // before any creature exists.
                player.transform.position = new Vector3(1000f, 100f, 0f);
                ItemDrop.ItemData torch = Item("Torch", ItemDrop.ItemData.ItemType.Torch);
                player.GetInventory().AddItem(torch);
                player.EquipItem(torch);
                EngineLoop.Frame(3f);
                GameObject ghost = new GameObject("Ghost");
                ghost.transform.position = new Vector3(1004f, 100f, 0f);
                ghost.AddComponent<Character>();
                ghost.AddComponent<MonsterAI>();
                GameObject deer = new GameObject("Deer");
                deer.transform.position = new Vector3(-1000f, 100f, 0f);
                deer.AddComponent<Character>();
                deer.AddComponent<MonsterAI>();
                // A brain another machine owns fails its base step here, so it does not run.
                GameObject theirs = new GameObject("Deer");
                theirs.transform.position = new Vector3(-1000f, 100f, 5f);
                theirs.AddComponent<ZNetView>().GetZDO().SetOwner(99L);
                theirs.AddComponent<Character>();
                theirs.AddComponent<MonsterAI>();
                // The strike lands 10 m west of both deer.
                CreatureFear.Strike(new Vector3(-1010f, 100f, 0f));
                // Calm creatures stand for their first five seconds; scared ones run away at once.
                for (int i = 0; i < 100; i++) EngineLoop.Frame(0.02f);
                // Over 100 frames of 0.02 s, 2 s in all, the ghost moves more than 2 m east, away
                // from the torch.
                Assert.True(ghost.transform.position.x > 1006f, "ghost at " + ghost.transform.position);
                // Our deer moves more than 2 m east, away from the strike; the deer owned by peer
                // 99 does not move.
                Assert.True(deer.transform.position.x > -998f, "deer at " + deer.transform.position);
                Assert.Equal(-1000f, theirs.transform.position.x);
            });
        }

        [Fact]
        public void ATrophyStandShowsItsCreaturesName()
        {
            World();
            GameObject trophy = new GameObject("TrophyNeck");
            ItemDrop drop = trophy.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_trophy_neck";
            drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
            ObjectDB.instance.m_items.Add(trophy);
            GameObject neck = new GameObject("Neck");
            neck.AddComponent<Character>().m_name = "Neck";
            // The creature's name is found through the prefab whose drops include this trophy.
            neck.AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = trophy });
            ZNetScene.instance.m_prefabs.Add(neck);

            GameObject stand = new GameObject("MP_TrophyPlaque");
            ZNetView view = stand.AddComponent<ZNetView>();
            stand.AddComponent<ItemStand>();
            TrophyPlate plate = stand.AddComponent<TrophyPlate>();
            // One line, so the plate shows only the creature's name in bold.
            plate.OneLine = true;
            EngineLoop.Frame(0.02f);
            // The item is written straight to the stand's ZDO, and Refresh rereads it.
            view.GetZDO().Set(ZDOVars.s_item, "TrophyNeck");
            plate.Refresh();
            Assert.Equal("<b>Neck</b>", stand.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        }

        [Fact]
        public void TheLootAddOnsMagicIsSeenOnlyWhenItIsLoaded()
        {
            ItemDrop.ItemData item = Item("SwordIron", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            // The item carries the loot add-on's rarity data.
            item.m_customData[EpicLootTogether.MagicKey] = "{\"Rarity\":2}";
            // Not magic while the add-on is not among BepInEx's loaded plugins.
            Assert.False(EpicLootTogether.Magic(item));
            // Registering a plugin info under the add-on's GUID makes it count as loaded.
            Chainloader.PluginInfos[EpicLootTogether.Guid] = new PluginInfo();
            try
            {
                Assert.True(EpicLootTogether.Magic(item));
                // The text null is read as no magic.
                item.m_customData[EpicLootTogether.MagicKey] = "null";
                Assert.False(EpicLootTogether.Magic(item));
            }
            finally { Chainloader.PluginInfos.Remove(EpicLootTogether.Guid); }
        }

        [Fact]
        public void TheTrackerPanelShowsItsText()
        {
            // Shown first before the HUD is there, then with the same text once it is.
            if (Hud.instance != null) UnityEngine.Object.DestroyImmediate(Hud.instance.gameObject);
            ZeldaTracker.Show("Rune Hand", "Glue two planks", "[E]", null, "");
            Hud hud = TheHud();
            ZeldaTracker.Show("Rune Hand", "Glue two planks", "[E]", null, "");
            Assert.True(ZeldaTracker.Visible);
            string shown = hud.m_rootObject.transform.Find("CysaRa_RuneHandTutorial").GetComponentInChildren<Text>().text;
            // The title is in bold in a gold colour, the hint is plain and the key is yellow, each
            // on its own line.
            Assert.Equal("<color=#D9A441><b>Rune Hand</b></color>\nGlue two planks\n<color=yellow>[E]</color>", shown);
            ZeldaTracker.Hide();
            Assert.False(ZeldaTracker.Visible);
        }

        [Fact]
        public void AReputationMapsToItsBand()
        {
            Assert.Equal(Rank.Honoured, Renown.Of(45));
            // -10 is still Neutral and -11 is Unfriendly, so Neutral starts at -10.
            Assert.Equal(Rank.Neutral, Renown.Of(-10));
            Assert.Equal(Rank.Unfriendly, Renown.Of(-11));
            Assert.Equal(Rank.KinSworn, Renown.Of(150));
            Assert.Equal(Rank.Hated, Renown.Of(-150));
            // Attacks at -70 but not at -40.
            Assert.True(Renown.Attacks(-70));
            Assert.False(Renown.Attacks(-40));
            Assert.Equal(70, Renown.FloorOf(Rank.Revered));
        }

        [Fact]
        public void RoomPlansKeepWithinBoundsAndLeaveUnsetThemesAlone()
        {
            DungeonRooms.GrowthPerBoss = Setting(0);
            DungeonRooms.FrostCaves = Setting(500);
            DungeonRooms.BurialChambers = Setting(0);
            // No setting and no growth: the game's numbers stand.
            Assert.False(DungeonRooms.Plan(Room.Theme.ForestCrypt, 20, 30, 5, out int min, out int max));
            Assert.Equal(new[] { 20, 30 }, new[] { min, max });
            // A huge setting is held at 200, and the floor at three quarters of it.
            Assert.True(DungeonRooms.Plan(Room.Theme.Cave, 20, 30, 0, out min, out max));
            Assert.Equal(new[] { 150, 200 }, new[] { min, max });
            // Growth is held to 50 percent a boss.
            DungeonRooms.GrowthPerBoss = Setting(90);
            // 90 percent is held to 50. Ten rooms plus 50 percent for each of two bosses gives 20,
            // with a floor of 15.
            Assert.True(DungeonRooms.Plan(Room.Theme.ForestCrypt, 10, 10, 2, out min, out max));
            Assert.Equal(new[] { 15, 20 }, new[] { min, max });
        }

        [Fact]
        public void RegenFactorIsHeldBetweenATenthAndForty()
        {
            // The factor is the pool over the reference, held between 0.1 and 40. 5 over 100 rises
            // to 0.1, and 5000 over 100 drops to 40.
            Assert.Equal(0.1f, RegenScale.Factor(5f, 100f));
            Assert.Equal(40f, RegenScale.Factor(5000f, 100f));
            // A zero pool gives a factor of 1; 250 over 100 gives 2.5.
            Assert.Equal(1f, RegenScale.Factor(0f, 100f));
            Assert.Equal(2.5f, RegenScale.Factor(250f, 100f));
        }

        [Fact]
        public void DurabilityListsSplitOnCommasSemicolonsAndLines()
        {
            // Splits on commas, semicolons and line breaks, drops empty entries, lowercases and
            // removes spaces, so Torch Mist becomes torchmist.
            Assert.Equal(new[] { "torch", "torchmist", "sparkler" }, DurabilityLeftOut.Parse("Torch; Torch Mist,\n,Sparkler"));
        }
    }
}
