/*
 * Binds the settings of the slot panel, the bags, the parties, the ground store and the tree seeds,
 * which no other binder holds. The QoL switches of QolSlots and the two quick slot keys are each
 * player's own, with their English lines taken from QolSlots' word table; the panel's choices are
 * player options; the rest are server settings.
 */
using BepInEx.Configuration;
using CysaRa.Content;

namespace CysaRa
{
    public partial class Plugin
    {
        private const string SecInventory = QolSlots.Slots;

        /// <summary>
        /// The English descriptions of the QolSlots entries come from Line, keyed by the same text
        /// as each entry's key, so a key renamed here without a matching row in the word table
        /// falls back to the bare key as its description.
        /// </summary>
        private void BindQolPanels()
        {
            EquipmentAndQuickSlotsAllowed = Bind(SecInventory, "Equipment and quick slots allowed", false,
                "Lets players use the equipment and quick slot panel: rows below the bag for quick slots, food, " +
                "ammo and misc items, and a backpack slot. This is a server setting.");
            // Bound apart from the server switch above, and nothing in this call reads that
            // switch, so a player can have it on while the server does not allow the panel.
            EquipmentAndQuickSlots = Own(Cfg.Bind(SecInventory, "Equipment and quick slots", false,
                "Shows the equipment and quick slot panel below your bag. Needs Equipment and quick slots allowed."), false);
            // AcceptableValueRange makes BepInEx clamp out-of-range values, so a 9 written into
            // the config file is read back as 6.
            EquipmentSlots.QuickSlots = Own(Cfg.Bind(SecInventory, "Quick slots", 4, new ConfigDescription(
                "How many quick slots the panel has, 0 to 6. Needs Equipment and quick slots on.",
                new AcceptableValueRange<int>(0, 6))), 0);
            // The default of 0 leaves the panel without food slots until a player raises it, and
            // at most 3 can be set.
            FoodSlots = Own(Cfg.Bind(SecInventory, "Food slots", 0, new ConfigDescription(
                "How many food slots the panel has, 0 to 3. Needs Equipment and quick slots on.",
                new AcceptableValueRange<int>(0, 3))), 0);
            AmmoSlot = Own(Cfg.Bind(SecInventory, "Ammo slot", false,
                "Gives the panel a slot for arrows, bolts and other ammo. Needs Equipment and quick slots on."), false);
            QuickSlotsAnyItem = Own(Cfg.Bind(SecInventory, "Quick slots take any item", false,
                "Quick slots take any item, not only what can be used or worn. Needs Equipment and quick slots on."), false);

            // The quick slot 7 and 8 keys below only have a slot to act on while this entry is on,
            // going by its name and theirs.
            QolSlots.TwoMore = Cfg.Bind(SecInventory, "Two more quick slots", false, Line("Two more quick slots"));
            EquipmentSlots.Quick7Key = Cfg.Bind(SecInventory, "Quick slot 7 key", KeyboardShortcut.Empty, Line("Quick slot 7 key"));
            EquipmentSlots.Quick8Key = Cfg.Bind(SecInventory, "Quick slot 8 key", KeyboardShortcut.Empty, Line("Quick slot 8 key"));
            QolSlots.Vanity = Cfg.Bind(SecInventory, "Vanity looks", false, Line("Vanity looks"));
            QolSlots.Loadouts = Cfg.Bind(SecInventory, "Gear loadouts", false, Line("Gear loadouts"));
            QolSlots.Stats = Cfg.Bind(SecInventory, "Gear stats panel", false, Line("Gear stats panel"));
            QolSlots.SlotApi = Cfg.Bind(SecInventory, "Slot API for other mods", false, Line("Slot API for other mods"));
            QolSlots.BagNames = Cfg.Bind(SecInventory, "Bag item names", "", Line("Bag item names"));
            // The box is read again on the next look after it changes.
            QolSlots.BagNames.SettingChanged += (_, __) => QolSlots._namesRead = false;
            // Filed under the world section rather than SecInventory, so it sits beside the party
            // entries bound further down.
            QolSlots.PartyApi = Cfg.Bind(QolSlots.World, "Party API for other mods", false, Line("Party API for other mods"));
            // Bound with Bind, like the other server settings, while the panel's own choices above
            // go through Own.
            Backpack.Enabled = Bind(SecInventory, "Backpack", false,
                "Adds a plain backpack, made at a workbench from leather scraps and deer and troll hide. Worn in " +
                "the utility slot or the backpack slot it adds two bag rows, and so do the items in Bag item names. " +
                "Off, worn bags add no rows. This is a server setting.");

            Parties.Enabled = Bind(QolSlots.World, "Parties", false,
                "Players form parties with the party console command: party invite NAME, party accept, party leave, " +
                "and party to see who is in it. Off, nobody is in a party. This is a server setting.");
            // The default is 5 players, and the limit can be set from 2 up to 10.
            Parties.Size = Range(QolSlots.World, "Party size limit", 5, 2, 10,
                "The most players a party holds. Needs Parties on. This is a server setting.");
            // The command is registered whether or not Parties is on, so it exists in the console
            // even while parties are switched off.
            Jotunn.Managers.CommandManager.Instance.AddConsoleCommand(new PartyCommand());

            // All four ground-collect entries share the SecChests section, so they are stored and
            // shown together with the other chest settings.
            GroundCollectEnabled = Bind(SecChests, "Chests collect items on the ground", false,
                "Items lying near a chest go into it every few seconds, into the nearest chest with room. Private " +
                "chests and chests someone has open are left alone. Chest store rules decide what each chest " +
                "takes. This is a server setting.");
            // Any distance from 1 up to 20 metres can be set, and an item at the default 5 m from
            // a chest is still within reach.
            GroundCollectRange = Range(SecChests, "Chests collect within", 5f, 1f, 20f,
                "How near, in metres, an item must lie to a chest for the chest to take it. Needs Chests collect " +
                "items on the ground on. This is a server setting.");
            GroundCollectOnlyHeld = Bind(SecChests, "Chests collect only what they hold", false,
                "A chest only takes items from the ground that it already holds some of. Needs Chests collect " +
                "items on the ground on. This is a server setting.");
            // At the default of 2 seconds there are about thirty rounds of collecting a minute,
            // and at the 60-second upper bound only one.
            GroundCollectDelay = Range(SecChests, "Chests collect every", 2f, 0.5f, 60f,
                "How many seconds pass between two rounds of chests taking items from the ground. Needs Chests " +
                "collect items on the ground on. This is a server setting.");

            // 0 is inside the allowed range, so this multiplier can cut tree seed drops
            // altogether, while 10 is the most it will raise them.
            TreeSeeds.Multiplier = Range(SecCraft, "Tree seed multiplier", 1f, 0f, 10f,
                "How many seeds trees drop, as a multiple of the game's own count: 2 doubles the pine cones, " +
                "acorns and other seeds from chopping trees. 1 is the game's own. This is a server setting.");
            TreeSeeds.Always = Bind(SecCraft, "Felled trees drop their seed", false,
                "A felled tree always drops at least one of its own seed, so a forest can always be planted " +
                "again. This is a server setting.");

            // Every setting the added pieces read is bound by now.
            QolPieces.Start();
        }

        /// <summary>The English line of a QolSlots setting.</summary>
        private static string Line(string key)
        {
            // Reads the rows in order and returns the second column of the first row whose first
            // column matches the key, so a later duplicate row is never read.
            foreach (string[] row in QolSlots.AllWords) if (row[0] == key) return row[1];
            // Reached when no row matches the key, so the key text itself becomes the entry's
            // description.
            return key;
        }
    }
}
