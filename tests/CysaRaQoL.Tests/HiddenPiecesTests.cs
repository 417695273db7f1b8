/*
 * Tests the hidden-pieces feature in two ways. The first two tests start the game from a settings
 * text and a script of console commands through GameRun, then read what it prints. The third
 * builds an ObjectDB, a ZNetScene and the HiddenPieces settings in-process, then places a kit
 * chest through the player's own PlacePiece. Because it swaps static instances and settings, its
 * finally block puts them back whether or not an assertion failed.
 */
using System.Collections.Generic;
using System.Linq;
using CysaRa.Content;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static CysaRa.Tests.SurvivalTests;

namespace CysaRa.Tests
{
    /// The hidden pieces' settings from the game's start, their texts, and the kit pieces a
    /// player builds.
    public class HiddenPiecesTests
    {
        /// <summary>
        /// Settings text that turns the switch on; each test appends its own lines under the same
        /// section.
        /// </summary>
        const string Kit = "[3 - Building]\nMore hidden game pieces = true\n";

        /// <summary>
        /// Keeps the build menu lines in the order printed, so index 0 is the first pieces
        /// command's menu, 1 the second's, and so on.
        /// </summary>
        static List<string> Menus(GameRun run) =>
            run.Output.Split('\n').Where(line => line.StartsWith("Build menu: ")).ToList();

        // The server's settings as the remote server sends them.
        static string FromServer(params string[] pairs)
        {
            // Package layout: a leading true, the number of pairs, then each key and value in
            // turn; for two pairs that is true, 2 and four strings.
            var package = new ZPackage();
            package.Write(true);
            package.Write(pairs.Length / 2);
            foreach (string text in pairs) package.Write(text);
            return "fromserver CysaRaQoL_Settings " + package.GetBase64();
        }

        [Fact]
        public void TheHammerFollowsExtraPieceListAndMoreHiddenGamePieces()
        {
            // The local list has four entries. The beam is added at a cost of one Wood,
            // goblin_pole is switched off, the beehive is refused, and goblin_stairs has no colon,
            // so it cannot be read. The pieces command prints the menu before joining, after
            // joining, and after the server's settings arrive.
            GameRun run = GameRun.Start(Kit + "Extra piece list = dvergrtown_wood_beam: Wood 1; goblin_pole: off; piece_beehive: Wood 3; goblin_stairs Wood 2\n",
                "spawn Hammer 1 1 e", "wait 0.1", "pieces", "join", "wait 0.1", "pieces",
                FromServer("3 - Building/More hidden game pieces", "true", "3 - Building/Extra piece list", "goblin_fence: off"), "wait 0.1", "pieces");
            List<string> menus = Menus(run);
            Assert.Contains("dvergrtown_wood_beam", menus[0]);
            // goblin_fence is not in the local list yet shows up, so the switch alone brings it
            // in; an off entry takes a piece out.
            Assert.Contains("goblin_fence", menus[0]);
            Assert.DoesNotContain("goblin_pole", menus[0]);
            Assert.DoesNotContain("piece_beehive", menus[0]);
            Assert.Contains("Extra piece list: piece_beehive is left out, as it is not a building piece or it drops loot.", run.Output);
            Assert.Contains("Extra piece list: could not read \"goblin_stairs Wood 2\"", run.Output);
            // On the server, which has not said it yet, the switch is off: the added pieces go.
            Assert.Equal("Build menu: woodwall, wood_floor, piece_chest_wood, piece_workbench, fire_pit, forge, itemstand, itemstandh", menus[1].Trim());
            // The server's switch and list then decide.
            Assert.Contains("goblin_pole", menus[2]);
            // The server's list replaces the local one: goblin_pole, switched off only locally, is
            // back, the fence it switches off goes, and the beam it never adds is gone.
            Assert.DoesNotContain("goblin_fence", menus[2]);
            Assert.DoesNotContain("dvergrtown_wood_beam", menus[2]);
        }

        [Fact]
        public void AFoundKindIsToldInWords()
        {
            // With finding required, a beam is spawned after the player is moved, and four seconds
            // later the find is announced at the centre of the screen.
            GameRun run = GameRun.Start(Kit + "Extra piece list = dvergrtown_wood_beam: Wood 1\nHidden game pieces need finding first = true\n",
                "goto 0 -7000", "spawn dvergrtown_wood_beam", "wait 4");
            Assert.Contains("[Center] You found a Dvergr building: the Dvergr pieces are in your hammer", run.Output);
        }

