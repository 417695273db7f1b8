/*
 * Checks trophy displays two ways. A game-program run builds the pieces from the hammer and places
 * them and uses items on them, then its output is read. In-process, a pedestal takes a trophy and
 * its plate text is checked.
 */
using CysaRa.Content;
using UnityEngine;
using Xunit;
using static CysaRa.Tests.SurvivalTests;

namespace CysaRa.Tests
{
    /// Trophy displays: the three pieces in the hammer and their name plates.
    public class TrophyTests
    {
        [Fact]
        public void TheHammerBuildsTheDisplaysAndTheyTakeTrophiesOnly()
        {
            // The first plaque has no crafting station near it and is refused. After a workbench
            // it is placed, takes the boar trophy and refuses the sword. A rack then gets a trophy
            // on one of its slots.
            var run = GameRun.Start("[3 - Building]\nTrophy displays = true\n",
                "spawn Hammer 1 1 e", "pieces", "spawn Wood 20 1 p", "spawn FineWood 10 1 p", "spawn BronzeNails 6 1 p",
                "spawn TrophyBoar 2 1 p", "spawn SwordBronze 1 1 p", "place MP_TrophyPlaque", "place piece_workbench", "goto 0 10",
                "place MP_TrophyPlaque", "use SwordBronze", "use TrophyBoar", "goto 3 10", "place MP_TrophyRack", "goto 2.75 10", "use TrophyBoar");
            Assert.Contains("MP_TrophyPlaque, MP_TrophyPedestal, MP_TrophyRack", run.Output);
            Assert.Contains("[Center] A crafting station is needed nearby", run.Output);
            Assert.Contains("Can't attach that", run.Output);
            Assert.Contains("MP_TrophyPlaque holds TrophyBoar", run.Output);
            Assert.Contains("MP_TrophyRackSlot holds TrophyBoar", run.Output);
        }

        [Fact]
        public void APlateNamesWhoPutTheTrophyUpAndOnWhichDay()
        {
            Hooked(typeof(TrophyDisplays), () =>
            {
                // Each singleton is made only when missing, since earlier tests may have left one
                // behind.
                if (ZDOMan.instance == null) new ZDOMan(1L);
                if (ObjectDB.instance == null) new GameObject("_ObjectDB").AddComponent<ObjectDB>();
                Loc.Init();
                GameObject trophy = new GameObject("TrophyDeer");
                ItemDrop drop = trophy.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = "$item_trophy_deer";
                drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
                // The drop prefab is set, so the stand can name the trophy it holds.
                drop.m_itemData.m_dropPrefab = trophy;
                ObjectDB.instance.m_items.Add(trophy);
                GameObject display = new GameObject("MP_TrophyPedestal");
                display.AddComponent<ZNetView>();
                ItemStand stand = display.AddComponent<ItemStand>();
                display.AddComponent<TrophyPlate>();
                Player player = NewPlayer();
                player.SetPlayerID(7L, "Ragna");
                // One frame runs before the stand is used.
                EngineLoop.Frame(0.02f);
                Assert.True(stand.UseItem(player, player.GetInventory().AddItem("TrophyDeer", 1, 1, 0, 0L, "")));
                // The plate shows the item's name in bold and, on a smaller line, the player's
                // name and the world day, which is 0 here.
                Assert.Equal("<b>$item_trophy_deer</b>\n<size=70%>put up by Ragna on day 0</size>",
                    display.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            });
        }
    }
}
