/*
 * Runs an in-game check suite over the quick slot, bag, backpack, vanity, loadout, stats box and
 * party features. Register stores Suite in TestPilot.Suites under qolslots, and Suite hands each
 * check to TestPilot.Run in a fixed order, yielding on each so one finishes before the next
 * starts. Each check switches on the settings it needs through PilotKit.Cfg and waits in game time
 * for the change to land. It then records values with Put and asserts with Expect. Afterwards it
 * turns its settings off and clears the bag so the next check starts from a known state, and Back
 * runs last to switch everything off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CysaRa.Content
{
    internal static class PilotQolSlots
    {
        /// <summary>
        /// Key in TestPilot.Suites and the first argument of every Run in Suite.
        /// </summary>
        private const string S = "qolslots";
        /// <summary>
        /// Config section holding every setting used here except the party ones, which sit under 6
        /// - World.
        /// </summary>
        private const string Inv = "9 - Crafting and inventory";
        /// <summary>
        /// Settings this update adds to the Inv section; Defaults checks that each exists and
        /// starts off, and Back switches the five that are switches back to false.
        /// </summary>
        private static readonly string[] OurSettings = new[]
        {
            "Two more quick slots", "Quick slot 7 key", "Quick slot 8 key",
            "Vanity looks", "Gear loadouts", "Gear stats panel",
            "Slot API for other mods", "Bag item names"
        };
        internal static void Register() { TestPilot.Suites[S] = Suite; }

        /// <summary>
        /// Order matters: each check relies on the one before it having cleaned up, and Back must
        /// stay last so the run ends with these features off. Defaults, Texts and Party are plain
        /// methods that finish in one call, while the others are coroutines that wait on game time.
        /// </summary>
        private static IEnumerator Suite(TestPilot t)
        {
            yield return t.Run(S, "new settings exist and start off", c => { Defaults(c); });
            yield return t.Run(S, "setting texts in five languages, no dashes",
                c => { Texts(c); });
            yield return t.Run(S, "eight quick slots with keys", Quick8, 90f);
            yield return t.Run(S, "slot API puts items in slots", SlotApi, 90f);
            yield return t.Run(S, "bag items add bag rows", Bags, 90f);
            yield return t.Run(S, "plain backpack item and recipe", Backpack, 90f);
            yield return t.Run(S, "vanity look changes the look and keeps the stats",
                Vanity, 90f);
            yield return t.Run(S, "loadouts save, swap and delete", Loadouts, 90f);
            yield return t.Run(S, "stats box and the buttons under the bag", Box, 90f);
            yield return t.Run(S, "party API answers", c => { Party(c); });
            yield return t.Run(S, "frame time with every new tool on",
                c => Frames(t, c), 120f);
            yield return t.Run(S, "everything back off", Back, 60f);
        }

        /// <summary>
        /// Switches the equipment and quick slot panel on with six quick slots, or off with zero;
        /// most checks call Panel(false) first so the bag size and slot list do not carry over from
        /// the check before.
        /// </summary>
        private static void Panel(bool on)
        {
            PilotKit.Cfg(Inv, "Equipment and quick slots allowed", on);
            PilotKit.Cfg(Inv, "Equipment and quick slots", on);
            PilotKit.Cfg(Inv, "Quick slots", on ? 6 : 0);
        }
        // ----------------------------------------------------------------
        private static void Defaults(TestPilot.Check c)
        {
            foreach (string key in OurSettings)
            {
                ConfigEntryBase entry = Plugin.Settings[new ConfigDefinition(Inv, key)];
                c.Expect(entry != null, "no setting " + key);
                object d = entry != null ? entry.DefaultValue : null;
                if (d is bool) c.Expect(!(bool)d, key + " defaults on");
                if (d is string)
                    c.Expect(((string)d).Length == 0, key + " defaults to " + (string)d);
            }
            object party = Plugin.Settings[new ConfigDefinition("6 - World",
                "Party API for other mods")].DefaultValue;
            c.Expect(party is bool && !(bool)party,
                "Party API for other mods is missing or starts on");
            ConfigEntryBase pack = Plugin.Settings[new ConfigDefinition(Inv, "Backpack")];
            c.Expect(pack != null && pack.DefaultValue is bool && !(bool)pack.DefaultValue,
                "Backpack is missing or its default is on");
            c.Put("settings_checked", OurSettings.Length + 2);
        }

        // ----------------------------------------------------------------
        // Names and texts in five languages, without en or em dashes.
        private static void Texts(TestPilot.Check c)
        {
            // Index 0 is English, which is why the comparison loop below starts at 1 and covers
            // only the four other languages.
            string[] langs = new[] { "English", "Russian", "Spanish",
                                     "Portuguese_Brazilian", "Italian" };
            int rows = 0;
            foreach (string[] row in QolSlots.AllWords)
            {
                rows++;
                for (int i = 1; i < row.Length; i++)
                {
                    c.Expect(row[i].Length > 0, row[0] + " has an empty text");
                    c.Expect(row[i].IndexOf('–') < 0 && row[i].IndexOf('—') < 0,
                        row[0] + " has an en or em dash");
                }
                // Each AllWords row holds the English name and text, then a name and text pair for
                // each of the four other languages, so 2 + 4 * 2 = 10 entries.
                c.Expect(row.Length == 2 + 4 * 2,
                    row[0] + " is not in all five languages");
                // no language falls back to the English text
                for (int i = 1; i < langs.Length; i++)
                {
                    // Language i has its name at 2 + (i - 1) * 2 and its text one after it:
                    // Russian (i = 1) uses entries 2 and 3, Italian (i = 4) entries 8 and 9.
                    // Through i == 4 the name check accepts an English name for Italian only,
                    // while the texts must differ in every language.
                    c.Expect(row[2 + (i - 1) * 2] != row[0] || i == 4,
                        row[0] + " name is English in " + langs[i]);
                    c.Expect(row[3 + (i - 1) * 2] != row[1],
                        row[0] + " text is English in " + langs[i]);
                }
            }
            int windows = 0;
            foreach (string[] row in QolSlots.AllTexts)
            {
                windows++;
                // AllTexts rows are a key followed by one text per language, so 1 + 5 = 6 entries,
                // and the key itself must also be known to Loc in every language.
                c.Expect(row.Length == 1 + langs.Length,
                    row[0] + " is not in all five languages");
                for (int i = 1; i < row.Length; i++)
                    c.Expect(row[i].IndexOf('–') < 0 && row[i].IndexOf('—') < 0,
                        row[0] + " has an en or em dash");
                foreach (string l in langs)
                    c.Expect(Loc.Has(l, row[0]),
                        row[0] + " is missing in " + l);
            }
            c.Put("setting_rows", rows);
            c.Put("window_texts", windows);
            // Skip(1) leaves out English, so only the translated names of Vanity looks are looked
            // up.
            foreach (string l in langs.Skip(1))
                c.Expect(SettingWords.NameIn(l, "Vanity looks") != null,
                    "Vanity looks has no name in " + l);
        }

        /// <summary>
        /// Fixed three second wait, used after a setting change whose effect has no single value to
        /// poll.
        /// </summary>
        private static IEnumerator Settle() { yield return PilotKit.Seconds(3f); }

        /// <summary>
        /// Polls done every half second until it holds or most seconds have passed; with 25 it
        /// gives up after 50 waits. It ends the same way on timeout as on success, so the Expect
        /// that follows is what reports a failure.
        /// </summary>
        private static IEnumerator Until(Func<bool> done, float most)
        {
            for (float waited = 0f; !done() && waited < most; waited += 0.5f)
                yield return PilotKit.Seconds(0.5f);
        }
        // ----------------------------------------------------------------
        // Eight quick slots with their own keys. Every item has to stay in
        // the bag when the number drops again.
        private static IEnumerator Quick8(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            // Turning the panel off and clearing the bag before switching it back on starts the
            // slot panel from an empty bag.
            Panel(false);
            yield return PilotKit.Seconds(1f);
            PilotKit.ClearBag();
            Panel(true);
            // Quick slots take any item lets the torch and the wood below go into quick slots.
            PilotKit.Cfg(Inv, "Quick slots take any item", true);
            // SlotsApi answers only with this setting on, as SlotApi shows, so it must be on
            // before the slots are counted.
            PilotKit.Cfg(Inv, "Slot API for other mods", true);
            // The count is read again after each wait, since Until itself does not say whether it
            // timed out.
            yield return Until(() => SlotsApi.GetQuickItems().Count == 6, 25f);
            int six = SlotsApi.GetQuickItems().Count;
            c.Put("quick_slots_before", six);
            PilotKit.Cfg(Inv, "Two more quick slots", true);
            yield return Until(() => SlotsApi.GetQuickItems().Count == 8, 25f);
            List<ItemDrop.ItemData> eight = SlotsApi.GetQuickItems();
            c.Put("quick_slots_after", eight.Count);
            c.Expect(six == 6, "six quick slots expected before, got " + six);
            c.Expect(eight.Count == 8, "eight quick slots expected, got " + eight.Count);
            string[] ids = SlotsApi.GetSlotIds();
            c.Expect(ids.Contains("quick7") && ids.Contains("quick8"),
                "slot ids lack quick7 or quick8: " + string.Join(",", ids));
            // Slot indexes are zero based: index 6 is quick slot 7 and index 7 is quick slot 8,
            // and each must map to its own key setting, which must not be null.
            c.Expect(EquipmentSlots.KeyFor(EquipmentSlots.Kind.Quick, 6)
                     == EquipmentSlots.Quick7Key && EquipmentSlots.Quick7Key != null,
                "quick slot 7 has no key setting");
            c.Expect(EquipmentSlots.KeyFor(EquipmentSlots.Kind.Quick, 7)
                     == EquipmentSlots.Quick8Key && EquipmentSlots.Quick8Key != null,
                "quick slot 8 has no key setting");
            ItemDrop.ItemData torch = PilotKit.Give("Torch", 1, 1);
            ItemDrop.ItemData wood = PilotKit.Give("Wood", 5, 1);
            c.Expect(SlotsApi.PutItem("quick7", torch), "torch did not go into quick 7");
            c.Expect(SlotsApi.PutItem("quick8", wood), "wood did not go into quick 8");
            yield return PilotKit.Seconds(1f);
            c.Expect(SlotsApi.GetItem("quick7") == torch, "quick 7 does not hold the torch");
            c.Expect(SlotsApi.GetItem("quick8") == wood, "quick 8 does not hold the wood");
            // Index 6 uses quick slot 7; what is checked is that the torch ends up equipped, while
            // the returned bool is only recorded.
            bool used = SlotsApi.UseQuickSlot(6);
            yield return PilotKit.Seconds(1.5f);
            c.Put("quick7_used", used);
            c.Expect(torch.m_equipped, "using quick slot 7 did not equip the torch");
            p.UnequipItem(torch, false);
            // The extra buttons go away again; the items have to come back
            // somewhere, somehow.
            PilotKit.Cfg(Inv, "Two more quick slots", false);
            yield return Settle();
            c.Expect(SlotsApi.GetQuickItems().Count == 6,
                "back to six quick slots expected, got " + SlotsApi.GetQuickItems().Count);
            c.Expect(PilotKit.Bag.ContainsItem(torch) && PilotKit.Bag.ContainsItem(wood),
                "an item was lost when the extra slots went away");
            // Cleanup leaves the panel and the API off and the bag empty for SlotApi.
            Panel(false);
            PilotKit.Cfg(Inv, "Slot API for other mods", false);
            yield return PilotKit.Seconds(1f);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // The slot that other mods address behind a switch.
        private static IEnumerator SlotApi(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            PilotKit.ClearBag();
            Panel(true);
            // Three food slots leave room for the two meats added below.
            PilotKit.Cfg(Inv, "Quick slots take any item", false);
            PilotKit.Cfg(Inv, "Food slots", 3);
            PilotKit.Cfg(Inv, "Slot API for other mods", false);
            yield return Settle();
            // Even with the panel on, the API must report inactive and list no ids while its own
            // setting is off.
            c.Expect(!SlotsApi.IsActive(), "the API answered while Slot API for other mods is off");
            c.Expect(SlotsApi.GetSlotIds().Length == 0, "the API listed slots while it is off");
            PilotKit.Cfg(Inv, "Slot API for other mods", true);
            yield return PilotKit.Seconds(1f);
            c.Expect(SlotsApi.IsActive(), "the API stays quiet with the panel and the setting on");
            c.Put("slot_ids", string.Join(",", SlotsApi.GetSlotIds()));
            c.Expect(SlotsApi.IsAddon, "no add-on version on the API");
            ItemDrop.ItemData meat = PilotKit.Give("CookedMeat", 1, 1);
            c.Expect(SlotsApi.CanPut("food1", meat), "CanPut says no to food in food 1");
            // AddItem chooses the slot and returns its id, recorded as none when null; the meat
            // must land in a slot whose id starts with food.
            string where = SlotsApi.AddItem(meat);
            c.Put("added_to", where ?? "none");
            c.Expect(where != null && where.StartsWith("food", StringComparison.Ordinal),
                "AddItem put the meat in " + where);
            c.Expect(SlotsApi.GetItem(where) == meat, "the slot does not hold the meat");
            ItemDrop.ItemData stone = PilotKit.Give("Stone", 3, 1);
            // PutItem returns false when a slot refuses an item, and a food slot must refuse
            // stone.
            c.Expect(!SlotsApi.PutItem("food2", stone), "stone went into a food slot");
            ItemDrop.ItemData helm = PilotKit.Give("HelmetLeather", 1, 1);
            c.Expect(SlotsApi.PutItem("helmet", helm), "the leather helmet did not equip through the API");
            yield return PilotKit.Seconds(1f);
            c.Expect(helm.m_equipped, "the helmet is not worn");
            // Make gives a meat that was never in the bag; AddItem must still place it, and in a
            // slot other than the one the first meat holds.
            string other = SlotsApi.AddItem(PilotKit.Make("CookedMeat", 1));
            c.Expect(other != null && other != where,
                "an item that was never in the bag could not be added: " + other);
            // Cleanup: helmet off, panel and API off, then the bag cleared after a second.
            p.UnequipItem(helm, false);
            Panel(false);
            PilotKit.Cfg(Inv, "Slot API for other mods", false);
            yield return PilotKit.Seconds(1f);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // Bag items: worn items that add bag rows.
        private static IEnumerator Bags(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            PilotKit.ClearBag();
            Panel(false);
            // Backpack stays on for the whole check; Bag item names takes a name and a row count,
            // here two extra rows for BeltStrength.
            PilotKit.Cfg(Inv, "Backpack", true);
            PilotKit.Cfg(Inv, "Bag item names", "BeltStrength:2");
            // With the panel off the bag is expected at four rows, and rows keeps that base so
            // later counts are relative: 4 becomes 6 with the config tag and 7 with the API tag.
            yield return Until(() => PilotKit.Bag.GetHeight() == 4, 25f);
            int rows = PilotKit.Bag.GetHeight();
            ItemDrop.ItemData belt = PilotKit.Give("BeltStrength", 1, 1);
            c.Expect(belt != null, "no belt to tag");
            p.EquipItem(belt, false);
            yield return Until(() => PilotKit.Bag.GetHeight() == rows + 2, 25f);
            int more = PilotKit.Bag.GetHeight();
            c.Put("rows_before", rows);
            c.Put("rows_with_tagged_bag", more);
            // These values go to the report so a wrong row count can be traced to the config tag,
            // the API tag or the backpack.
            c.Put("backpack_on", Content.Backpack.On);
            c.Put("tagged_rows", QolSlots.TaggedRows(belt));
            c.Put("pack_rows", Content.Backpack.Rows(p));
            c.Put("belt_worn", belt.m_equipped);
            c.Expect(SlotsApi.IsBag(belt), "SlotsApi.IsBag does not know the tagged belt");
            c.Expect(more == rows + 2,
                "two bag rows expected from the tagged bag, got " + (more - rows));
            p.UnequipItem(belt, false);
            // The rows must drop back to the base before the API path is tried, so the second
            // count starts from the same number.
            yield return Until(() => PilotKit.Bag.GetHeight() == rows, 25f);
            c.Expect(PilotKit.Bag.GetHeight() == rows, "the rows stayed after the bag came off");
            // The add-on way: a bag registered by name through the API.
            SlotsApi.RegisterBag("BeltStrength", 3);
            // The config list is emptied so the three rows can only come from RegisterBag.
            PilotKit.Cfg(Inv, "Bag item names", "");
            p.EquipItem(belt, false);
            yield return Until(() => PilotKit.Bag.GetHeight() == rows + 3, 25f);
            c.Expect(PilotKit.Bag.GetHeight() == rows + 3,
                "three bag rows expected from the API tagged bag, got "
                + (PilotKit.Bag.GetHeight() - rows));
            p.UnequipItem(belt, false);
            // Backpack goes off and three seconds pass before the bag is cleared.
            PilotKit.Cfg(Inv, "Backpack", false);
            yield return PilotKit.Seconds(3f);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // A plain backpack: its own item and its hides-and-leather recipe,
        // behind the Backpack switch.
        private static IEnumerator Backpack(TestPilot.Check c)
        {
            // MP_Backpack must be in ObjectDB three seconds after Backpack is switched on.
            PilotKit.Cfg(Inv, "Backpack", true);
            yield return PilotKit.Seconds(3f);
            GameObject prefab = ObjectDB.instance.GetItemPrefab("MP_Backpack");
            c.Put("backpack_prefab", prefab != null);
            c.Expect(prefab != null, "the plain backpack was not made when Backpack was switched on");
            if (prefab != null)
            {
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                c.Expect(drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility,
                    "the backpack is not a utility item");
                // The recipe is looked for by what it makes, not by name, so a
                // recipe that was never reached is caught as well as a wrong one.
                Recipe recipe = ObjectDB.instance.m_recipes
                    .FirstOrDefault(r => r != null && r.m_item == drop);
                c.Expect(recipe != null, "no recipe for the backpack");
                if (recipe != null)
                {
                    // One line for the report, with the recipe left untouched.
                    string list = string.Join(", ", recipe.m_resources
                        .Select(r => r.m_resItem.name + " " + r.m_amount));
                    c.Put("recipe", list);
                    c.Put("station_level", recipe.m_minStationLevel);
                    c.Expect(recipe.m_enabled, "the recipe is switched off while Backpack is on");
                    c.Expect(recipe.m_minStationLevel <= 2,
                        "the backpack needs a station past level 2");
                    // Only resources with an amount above zero are checked, and each of those must
                    // be LeatherScraps, DeerHide or TrollHide.
                    c.Expect(recipe.m_resources.Where(q => q.m_amount > 0).All(r =>
                        r.m_resItem.name == "LeatherScraps"
                        || r.m_resItem.name == "DeerHide"
                        || r.m_resItem.name == "TrollHide"),
                        "the backpack asks for more than the early hides");
                }
                // Panel off before the base row count is taken, so any extra rows come from the
                // backpack alone.
                Player p = PilotKit.Me;
                Panel(false);
                yield return PilotKit.Seconds(1f);
                int rows = PilotKit.Bag.GetHeight();
                ItemDrop.ItemData pack = PilotKit.Give("MP_Backpack", 1, 1);
                p.EquipItem(pack, false);
                yield return PilotKit.Seconds(3f);
                c.Put("rows_before", rows);
                c.Put("rows_with_backpack", PilotKit.Bag.GetHeight());
                // Any increase passes; the number of rows the backpack adds is not fixed here.
                c.Expect(PilotKit.Bag.GetHeight() > rows,
                    "wearing the backpack added no bag rows");
                p.UnequipItem(pack, false);
            }
            // Runs whether or not the prefab was found, so Backpack always ends off.
            PilotKit.Cfg(Inv, "Backpack", false);
            yield return PilotKit.Seconds(3f);
            PilotKit.ClearBag();
        }
        /// <summary>
        /// Wears the leather chest and cycles its look to bronze, checking that the drawn chest
        /// changes while armour and the worn item stay the same. It then removes the bronze chest
        /// and checks that the look falls back to leather.
        /// </summary>
        private static IEnumerator Vanity(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            Panel(false);
            PilotKit.ClearBag();
            PilotKit.Cfg(Inv, "Vanity looks", true);
            ItemDrop.ItemData leather = PilotKit.Give("ArmorLeatherChest", 1, 1);
            ItemDrop.ItemData bronze = PilotKit.Give("ArmorBronzeChest", 1, 1);
            p.EquipItem(leather, false);
            yield return PilotKit.Seconds(1.5f);
            float armour = p.GetBodyArmor();
            // ChestHash gives the hash of the chest being drawn, compared throughout with
            // GetStableHashCode of a prefab name.
            c.Expect(ChestHash(p) == "ArmorLeatherChest".GetStableHashCode(),
                "the leather chest is not what shows before a look is set");
            // CycleLook returns the prefab name of the look it chose, and an empty string counts
            // as nothing picked.
            string first = GearTools.CycleLook(p, 1);
            yield return PilotKit.Seconds(1.5f);
            c.Put("first_look", first);
            c.Expect(first.Length > 0, "no look was picked");
            // One step through the list of covering chests, any order safe.
            string second = first == "ArmorBronzeChest" ? first : GearTools.CycleLook(p, 1);
            yield return PilotKit.Seconds(1.5f);
            c.Expect(second == "ArmorBronzeChest",
                "the bronze chest never came up in the cycle, got " + second);
            c.Expect(ChestHash(p) == "ArmorBronzeChest".GetStableHashCode(),
                "the chest does not look like bronze");
            // Armour is compared within 0.01 rather than for equality.
            c.Expect(Math.Abs(p.GetBodyArmor() - armour) < 0.01f,
                "armour changed from " + armour + " to " + p.GetBodyArmor());
            c.Expect(leather.m_equipped, "the leather chest is no longer worn");
            // The copied piece goes away: the look goes with it.
            PilotKit.Bag.RemoveItem(bronze);
            // The leather chest is taken off and put back on after the bronze chest leaves the
            // bag; then LookOf must be empty and leather must be drawn again.
            p.UnequipItem(leather, false);
            p.EquipItem(leather, false);
            yield return PilotKit.Seconds(1.5f);
            c.Expect(GearTools.LookOf(p, 1).Length == 0,
                "the look stayed after the piece it copies was gone");
            c.Expect(ChestHash(p) == "ArmorLeatherChest".GetStableHashCode(),
                "the real chest does not show after the look went");
            PilotKit.Cfg(Inv, "Vanity looks", false);
            p.UnequipItem(leather, false);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // Gear loadouts.
        // The prefab of the chest worn right now, from the worn list itself.
        private static string WornChest(Player p)
        {
            foreach (ItemDrop.ItemData item in p.GetInventory().GetAllItems())
                if (item.m_equipped && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest)
                    return item.m_dropPrefab.name;
            // Empty when no chest is worn, which the failure messages in Loadouts then show.
            return "";
        }
        /// <summary>
        /// Saves Wood (leather chest, leather legs, club) and Metal (bronze chest, leather legs),
        /// swaps between them, then counts what is missing once the bronze chest is gone.
        /// </summary>
        private static IEnumerator Loadouts(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            Panel(false);
            PilotKit.ClearBag();
            PilotKit.Cfg(Inv, "Gear loadouts", true);
            ItemDrop.ItemData leather = PilotKit.Give("ArmorLeatherChest", 1, 1);
            ItemDrop.ItemData legs = PilotKit.Give("ArmorLeatherLegs", 1, 1);
            ItemDrop.ItemData bronze = PilotKit.Give("ArmorBronzeChest", 1, 1);
            ItemDrop.ItemData club = PilotKit.Give("Club", 1, 1);
            p.EquipItem(leather, false);
            p.EquipItem(legs, false);
            p.EquipItem(club, false);
            yield return PilotKit.Seconds(1f);
            // Each Save comes a second after its gear is equipped, and the two saves differ only
            // in chest and club.
            c.Expect(GearTools.Save(p, "Wood"), "the first loadout was not saved");
            p.UnequipItem(leather, false);
            p.UnequipItem(club, false);
            p.EquipItem(bronze, false);
            yield return PilotKit.Seconds(1f);
            c.Expect(GearTools.Save(p, "Metal"), "the second loadout was not saved");
            c.Expect(GearTools.Loadouts(p).Count == 2,
                "two loadouts expected, got " + GearTools.Loadouts(p).Count);
            // Loadouts are kept in the player's m_customData under MPQ_Loadouts, and deleting the
            // last one must remove that key.
            c.Expect(p.m_customData.ContainsKey("MPQ_Loadouts"),
                "the loadouts are not kept with the character");
            // Swap returns how many saved pieces it could not find; all of Wood is still in the
            // bag, so 0.
            int missing = GearTools.Swap(p, "Wood");
            yield return PilotKit.Seconds(1.5f);
            c.Expect(missing == 0, "the swap missed " + missing + " piece(s)");
            c.Expect(WornChest(p) == "ArmorLeatherChest",
                "the leather chest is not worn after swapping, worn " + WornChest(p));
            // Wood must bring the club back into hand and take the bronze chest off.
            c.Expect(club.m_equipped && !bronze.m_equipped,
                "the club or bronze chest is wrong after the swap");
            missing = GearTools.Swap(p, "Metal");
            yield return PilotKit.Seconds(1.5f);
            c.Expect(WornChest(p) == "ArmorBronzeChest",
                "the bronze chest is not worn after swapping back, worn " + WornChest(p));
            // Metal was saved without the club, so swapping to it must leave the club unequipped.
            c.Expect(!club.m_equipped, "the club stays in hand");
            PilotKit.Bag.RemoveItem(bronze);
            // With the bronze chest removed from the bag, Metal lacks exactly one piece, so 1 is
            // expected.
            missing = GearTools.Swap(p, "Metal");
            c.Put("missing_after_bronze_gone", missing);
            c.Expect(missing == 1, "one missing piece expected once the bronze chest is gone, got " + missing);
            c.Expect(GearTools.Delete(p, "Wood") && GearTools.Delete(p, "Metal"),
                "the loadouts were not deleted");
            c.Expect(GearTools.Loadouts(p).Count == 0
                     && !p.m_customData.ContainsKey("MPQ_Loadouts"),
                "loadouts are left behind");
            PilotKit.Cfg(Inv, "Gear loadouts", false);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // The stats box under the bag.
        private static IEnumerator Box(TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            Panel(false);
            PilotKit.ClearBag();
            PilotKit.Cfg(Inv, "Vanity looks", true);
            PilotKit.Cfg(Inv, "Gear loadouts", true);
            PilotKit.Cfg(Inv, "Gear stats panel", true);
            ItemDrop.ItemData chest = PilotKit.Give("ArmorLeatherChest", 1, 1);
            p.EquipItem(chest, false);
            yield return PilotKit.Seconds(1f);
            string text = GearTools.StatsText(p);
            // Line breaks become bars so the recorded text fits in one report value.
            c.Put("stats", text.Replace('\n', '|'));
            // Passes if the text holds the first character of the body armour as PilotKit.F
            // formats it, and has at least five lines, meaning four line breaks.
            c.Expect(text.Contains(PilotKit.F(p.GetBodyArmor()).Substring(0, 1))
                     && text.Split('\n').Length >= 5,
                "the stats text is too short");
            c.Expect(text.IndexOf('[') < 0 && text.IndexOf('$') < 0,
                "the stats text shows a raw key: " + text);
            // The box itself, built under the bag once the screen opens.
            InventoryGui gui = InventoryGui.instance;
            c.Expect(gui != null, "no inventory screen");
            if (gui != null)
            {
                // Opens the inventory screen, then waits two seconds before GearTools.Box must be
                // active in the hierarchy.
                gui.Show(null, 1);
                yield return PilotKit.Seconds(2f);
                UnityEngine.RectTransform box = GearTools.Box;
                c.Expect(box != null && box.gameObject.activeInHierarchy,
                    "the box under the bag was not built");
                if (box != null)
                {
                    Vector3[] corners = new Vector3[4];
                    box.GetWorldCorners(corners);
                    c.Put("box_corners", corners[0].ToString("0") + " " + corners[2].ToString("0"));
                    c.Put("box_size", box.rect.width.ToString("0") + "x" + box.rect.height.ToString("0"));
                    c.Expect(box.rect.height > 60f, "the box is only " + box.rect.height + " tall");
                    // Passing false to GetComponentsInChildren counts only active buttons, and at
                    // least five are needed.
                    c.Expect(box.GetComponentsInChildren<UnityEngine.UI.Button>(false).Length >= 5,
                        "the box has too few buttons");
                }
                // Waits for the end of the frame so the shot holds the drawn inventory screen.
                yield return new WaitForEndOfFrame();
                // The shot goes in a shots folder beside TestPilot's output directory, created if
                // absent.
                string dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(
                    TestPilot.Instance.OutDir, "..", "shots"));
                System.IO.Directory.CreateDirectory(dir);
                string path = System.IO.Path.Combine(dir, "qolslots_box.png");
                // ScreenCapture is found by its assembly qualified name through reflection; if the
                // type or method is not found, the null conditional calls skip the shot and only
                // the path is recorded.
                System.Type cap = System.Type.GetType("UnityEngine.ScreenCapture, UnityEngine.ScreenCaptureModule");
                cap?.GetMethod("CaptureScreenshot", new[] { typeof(string) })
                    ?.Invoke(null, new object[] { path });
                c.Put("shot", path);
                yield return PilotKit.Seconds(1f);
                gui.Hide();
                yield return PilotKit.Seconds(1f);
            }
            // Settings go off a second before the chest comes off and the bag is cleared.
            PilotKit.Cfg(Inv, "Vanity looks", false);
            PilotKit.Cfg(Inv, "Gear loadouts", false);
            PilotKit.Cfg(Inv, "Gear stats panel", false);
            yield return PilotKit.Seconds(1f);
            p.UnequipItem(chest, false);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // The party the other mods read instead of their own config items.
        private static void Party(TestPilot.Check c)
        {
            // Parties on with the API setting off: every query must come back false or empty.
            PilotKit.Cfg("6 - World", "Party API for other mods", false);
            PilotKit.Cfg("6 - World", "Parties", true);
            c.Expect(!PartyApi.IsActive && !PartyApi.InParty()
                     && PartyApi.GetMembers().Length == 0,
                "the party API answered while its setting is off");
            PilotKit.Cfg("6 - World", "Party API for other mods", true);
            c.Expect(PartyApi.IsActive, "the party API is quiet with Parties and its setting on");
            c.Put("in_party", PartyApi.InParty());
            c.Put("members", PartyApi.GetMembers().Length);
            c.Put("size_limit", PartyApi.GetSizeLimit());
            // A fresh player is alone, and nobody is that id or that name.
            c.Expect(!PartyApi.InParty() && PartyApi.GetMembers().Length == 0
                     && !PartyApi.IsMember(1234L) && !PartyApi.IsMemberName("nobody"),
                "a fresh player is in a party");
            c.Expect(PartyApi.GetSizeLimit() >= 2,
                "the party size limit is " + PartyApi.GetSizeLimit());
            // The change stamp is only recorded, with no expected value.
            c.Put("change_stamp", PartyApi.ChangeStamp);
            PilotKit.Cfg("6 - World", "Party API for other mods", false);
            PilotKit.Cfg("6 - World", "Parties", false);
        }

        // ----------------------------------------------------------------
        // Frame time with every new tool on, measured by the same yardstick as
        // the other suites.
        private static IEnumerator Frames(TestPilot t, TestPilot.Check c)
        {
            Player p = PilotKit.Me;
            Panel(true);
            // The switches turned on for the measure; the key settings and Bag item names are left
            // out, and the party API is switched on separately under 6 - World.
            string[] keys = { "Two more quick slots", "Vanity looks",
                              "Gear loadouts", "Gear stats panel",
                              "Slot API for other mods" };
            foreach (string k in keys) { PilotKit.Cfg(Inv, k, true); }
            PilotKit.Cfg("6 - World", "Party API for other mods", true);
            yield return Settle();
            // First measure: 30 seconds with the inventory closed, with no callback for the
            // results.
            yield return PilotMore.Measure(t, c, 30f, null);
            c.Put("label", "all new tools on, inventory closed");
            InventoryGui gui = InventoryGui.instance;
            if (gui != null)
            {
                gui.Show(null, 1);
                yield return PilotKit.Seconds(2f);
                Dictionary<string, string> open = null;
                // Second measure: 20 seconds with the screen and stats box open, the callback
                // storing the measured values in open.
                yield return PilotMore.Measure(t, c, 20f, d => open = d);
                c.Put("label_open", "inventory open with the box");
                gui.Hide();
            }
            // Cleanup reverses the setup: the same switches off, the party API off, the panel off,
            // then the bag cleared.
            foreach (string k in keys) { PilotKit.Cfg(Inv, k, false); }
            PilotKit.Cfg("6 - World", "Party API for other mods", false);
            Panel(false);
            yield return PilotKit.Seconds(2f);
            PilotKit.ClearBag();
        }

        // ----------------------------------------------------------------
        // Back to where the tester started: nothing of this update on.
        private static IEnumerator Back(TestPilot.Check c)
        {
            // Leaves out the two key settings and Bag item names, so the five remaining switches
            // are set to false.
            foreach (string key in OurSettings.Where(k =>
                     !k.EndsWith("key", StringComparison.Ordinal)
                     && k != "Bag item names"))
            {
                PilotKit.Cfg(Inv, key, false);
            }
            // Backpack is not in OurSettings, so it is switched off here on its own.
            PilotKit.Cfg(Inv, "Backpack", false);
            Panel(false);
            yield return PilotKit.Seconds(1f);
        }
        /// <summary>
        /// Reads the VisEquipment field m_currentChestItemHash by reflection; Vanity compares it
        /// with GetStableHashCode of a prefab name to tell which chest is drawn.
        /// </summary>
        private static int ChestHash(Player p)
        {
            VisEquipment ve = p.GetComponent<VisEquipment>();
            FieldInfo f = AccessTools.Field(typeof(VisEquipment), "m_currentChestItemHash");
            return (int)f.GetValue(ve);
        }
    }
}