        [Fact]
        public void AKitChestAPlayerBuildsStartsEmptyAndDropsOnlyWhatItCost()
        {
            // A ZDOMan is made only when none exists yet; one left by an earlier test is kept.
            if (ZDOMan.instance == null) new ZDOMan(1L);
            ZNetScene scene = ZNetScene.instance;
            ObjectDB db = ObjectDB.instance;
            // An inactive parent keeps every prefab below it inactive in the hierarchy, so their
            // components do not wake and FindObjectsOfType skips them.
            var made = new GameObject("_HiddenPrefabs");
            made.SetActive(false);
            GameObject Prefab(string name) { var go = new GameObject(name); go.transform.SetParent(made.transform, false); return go; }
            GameObject Item(string name)
            {
                GameObject go = Prefab(name);
                ItemDrop drop = go.AddComponent<ItemDrop>();
                // The name is the key CountItems looks for, and the item drops as a copy of this
                // object, so Drops can match the spawned copies by name prefix.
                drop.m_itemData.m_shared.m_name = "$item_" + name;
                drop.m_itemData.m_dropPrefab = go;
                return go;
            }
            GameObject wood = Item("Wood"), coins = Item("Coins"), hammer = Item("Hammer");
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = Prefab("_HammerPieceTable").AddComponent<PieceTable>();
            GameObject chest = Prefab("TreasureChest_dvergrtown");
            chest.AddComponent<Piece>();
            chest.AddComponent<WearNTear>();
            // A chest found in the world holds five coins and drops three more when destroyed; the
            // built one must get neither.
            chest.AddComponent<Container>().m_defaultItems.m_drops.Add(new DropTable.DropData { m_item = coins, m_stackMin = 5, m_stackMax = 5, m_weight = 1f });
            chest.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = coins, m_stackMin = 3, m_stackMax = 3, m_weight = 1f });
            // The ObjectDB is added while its object is inactive, so it wakes only at
            // SetActive(true), with the item list already filled; the ZNetScene below is set up
            // the same way.
            var dbObject = new GameObject("_ObjectDB");
            dbObject.SetActive(false);
            dbObject.AddComponent<ObjectDB>().m_items.AddRange(new[] { wood, coins, hammer });
            dbObject.SetActive(true);
            var sceneObject = new GameObject("_ZNetScene");
            sceneObject.SetActive(false);
            sceneObject.AddComponent<ZNetScene>().m_prefabs.Add(chest);
            sceneObject.SetActive(true);
            HiddenPieces.MoreOn = Setting(true);
            // The kit chest costs ten Wood, which is what removing it must give back.
            HiddenPieces.PieceList = Setting("TreasureChest_dvergrtown: Wood 10");
            HiddenPieces.NeedFinding = Setting(false);
            var objects = new List<GameObject> { made, dbObject, sceneObject };
            try
            {
                Hooked(typeof(HiddenPieces), () =>
                {
                    Assert.True(HiddenPieces.Keep());
                    Player player = NewPlayer();
                    objects.Add(player.gameObject);
                    // PlacePiece is private and is reached by reflection: the chest at the origin,
                    // with no rotation, and false as its last argument.
                    AccessTools.Method(typeof(Player), "PlacePiece").Invoke(player, new object[] { chest.GetComponent<Piece>(), Vector3.zero, Quaternion.identity, false });
                    // Single holds because the chest prefab sits under the inactive parent and the
                    // world copy is made only after this search.
                    Container built = Object.FindObjectsOfType<Container>().Single(c => c.name.StartsWith("TreasureChest_dvergrtown"));
                    var world = Object.Instantiate(chest, Vector3.one * 10f, Quaternion.identity).GetComponent<Container>();
                    objects.Add(built.gameObject);
                    objects.Add(world.gameObject);
                    Assert.Equal(0, built.GetInventory().CountItems("$item_Coins"));
                    Assert.Equal(5, world.GetInventory().CountItems("$item_Coins"));

                    // Sums the stack sizes of live drops whose names start with the prefix, so an
                    // instantiated copy such as Wood(Clone) is counted.
                    int Drops(string name) => ItemDrop.GetInstances().Where(d => d != null && d.gameObject.name.StartsWith(name)).Sum(d => d.m_itemData.m_stack);
                    built.GetComponent<WearNTear>().Remove();
                    // Removing the built chest gives back its ten Wood cost and no coins, either
                    // from its contents or from its destroyed drops.
                    Assert.Equal((10, 0), (Drops("Wood"), Drops("Coins")));
                    world.GetComponent<WearNTear>().Remove();
                    // The world chest still drops its three coins; the count is a running total,
                    // and it held no coins before.
                    Assert.Equal(3, Drops("Coins"));
                });
            }
            finally
            {
                // Drops are destroyed first, then the made objects, so nothing spawned during the
                // test outlives it.
                foreach (ItemDrop drop in ItemDrop.GetInstances().ToList()) if (drop != null) Object.DestroyImmediate(drop.gameObject);
                foreach (GameObject go in objects) if (go != null) Object.DestroyImmediate(go);
                ZNetScene.instance = scene;
                ObjectDB.instance = db;
                Player.m_localPlayer = null;
                HiddenPieces.MoreOn = null;
            }
        }
    }
}
