/*
 * Tests chest rules, the slot panel and bags, parties, tree drops and hidden build pieces in two
 * ways: in-process, by setting the add-on's static settings and stepping frames, or by starting
 * the whole game through GameRun and reading what its console printed. In-process tests share one
 * temporary config file, and Set, Own and Mine bind an entry in it, force its value and return it
 * in one of three forms. Each test assigns its settings first and then calls Frame or Lay before
 * asserting. Objects a test makes go into _made, and Dispose destroys them and clears the static
 * local player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using CysaRa.Content;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CysaRa.Tests
{
    /// Chest rules, the slot panel and bags, parties, trees and hidden pieces, in-process through the
    /// add-on's own classes on the stand-in world.
    public class ChestsSlotsTests : IDisposable
    {
        /// <summary>
        /// One file for the whole class, under a new GUID name in the temp folder, so no earlier
        /// run's saved values are read back; BepInEx hands back the existing entry when a key is
        /// bound again, which is why every helper also sets Value.
        /// </summary>
        static readonly ConfigFile File = new ConfigFile(Path.Combine(Path.GetTempPath(), "cysara-chests-" + Guid.NewGuid().ToString("N") + ".cfg"), false);
        /// <summary>
        /// GameObjects made by Chest, Me, ItemPrefab and the stump; Dispose destroys these after
        /// each test.
        /// </summary>
        readonly List<GameObject> _made = new List<GameObject>();

        public ChestsSlotsTests()
        {
            // xUnit makes a new instance for every test, so this runs before each one but only
            // fills the logger when it is missing.
            if (Plugin.Log == null) Plugin.Log = new ManualLogSource("tests");
            // The new object is not kept, so this relies on the constructor filling
            // ZDOMan.instance; later tests find it set and skip this.
            if (ZDOMan.instance == null) new ZDOMan(1L);
        }

        public void Dispose()
        {
            foreach (GameObject go in _made) UnityEngine.Object.DestroyImmediate(go);
            // The local player is static, so it is cleared too; otherwise the next test would
            // start with this test's destroyed player.
            Player.m_localPlayer = null;
        }

        /// <summary>
        /// Binds the key, forces the value even if an earlier test left another in the shared file,
        /// and registers it with ConfigSync as a synced setting.
        /// </summary>
        static Synced<T> Set<T>(string key, T value)
        {
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return ConfigSync.Register(entry, value);
        }

        /// <summary>
        /// Same binding, registered through RegisterOption as a per-player option.
        /// </summary>
        static PlayerOption<T> Own<T>(string key, T value)
        {
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return ConfigSync.RegisterOption(entry, value);
        }

        /// <summary>
        /// Same binding with no ConfigSync registration, for settings the add-on holds as a plain
        /// ConfigEntry.
        /// </summary>
        static ConfigEntry<T> Mine<T>(string key, T value)
        {
            var entry = File.Bind("tests", key, value, "");
            entry.Value = value;
            return entry;
        }

        static void Frame()
        {
            // Two frames, 0.6 s of game time.
            EngineLoop.Frame(0.3f);
            EngineLoop.Frame(0.3f);
        }

        // A frame, and the inventory laid out as the add-on's tick does.
        static void Lay()
        {
            Frame();
            InventoryRows.Tick();
        }

        /// <summary>
        /// A non-null given is written to the chest's ZDO as MP_ChestName, the name the rule
        /// strings below refer to, such as "Ore chest"; null leaves the chest unnamed, so no named
        /// rule can match it.
        /// </summary>
        Container Chest(string given, Vector3 at)
        {
            var go = new GameObject("piece_chest_wood");
            _made.Add(go);
            go.transform.position = at;
            var view = go.AddComponent<ZNetView>();
            var chest = go.AddComponent<Container>();
            if (given != null) view.GetZDO().Set("MP_ChestName", given);
            return chest;
        }

        /// <summary>
        /// shared is the $-prefixed name the rule strings list, such as $item_iron; the drop prefab
        /// is a new GameObject named by prefab and is not put in _made.
        /// </summary>
        static ItemDrop.ItemData Item(string prefab, string shared, ItemDrop.ItemData.ItemType type)
        {
            var item = new ItemDrop.ItemData();
            item.m_shared.m_name = shared;
            item.m_shared.m_itemType = type;
            item.m_shared.m_maxStackSize = 50;
            item.m_dropPrefab = new GameObject(prefab);
            return item;
        }

        Player Me(string name)
        {
            var go = new GameObject("Player");
            _made.Add(go);
            var player = go.AddComponent<Player>();
            // The & 0xffff keeps only the low 16 bits of the name's hash, so the id is between 0
            // and 65535 and never negative.
            player.SetPlayerID(name.GetHashCode() & 0xffff, name);
            return player;
        }

        // ---- chest rules --------------------------------------------------------------

        [Fact]
        public void CraftingTakesOnlyFromAllowedChestsAndAChestRefusesWhatItsRulesDeny()
        {
            Container ore = Chest("Ore chest", new Vector3(0, 0, 0));
            Container pantry = Chest("Pantry", new Vector3(2, 0, 0));
            Container plain = Chest(null, new Vector3(4, 0, 0));
            QolChestRules.Enabled = Set("craft on", true);
            QolChestRules.Skips = Set("skips", "");
            QolChestRules.Only = Set("only", "");
            // A leading ! denies: crafting may not take iron from the ore chest, while everything
            // else it holds stays usable.
            QolChestRules.Items = Set("items", "Ore chest: !$item_iron");
            QolChestRules.StoreEnabled = Set("store on", true);
            // Ground rules are separate from crafting ones: here the ore chest refuses wood that
            // is being put away from the ground.
            QolChestRules.Ground = Set("ground", "Ore chest: !$item_wood");
            // A list with no ! allows only what it names, so the pantry takes the hammer and
            // nothing else.
            QolChestRules.Pockets = Set("pockets", "Pantry: $item_hammer");
            Frame();

            // The pantry has no crafting rule, so it still gives iron; the ore chest's rule names
            // only iron, so it still gives wood on the next line.
            List<Container> iron = Nearby.ForCraftingItem(Vector3.zero, 25f, "$item_iron");
            Assert.DoesNotContain(ore, iron);
            Assert.Contains(pantry, iron);
            Assert.Contains(ore, Nearby.ForCraftingItem(Vector3.zero, 25f, "$item_wood"));

            var wood = Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material);
            var drop = new GameObject("Wood").AddComponent<ItemDrop>();
            _made.Add(drop.gameObject);
            drop.m_itemData = wood;
            // The drop lies at the ore chest, at distance 0, but its Ground rule denies wood, and
            // the pantry at distance 2 is picked over the unnamed chest at 4.
            Assert.Equal(pantry, GroundStore.ChestFor(drop, ore.transform.position, 10f, false));
            // Fits goes by the Pockets list: the pantry allows only the hammer, and the unnamed
            // chest has no list at all.
            Assert.False(StorageRoutes.Fits(pantry, wood));
            Assert.True(StorageRoutes.Fits(plain, wood));

            // Off, every rule is ignored.
            QolChestRules.Enabled.Value = false;
            QolChestRules.StoreEnabled.Value = false;
            Frame();
            Assert.Contains(ore, Nearby.ForCraftingItem(Vector3.zero, 25f, "$item_iron"));
            Assert.True(StorageRoutes.Fits(pantry, wood));
        }

        [Fact]
        public void AGlobSkipsAChestAndSkippingWinsOverOnly()
        {
            Container ore = Chest("Ore chest", new Vector3(0, 0, 0));
            Container pantry = Chest("Pantry", new Vector3(2, 0, 0));
            QolChestRules.Enabled = Set("craft on", true);
            // Skips is matched as a glob without regard to case: ORE* matches "Ore chest".
            QolChestRules.Skips = Set("skips", "ORE*");
            // Only names both chests, split by ';' and in other case, yet the skip still drops the
            // ore chest.
            QolChestRules.Only = Set("only", "pantry; ore chest");
            QolChestRules.Items = Set("items", "");
            Frame();
            List<Container> kept = Nearby.ForCrafting(Vector3.zero, 25f);
            Assert.DoesNotContain(ore, kept);
            Assert.Contains(pantry, kept);
        }

        [Fact]
        public void AnItemListAllowsOnlyItsItemsAndAMarkedWordIsRefused()
        {
            Container ore = Chest("Ore chest", new Vector3(0, 0, 0));
            QolChestRules.StoreEnabled = Set("store on", true);
            QolChestRules.Ground = Set("ground", "");
            // Several chest patterns are split by |, and Ore* matches. $item_iron is allowed; the
            // ! makes -$item_tin refused; wood is unlisted, and a list of allowed items admits
            // only those.
            QolChestRules.Pockets = Set("pockets", "Ore*|Metal chest: $item_iron, !-$item_tin");
            Frame();
            Assert.True(StorageRoutes.Fits(ore, Item("Iron", "$item_iron", ItemDrop.ItemData.ItemType.Material)));
            Assert.False(StorageRoutes.Fits(ore, Item("Tin", "$item_tin", ItemDrop.ItemData.ItemType.Material)));
            Assert.False(StorageRoutes.Fits(ore, Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material)));
        }

        // ---- slots, bags and backpack ------------------------------------------------

        void PanelOn(int quick, int food)
        {
            // Turns the panel on with the given counts of quick and food slots, no ammo slot,
            // type-limited quick slots, the slot API on, the two extra quick slots off and the
            // backpack on.
            Plugin.EquipmentAndQuickSlotsAllowed = Set("panel allowed", true);
            Plugin.EquipmentAndQuickSlots = Own("panel", true);
            EquipmentSlots.QuickSlots = Own("quick", quick);
            Plugin.FoodSlots = Own("food", food);
            Plugin.AmmoSlot = Own("ammo", false);
            Plugin.QuickSlotsAnyItem = Own("any", false);
            QolSlots.SlotApi = Mine("api", true);
            QolSlots.TwoMore = Mine("two more", false);
            Backpack.Enabled = Set("backpack", true);
            // Maps a bag's prefab name to extra rows: BeltStrength:2 gives the two rows
            // SlotsHoldItemsByIdAndAWornBagAddsRows checks.
            QolSlots.BagNames = Mine("bags", "BeltStrength:2");
        }

        [Fact]
        public void SlotsHoldItemsByIdAndAWornBagAddsRows()
        {
            Player me = Me("Tove");
            me.SetLocalPlayer();
            PanelOn(6, 3);
            Lay();
            Inventory bag = me.GetInventory();
            Assert.True(SlotsApi.IsActive());
            // Rows before any bag is worn, so the later check is relative and does not depend on
            // the base layout.
            int rows = SlotsApi.GetBagRows();

            var meat = Item("CookedMeat", "$item_cookedmeat", ItemDrop.ItemData.ItemType.Consumable);
            meat.m_shared.m_food = 30f;
            bag.AddItem(meat);
            // The meat goes into the inventory first; AddItem then answers with the id of the slot
            // it used, food1 for the first food.
            Assert.Equal("food1", SlotsApi.AddItem(meat));
            Assert.Same(meat, SlotsApi.GetItem("food1"));
            // One entry per quick slot, 6 as PanelOn set, even though no quick slot holds anything
            // yet.
            Assert.Equal(6, SlotsApi.GetQuickItems().Count);

            var belt = Item("BeltStrength", "$item_beltstrength", ItemDrop.ItemData.ItemType.Utility);
            bag.AddItem(belt);
            // Wearing the belt changes nothing until the next Lay lays the rows out again.
            me.EquipItem(belt, false);
            Lay();
            Assert.Equal(rows + 2, SlotsApi.GetBagRows());
            // The meat followed its cell down.
            Assert.Same(meat, SlotsApi.GetItem("food1"));

            // There is no frame after switching the API off, yet lookups already come back empty.
            QolSlots.SlotApi.Value = false;
            Assert.Null(SlotsApi.GetItem("food1"));
            Assert.Empty(SlotsApi.GetSlotIds());
        }

        [Fact]
        public void ThePlainBackpackGoesIntoTheGameFromItsStartWhileBackpackIsOn()
        {
            // Runs the whole game with Backpack switched on under its section, then looks for the
            // line the game prints about the plain backpack.
            GameRun on = GameRun.Start("[9 - Crafting and inventory]\nBackpack = true\n", "wait 1");
            Assert.Contains("The plain backpack is in the item list.", on.Output);
            // With no settings file written, the game never prints that line.
            GameRun off = GameRun.Start(null, "wait 1");
            Assert.DoesNotContain("The plain backpack", off.Output);
        }

        [Fact]
        public void AFoodSlotRefusesStoneAndTheFreeCellOfFoodIsAFoodCell()
        {
            Player me = Me("Tove");
            me.SetLocalPlayer();
            PanelOn(6, 3);
            Lay();
            var stone = Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material);
            // Neither CanPut nor PutItem lets a Material into a food slot.
            Assert.False(SlotsApi.CanPut("food2", stone));
            Assert.False(SlotsApi.PutItem("food2", stone));
            // Quick 7 is off until Two more quick slots is on.
            Assert.False(SlotsApi.IsOpen("quick7"));
            // quick7 opens with no Lay after the change.
            QolSlots.TwoMore.Value = true;
            Assert.True(SlotsApi.IsOpen("quick7"));
        }

        // ---- parties -------------------------------------------------------------------

        [Fact]
        public void PartyApiAnswersForAPartyOfTwoAndSaysChangedOncePerChange()
        {
            // PartyApi's patches apply only inside this test; finally removes them, so the other
            // tests run unpatched.
            var harmony = new Harmony("tests.party");
            harmony.CreateClassProcessor(typeof(PartyApiPatches)).Patch();
            try
            {
                Player me = Me("Tove");
                me.SetLocalPlayer();
                Player ada = Me("Ada");
                Parties.Enabled = Set("parties", true);
                Parties.Size = Set("party size", 5);
                // The party API has its own switch in QolSlots, separate from Parties.Enabled.
                QolSlots.PartyApi = Mine("party api", true);
                int changed = 0;
                Action count = () => changed++;
                PartyApi.Changed += count;
                Frame();
                Parties.Tick();
                // The count is reset after the first tick, so any Changed raised while setting up
                // is not counted.
                changed = 0;

                Assert.Equal("You invited Ada to your party.", Parties.Invite("Ada"));
                PartyTests.Answer(ada);
                Frame();
                Parties.Tick();
                // A second tick with nothing new keeps the count at 1, so Changed fires once per
                // change rather than once per tick.
                Parties.Tick();
                Assert.Equal(1, changed);
                Assert.True(PartyApi.InParty());
                Assert.True(PartyApi.IsLeader());
                Assert.Equal(2, PartyApi.GetSize());
                // Member names match without regard to case.
                Assert.True(PartyApi.IsMemberName("ADA"));
                Assert.True(PartyApi.IsPartyMateOf(ada));

                // With the API off it answers as if in no party, though the party itself lasts
                // until Leave.
                QolSlots.PartyApi.Value = false;
                Assert.False(PartyApi.InParty());
                Assert.Empty(PartyApi.GetMembers());
                PartyApi.Changed -= count;
                // The roster is static, so leaving keeps this party out of later tests.
                Parties.Leave();
            }
            finally { harmony.UnpatchAll(harmony.Id); }
        }

        [Fact]
        public void ThePartyCommandAnswersFromTheGameStart()
        {
            // "party" alone reports no party, and inviting a name no player has gets its own
            // refusal.
            GameRun run = GameRun.Start("[6 - World]\nParties = true\n", "party", "party invite Nobody");
            Assert.Contains("You are not in a party.", run.Output);
            Assert.Contains("No player called Nobody is here.", run.Output);
        }

        [Fact]
        public void APartyTakesNoMoreThanItsLimit()
        {
            Player me = Me("Tove");
            me.SetLocalPlayer();
            Player ada = Me("Ada");
            // Bo exists only so the invite has a real target; it is refused by size before any
            // answer.
            Me("Bo");
            Parties.Enabled = Set("parties", true);
            Parties.Size = Set("party size", 2);
            // Clears any party an earlier test left in the static roster.
            Parties.Leave();
            Parties.Invite("Ada");
            PartyTests.Answer(ada);
            Assert.Equal("The party is full at 2.", Parties.Invite("Bo"));
            // Roster holds the leader and Ada, the limit of 2.
            Assert.Equal(2, Parties.Roster.Count);
            Parties.Leave();
        }

        // ---- saplings, collectors, seeds and stumps ----------------------------------------

        [Fact]
        public void TheCultivatorPlantsTheWildTreesFromTheGameStart()
        {
            // The wait lets the setting take effect before "pieces" lists the cultivator's build
            // menu.
            GameRun run = GameRun.Start("[5 - Production]\nPlant every tree = true\n", "spawn Cultivator 1 1 e", "wait 0.1", "pieces");
            Assert.Contains("Plant every tree: added 7 saplings to the cultivator.", run.Output);
            // The game's own sapling and the added QolSapling pieces appear in the same menu line.
            Assert.Contains("Build menu: Beech_Sapling, QolSapling_Birch, QolSapling_Oak", run.Output);
        }

        [Fact]
        public void ASwitchedOnCollectorIsInTheHammerFromTheGameStart()
        {
            // Only the tar collector is switched on, so the feather one must stay out of the
            // hammer.
            GameRun run = GameRun.Start("[5 - Production]\nTar collector = true\n", "spawn Hammer 1 1 e", "wait 0.1", "pieces");
            Assert.Contains("MP_TarCollector", run.Output);
            Assert.DoesNotContain("MP_FeatherCollector", run.Output);
        }


        GameObject ItemPrefab(string name, ItemDrop.ItemData.ItemType type)
        {
            // Its shared name is $item_ plus the lower-case name, such as Wood giving $item_wood,
            // and m_dropPrefab points back at the object itself.
            var go = new GameObject(name);
            _made.Add(go);
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_itemType = type;
            drop.m_itemData.m_dropPrefab = go;
            return go;
        }

        static int Count(string name)
        {
            // Spawned copies carry Unity's "(Clone)" suffix, which is why stumps are counted by
            // "Beech_Stub(", leaving the prefab out; the seed prefab is counted too, but it
            // cancels out between the before and after counts.
            int n = 0;
            foreach (ItemDrop drop in ItemDrop.GetInstances()) if (drop != null && drop.gameObject.name.StartsWith(name)) n++;
            return n;
        }

        [Fact]
        public void AFelledTreeDropsItsSeedAndLeavesAStumpOnlyAsTheStumpSettingSays()
        {
            // Three patch classes apply only for this test; finally removes them together with
            // every drop left in the world.
            var harmony = new Harmony("tests.trees");
            harmony.CreateClassProcessor(typeof(TreeSeeds)).Patch();
            harmony.CreateClassProcessor(typeof(Patches.GatheringPatches)).Patch();
            harmony.CreateClassProcessor(typeof(TreeStumps)).Patch();
            try
            {
                TreeSeeds.Always = Set("seed always", true);
                TreeSeeds.Multiplier = Set("seed times", 1f);
                TreeStumps.Mode = Set("stumps", "No stump");
                GameObject wood = ItemPrefab("Wood", ItemDrop.ItemData.ItemType.Material);
                GameObject seeds = ItemPrefab("BeechSeeds", ItemDrop.ItemData.ItemType.Material);
                var stump = new GameObject("Beech_Stub");
                _made.Add(stump);
                // The stump prefab has an ItemDrop, so its spawned copies show up in
                // ItemDrop.GetInstances and Count sees them.
                stump.AddComponent<ItemDrop>();

                foreach (string mode in new[] { "No stump", "As in the game" })
                {
                    TreeStumps.Mode.Value = mode;
                    // A fresh tree each round, with health 1 so a single hit of 10 chop fells it.
                    var tree = new GameObject("Beech1").AddComponent<TreeBase>();
                    tree.m_health = 1f;
                    tree.m_stubPrefab = stump;
                    tree.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = wood, m_stackMin = 1, m_stackMax = 1, m_weight = 1f });
                    // The seed is listed but never rolled.
                    tree.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = seeds, m_stackMin = 1, m_stackMax = 1, m_weight = 0f });
                    int seedsBefore = Count("BeechSeeds"), stumpsBefore = Count("Beech_Stub(");
                    var hit = new HitData();
                    hit.m_damage.m_chop = 10f;
                    tree.Damage(hit);
                    // One seed appears although its weight is 0, so it comes from Always at a
                    // multiplier of 1 rather than from the drop table's roll.
                    Assert.Equal(seedsBefore + 1, Count("BeechSeeds"));
                    // "No stump" adds no stump; "As in the game" adds one.
                    Assert.Equal(stumpsBefore + (mode == "No stump" ? 0 : 1), Count("Beech_Stub("));
                }
            }
            finally
            {
                harmony.UnpatchAll(harmony.Id);
                // Copied first, so destroying objects does not change the list being walked.
                foreach (ItemDrop drop in new List<ItemDrop>(ItemDrop.GetInstances())) if (drop != null) UnityEngine.Object.DestroyImmediate(drop.gameObject);
            }
        }

        // ---- hidden pieces ----------------------------------------------------------------

        const string Kit = "[3 - Building]\nMore hidden game pieces = true\nHidden game pieces need finding first = true\nHaldor sells building plans = true\n";

        // The build menu lines the pieces command printed.
        static List<string> Menus(GameRun run)
        {
            var menus = new List<string>();
            // Each "pieces" command prints one such line, so menus[0] answers the first command
            // and menus[1] the later one.
            foreach (string line in run.Output.Split('\n')) if (line.StartsWith("Build menu: ")) menus.Add(line);
            return menus;
        }

        [Fact]
        public void AKitPieceStaysOutOfTheHammerUntilItsPlanIsBoughtAtTheTrader()
        {
            // The menu is listed once before Haldor is spawned, the key set, the coins given and
            // the plans bought, and once after.
            GameRun run = GameRun.Start(Kit, "wait 0.1", "spawn Hammer 1 1 e", "wait 0.1", "pieces", "spawn Haldor", "setkey defeated_dragon",
                "spawn Coins 300 1 p", "buy Fuling building plans", "pieces");
            Assert.Contains("Bought Fuling building plans", run.Output);
            List<string> menus = Menus(run);
            Assert.DoesNotContain("goblin_fence", menus[0]);
            Assert.Contains("goblin_fence", menus[1]);

            // Off, nothing is hidden.
            GameRun off = GameRun.Start(Kit.Replace("need finding first = true", "need finding first = false"), "wait 0.1", "spawn Hammer 1 1 e", "wait 0.1", "pieces");
            Assert.Contains("goblin_fence", Menus(off)[0]);
        }
    }
}
