/*
 * Binds the settings of survival and of the world features that no other binder holds: body heat,
 * vigour and sleep with their perils and meters, the seasons and summer heat, the screen edge
 * warnings, regeneration by pool size, tools back after a swim, items left out of durability
 * changes, the Dvergr hammer and creature fear. The edge warnings are each player's own and the
 * meters a player option; the rest are server settings.
 */
using BepInEx.Configuration;
using CysaRa.Content;

namespace CysaRa
{
    public partial class Plugin
    {
        /// <summary>
        /// Creates every survival and world-feature setting and stores each entry in a static field
        /// on its feature class. The features read their values from those fields, which stay unset
        /// until this method runs. Nothing here links one switch to another, so every "Needs ...
        /// on" rule exists only in the description text.
        /// </summary>
        private void BindQolSurvival()
        {
            // The master switch defaults to off. The heat, vigour and sleep switches below it
            // default to on, so turning this one on brings in all three needs at once unless one
            // is switched off.
            Survival.Enabled = Bind(SecPlayer, "Survival needs", false,
                "Three needs to look after: body heat, vigour and sleep, each from 0 to 100. Heat follows the " +
                "cold, the biome, the weather and fires, vigour drains with load, heat and hunger and comes back " +
                "sitting, sleeping and by a fire, and sleep drains with the hours awake. Status effects show where " +
                "you stand and the readings are saved with your character. Off, none of it counts. This is a " +
                "server setting.");
            Survival.HeatOn = Bind(SecPlayer, "Body heat", true,
                "Body heat falls in the cold and rises in hot lands and by a fire. Needs Survival needs on. This " +
                "is a server setting.");
            Survival.VigourOn = Bind(SecPlayer, "Vigour", true,
                "Vigour drains with a heavy load, heat, cold and hunger and comes back with rest. Needs Survival " +
                "needs on. This is a server setting.");
            Survival.SleepOn = Bind(SecPlayer, "Sleep", true,
                "Sleep drains with the hours awake, fills in a bed, and low sleep caps your vigour. Needs Survival " +
                "needs on. This is a server setting.");
            // The three numbers read as default 1, lowest 0 and highest 3. This matches the
            // description: 1 keeps the normal pace, 2 doubles it and 0 stops the drains.
            Survival.Strength = Range(SecPlayer, "Survival strength", 1f, 0f, 3f,
                "How fast heat, vigour and sleep drain. 2 is twice as fast, 0 stops the drains. Needs Survival " +
                "needs on. This is a server setting.");
            // This entry goes straight to Cfg.Bind under the QoL section rather than through Bind,
            // and is then handed to Own with false. The needs it hides are bound under the player
            // section instead.
            Survival.HideMeters = Own(Cfg.Bind(SecQoL, "Hide survival meters", false,
                "Hides the heat, vigour and sleep meters at the left of the screen."), false);

            // Perils default to off even when the needs are on. Each peril below can also be set
            // to 0, which turns that one off while the switch stays on.
            SurvivalPeril.Enabled = Bind(SecPlayer, "Survival perils", false,
                "What neglect costs: starving and long cold hurt you, too much heat makes you faint, and no sleep at " +
                "all blurs the world and then lays you down, with a chance of death outside a base. Needs Survival " +
                "needs on. This is a server setting.");
            // Starving and freezing share a default of 6 health a minute and a cap of 60. At 0,
            // hunger or cold still count but cost no health.
            SurvivalPeril.Starve = Range(SecPlayer, "Starving damage", 6f, 0f, 60f,
                "Health a minute lost while hunger has set in. Needs Survival perils on. This is a server setting.");
            SurvivalPeril.Freeze = Range(SecPlayer, "Freezing damage", 6f, 0f, 60f,
                "Health a minute lost after 30 seconds of being chilled. Needs Survival perils on. This is a server " +
                "setting.");
            // This value is a percentage of health, not a flat amount. With the default 25, a
            // player at 200 health would lose 50 on fainting.
            SurvivalPeril.Faint = Range(SecPlayer, "Fainting damage", 25f, 0f, 100f,
                "The share of your health, in percent, that fainting from heat takes. 0 is no fainting. Needs " +
                "Survival perils on. This is a server setting.");
            // The chance runs from 0 to 100 percent. At 0 a collapse never kills, and at 100 every
            // collapse outside a base does.
            SurvivalPeril.SleepDeath = Range(SecPlayer, "Collapse death chance", 5f, 0f, 100f,
                "The chance, in percent, that collapsing from no sleep outside a base kills you. Needs Survival " +
                "perils on. This is a server setting.");

            Seasons.Enabled = Bind(SecWorld, "Seasons", false,
                "The world's days turn through spring, summer, autumn and winter, Season length days each. Summer " +
                "makes hot lands hotter and winter colder. Off, there are no seasons. This is a server setting.");
            // This is an integer range from 1 to 30 with a default of 10. Four seasons then make a
            // 40-day year by default, and anywhere from 4 to 120 days at the ends of the range.
            Seasons.Length = Range(SecWorld, "Season length", 10, 1, 30,
                "How many in-game days each season lasts. Needs Seasons on. This is a server setting.");
            // Summer heat depends on Seasons and yields to Body heat only through its text. Its
            // switch is bound on its own and defaults to off.
            SummerHeat.Enabled = Bind(SecWorld, "Summer heat", false,
                "In summer around noon, standing 20 seconds in the sun in the Meadows, the Plains or the Ashlands " +
                "makes you warm, and stamina comes back 15% slower. Shade, water or a potion takes it off. Needs " +
                "Seasons on, and stands down while Body heat is on. This is a server setting.");
            // Like the meters, this is bound directly with Cfg.Bind and not through Bind, but
            // without the Own wrapper.
            EdgeWarnings.Enabled = Cfg.Bind(SecQoL, "Screen edge warnings", false,
                "The edges of the screen throb red at low health, flash when your stamina runs out and frost over " +
                "while you freeze.");

            RegenScale.Enabled = Bind(SecPlayer, "Regeneration follows the pool", false,
                "Health, stamina and eitr come back in proportion to how big the pool is, so a pool twice the " +
                "reference pool regains twice as much in the same time. This is a server setting.");
            // The reference pool is a float from 25 to 1000 with a default of 100. It only matters
            // when the switch above is on.
            RegenScale.Reference = Range(SecPlayer, "Regeneration reference pool", 100f, 25f, 1000f,
                "The pool at which regeneration keeps the game's own pace. Needs Regeneration follows the pool " +
                "on. This is a server setting.");
            ReequipAfterSwim.Enabled = Bind(SecPlayer, "Tools back after a swim", false,
                "What the water put away goes back in your hands once you are out of deep water and settled. This " +
                "is a server setting.");
            // Both durability lists use a literal section name instead of a section constant. They
            // take their key names from DurabilityLeftOut, so renaming a key there changes which
            // entry is read. This list starts empty, so nothing is left out until names are added.
            DurabilityLeftOut.Names = Bind("9 - Crafting and inventory", DurabilityLeftOut.SettingName, "",
                "Items, by prefab or name and split with commas, that wear at the world's own rate whatever the " +
                "durability settings say. This is a server setting.");
            // The default for this list also comes from DurabilityLeftOut, unlike every other
            // default here, which is written inline.
            DurabilityLeftOut.BurnOut = Bind("9 - Crafting and inventory", DurabilityLeftOut.BurnOutName,
                DurabilityLeftOut.BurnOutDefault,
                "Items that burn out, such as torches, and so keep the world's own rate of wear too. This is a " +
                "server setting.");
            DvergrHammer.Enabled = Bind(SecBuild, "Dvergr hammer", false,
                "The hammer's remove takes down the Dvergr build pieces in the Dvergr places, one at a time. Pieces " +
                "players built, containers, doors, stations and portals keep the game's rules. This is a server " +
                "setting.");

            // As with the survival needs, the master switch is off while the fears under it
            // default to on. Turning it on therefore starts all three fears at once.
            CreatureFear.Enabled = Bind(SecWorld, "Creature fear", false,
                "Creatures take fright: wildlife panics at thunder strikes nearby, and ghosts and wraiths shy away " +
                "from light. Each fear below has its own switch. Off, creatures behave as the game's own. This is " +
                "a server setting.");
            CreatureFear.Thunder = Bind(SecWorld, "Wildlife panics at thunder", true,
                "Now and then in a thunder storm a strike lands near you, and deer, boars, necks, hares and hens " +
                "within 45 metres of it run from it for eight seconds, then go back to what they were doing. Needs " +
                "Creature fear on. This is a server setting.");
            CreatureFear.Shy = Bind(SecWorld, "Spirits shy from light", true,
                "Ghosts and wraiths back away from a player holding a torch and from a fire close by. Needs " +
                "Creature fear on. This is a server setting.");
            CreatureFear.DryFeet = Bind(SecWorld, "Wildlife keeps dry feet", true,
                "Fleeing wildlife picks another way when the one it chose runs into water. Needs Creature fear " +
                "on. This is a server setting.");
            // The empty default means no creature is left out. The whole list is held as one
            // comma-separated string.
            CreatureFear.LeftOut = Bind(SecWorld, "Creatures left out of fear", "",
                "Creatures that never take fright, by prefab or name and split with commas, like Boar, Neck. A " +
                "name also covers its variants that add an underscore, such as Boar_piggy. Needs Creature fear " +
                "on. This is a server setting.");
        }
    }
}
