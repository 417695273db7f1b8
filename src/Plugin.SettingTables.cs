/*
 * Registers this part of the mod's settings and keeps the static tables and delegates the plugin
 * uses elsewhere. Server settings go through Bind, Range or Choice: each binds the entry with Cfg
 * and registers it with ConfigSync, together with a vanilla value that VanillaOf works out. Player
 * options go through Own, which registers with ConfigSync.RegisterOption and passes its vanilla
 * value through unchanged. Key shortcuts bound straight with Cfg.Bind are never registered with
 * ConfigSync here, so each player keeps their own. MoveEnchantKeysOffTransfer rewrites two enchant
 * shortcuts and must run after both are bound, because it returns early while either entry is
 * null.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using CysaRa.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Binds the Ultrahand switch, its limits and seven keys. The switch and the two numeric
        /// limits are synced server settings, and every key is a local Cfg.Bind entry.
        /// </summary>
        private void BindPackUltrahand()
        {
            // A bool bound through Bind, so VanillaOf registers false as its vanilla value.
            Ultrahand.Enabled = Bind("0 - Features", "Ultrahand", false,
                "Turns the Rune Hand into the Ultrahand from Zelda. Hold attack with the Rune Hand " +
                "out to lift almost anything in reach: dropped items, logs, carts, boats, " +
                "contraptions and pieces you may move. Creatures stay where they are. Scroll to push " +
                "it away or pull it in, the turn keys spin it, Shift and scroll tilts it. Let go " +
                "while a piece or a contraption next to it glows and it glues on, let go anywhere " +
                "else and it drops. The Grab key still picks up a piece the old way. It also adds " +
                "three rune keys: Rune Recall rewinds something that moved, Rune Ascend takes you up " +
                "through a roof, and Rune Fuse puts a monster part on a melee weapon for 10 to 30 " +
                "percent more damage. Needs Contraptions on. This is a server setting.");
            // Range<float> attaches an AcceptableValueRange of 10 to 20000, and BepInEx keeps the
            // value within those bounds. No vanilla value is passed, so VanillaOf falls through to
            // the default and registers 800 as vanilla.
            Ultrahand.Weight = Range(SecBuild, "Ultrahand weight limit", 800f, 10f, 20000f,
                "The heaviest thing, in kilograms, the Ultrahand can lift. Nothing wider than 20 " +
                "metres lifts at all. Needs Ultrahand on. This is a server setting.");
            // The vanilla value is the default of 0, which the range also allows as its lowest
            // value.
            Ultrahand.Stamina = Range(SecBuild, "Ultrahand stamina cost", 0f, 0f, 20f,
                "How much stamina a second the Ultrahand takes for every 100 kg you hold. 0 holds " +
                "things for free. Run out and you drop it. Needs Ultrahand on. This is a server " +
                "setting.");
            // From here on the keys use Cfg.Bind directly instead of Bind, so they return plain
            // ConfigEntry values that ConfigSync does not register.
            Ultrahand.TurnLeftKey = Cfg.Bind(SecBuild, "Ultrahand turn left key", new KeyboardShortcut(KeyCode.Q),
                "While you hold something with the Ultrahand, hold it to turn the thing left. With " +
                "the Ultrahand snap key held, each press turns it 15 degrees. Empty turns the key " +
                "off.");
            Ultrahand.TurnRightKey = Cfg.Bind(SecBuild, "Ultrahand turn right key", new KeyboardShortcut(KeyCode.E),
                "While you hold something with the Ultrahand, hold it to turn the thing right. With " +
                "the Ultrahand snap key held, each press turns it 15 degrees. Empty turns the key " +
                "off.");
            Ultrahand.SnapKey = Cfg.Bind(SecBuild, "Ultrahand snap key", new KeyboardShortcut(KeyCode.LeftControl),
                "While you hold something with the Ultrahand, hold it to snap the thing to steps of " +
                "15 degrees. Empty turns the key off.");
            Ultrahand.FreeKey = Cfg.Bind(SecBuild, "Ultrahand free turn key", new KeyboardShortcut(KeyCode.LeftAlt),
                "While you hold something with the Ultrahand, hold it and move the mouse to turn the " +
                "thing any way you like. The camera stays still while you do. Empty turns the key " +
                "off.");
            // Recall, Ascend and Fuse default to KeyboardShortcut.Empty, so they have no key until
            // a player binds one.
            Ultrahand.RecallKey = Cfg.Bind(SecBuild, "Rune Recall key", KeyboardShortcut.Empty,
                "With the Rune Hand out, aim at a contraption or at something you moved with the " +
                "Ultrahand in the last 10 seconds and press it to rewind it along its path, up to 8 " +
                "seconds back. It costs 10 stamina and needs 4 seconds to cool down. Press it again " +
                "to stop. Needs Ultrahand on. Empty turns the key off.");
            Ultrahand.AscendKey = Cfg.Bind(SecBuild, "Rune Ascend key", KeyboardShortcut.Empty,
                "With the Rune Hand out and a roof up to 12 metres above you, press it to rise up " +
                "through the roof and stand on top. It needs room up there and 3 seconds to cool " +
                "down, and it does not work in dungeons. Needs Ultrahand on. Empty turns the key " +
                "off.");
            Ultrahand.FuseKey = Cfg.Bind(SecBuild, "Rune Fuse key", KeyboardShortcut.Empty,
                "With the Rune Hand out, press it to fuse a monster part lying near you, or one you " +
                "hold with the Ultrahand, onto your melee weapon: the one you held last, or the " +
                "first one in your bag. It then hits 10 to 30 percent harder with the monster's " +
                "kind of damage, and bigger monsters and trophies give more. One fuse per weapon, " +
                "press it again to take the fuse off. Needs Ultrahand on. Empty turns the key off.");
        }

        /// <summary>
        /// Binds the chest-crafting rules, the home quick-stack option and the recycle key. Only
        /// the first two entries are synced server settings; SayPulls and HomeStack are player
        /// options through Own, and the two keys are local.
        /// </summary>
        private void BindPackOrphans()
        {
            // A string setting with no options list, so VanillaOf returns the default itself as
            // the vanilla value.
            CraftPullRules.NeverTakes = Bind(SecChests, "Crafting never takes", "",
                "Things Craft from nearby chests never takes from your chests, with commas between. " +
                "Write an item's name as the game shows it or its prefab name, a kind word from " +
                "House chests signs like Food, Meads, Seeds, Trophies or Valuables, or a kind of " +
                "chest, like piece_chest_private or Cart, to leave that chest out. Put ! in front " +
                "of a name to let that one through, like Food, !Honey. Autobuild, construction " +
                "sites, plans and the other CysaRa windows that build from your chests follow " +
                "the same list. Empty takes anything. This is a server setting.");
            // Bound through Bind, so its registered vanilla value is false.
            CraftPullRules.LockedKeepOut = Bind(SecChests, "Locked chests keep crafting out", false,
                "Chests locked with Lock chest key are also passed by when you build, craft and " +
                "repair from nearby chests, the same as stations, collectors and companions pass " +
                "them by. Players still open and use them as always, and the chest says so when you " +
                "look at it. Needs Locked chests on. This is a server setting.");
            // A local key entry that ConfigSync does not register, so each player's own binding
            // stands.
            CraftPullRules.PauseKey = Cfg.Bind(SecChests, "Crafting from chests pause key", KeyboardShortcut.Empty,
                "Press it to stop building, crafting and repairing from nearby chests for yourself, " +
                "and press it again to carry on, so a chest of good wood stays put while you build " +
                "a shed. Only works when Craft from nearby chests is on, and only for you. Empty " +
                "turns it off.");
            // Own receives false explicitly as the vanilla value; no VanillaOf step runs for
            // player options.
            CraftPullRules.SayPulls = Own(Cfg.Bind("1 - Quality of Life", "Say what crafting took from chests", false,
                "After you build, craft or repair with things from nearby chests, a line at the top " +
                "left says what came out of the chests and how many. On a server that controls " +
                "player options, the server's value is used while you are connected."), false);
            // Also a player option with false as its vanilla value. It uses the same literal
            // section name as the recycle key below.
            HomeStack.Enabled = Own(Cfg.Bind("9 - Crafting and inventory", "Quick-stack at home", false,
                "While you stand inside a ward that lets you in, your own or one shared with your " +
                "party or guild, quick stack runs by itself every ten seconds and puts what you " +
                "carry into the chests around you that hold it, or that House chests signs, labels " +
                "or chest names ask for. Your hotbar stays unless Quick-stack takes the hotbar is " +
                "on, and what you wear, favourites and Jarl weapons always stay. A line at the top " +
                "left says what was put away, and out in the wild nothing moves. On a server that " +
                "controls player options, the server's value is used while you are connected."), false);
            // Bound directly with Cfg.Bind and left unregistered, like the other keys.
            ChestRecycle.Key = Cfg.Bind("9 - Crafting and inventory", "Recycle chest key", KeyboardShortcut.Empty,
                "With a chest open near your crafting stations, press it twice to recycle everything " +
                "in the chest that the stations around you can break down. What comes back goes into " +
                "the same chest, so a salvage chest by the forge works. Favourites, Jarl weapons " +
                "and gear with marks, runes or other mods' data on it are left alone. Needs " +
                "Recycling on, and Recycle return sets how much comes back. Empty turns it off.");
        }

        /// <summary>
        /// Binds one switch per creature trait, then the trait rules and boss affixes, all as
        /// synced server settings under the literal section "4 - Combat". Every bool here defaults
        /// to false, and VanillaOf registers false for each.
        /// </summary>
        private void BindPackTraits()
        {
            // -- Creature traits: turn single ones on for this server ------------------------------
            TraitPool.Swift = Bind("4 - Combat", "Swift trait", false,
                "Adds Swift to the traits a creature can be given: it runs about a third faster, so you " +
                "cannot simply walk away from it. A mild one, it can turn up from the start. Needs " +
                "Creature traits on. This is a server setting.");
            TraitPool.Regenerating = Bind("4 - Combat", "Regenerating trait", false,
                "Adds Regenerating: once it has gone five seconds without being hurt it heals a " +
                "fiftieth of its health every second, so stepping back to catch your breath gives it " +
                "time to mend too. A mild one, it can turn up from the start. Needs Creature traits " +
                "on. This is a server setting.");
            TraitPool.Burning = Bind("4 - Combat", "Burning trait", false,
                "Adds Burning: a quarter more of every blow it lands comes as fire and sets you alight " +
                "the game's own way, so fire resistance pays. With Traits follow bosses beaten on it " +
                "waits for the first boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Venomous = Bind("4 - Combat", "Venomous trait", false,
                "Adds Venomous: a quarter more of every blow it lands comes as poison, so poison " +
                "resistance pays. With Traits follow bosses beaten on it waits for the first boss. " +
                "Needs Creature traits on. This is a server setting.");
            TraitPool.Vampiric = Bind("4 - Combat", "Vampiric trait", false,
                "Adds Vampiric: it heals by about a third of the damage its blows do to you, never more " +
                "than a tenth of its own health from one blow. Blocking and armour starve it. With " +
                "Traits follow bosses beaten on it waits for the first boss. Needs Creature traits on. " +
                "This is a server setting.");
            TraitPool.Thorned = Bind("4 - Combat", "Thorned trait", false,
                "Adds Thorned: hitting it up close pricks you for a twentieth of its health, never more " +
                "than a twelfth of your own health from one blow, so it can sting but never fell you in " +
                "one swing. Arrows, bolts and spells are safe. With Traits follow bosses beaten on it " +
                "waits for the first boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Frostbound = Bind("4 - Combat", "Frostbound trait", false,
                "Adds Frostbound: cold hangs around it, and within 5 m you are chilled, moving about a " +
                "seventh slower with a fifth less stamina coming back, until you step away or stand by a " +
                "fire. With Traits follow bosses beaten on it waits for the second boss. Needs Creature " +
                "traits on. This is a server setting.");
            TraitPool.Ironhide = Bind("4 - Combat", "Ironhide trait", false,
                "Adds Ironhide: blades and arrows do two fifths less to it, but blunt weapons do a " +
                "quarter more, so bring a club or a mace. With Traits follow bosses beaten on it waits " +
                "for the second boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Draining = Bind("4 - Combat", "Draining trait", false,
                "Adds Draining: every blow that gets through to you also takes 10 stamina and 5 eitr. " +
                "With Traits follow bosses beaten on it waits for the second boss. Needs Creature traits " +
                "on. This is a server setting.");
            TraitPool.Warder = Bind("4 - Combat", "Warder trait", false,
                "Adds Warder: creatures on its side within 8 m of it take a quarter less from every " +
                "blow while it stands. The Warder itself is not covered, so take it down first. With " +
                "Traits follow bosses beaten on it waits for the second boss. Needs Creature traits " +
                "on. This is a server setting.");
            TraitPool.Berserk = Bind("4 - Combat", "Berserk trait", false,
                "Adds Berserk: below a third of its health it runs about a third faster and cannot be " +
                "staggered, so finish it quickly. With Traits follow bosses beaten on it waits for the " +
                "third boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Plaguebearer = Bind("4 - Combat", "Plaguebearer trait", false,
                "Adds Plaguebearer: when it dies it leaves a poison cloud 4 m wide for 5 seconds, and " +
                "anyone who walks into it takes a tenth of its health as poison, never more than 60. " +
                "Step back after the last blow. With Traits follow bosses beaten on it waits for the " +
                "third boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Summoner = Bind("4 - Combat", "Summoner trait", false,
                "Adds Summoner: once it is fighting it calls two lesser kin every 30 seconds, never more " +
                "than two at once. They have two fifths of the health, hit half as hard, drop nothing " +
                "and fade after 45 seconds or when it falls. Only creatures up to 800 health take it. " +
                "With Traits follow bosses beaten on it waits for the third boss. Needs Creature traits " +
                "on. This is a server setting.");
            TraitPool.Splitting = Bind("4 - Combat", "Splitting trait", false,
                "Adds Splitting: when it falls it splits into two lesser halves with about a third of " +
                "its health each that hit at three fifths. The halves drop nothing and never split " +
                "again. Only creatures up to 800 health take it. With Traits follow bosses beaten on it " +
                "waits for the third boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Blinking = Bind("4 - Combat", "Blinking trait", false,
                "Adds Blinking: in a fight it steps through the air and lands right beside you about " +
                "every ten seconds, whenever you are 5 to 25 m away, so running and shooting from afar " +
                "stop working. Flying creatures never take it. With Traits follow bosses beaten on it " +
                "waits for the fourth boss. Needs Creature traits on. This is a server setting.");
            TraitPool.Mirrored = Bind("4 - Combat", "Mirrored trait", false,
                "Adds Mirrored: the first time it drops below half health two echoes of it step out " +
                "beside it for 12 seconds. They fall to a single blow, hit at a quarter and drop " +
                "nothing. Only creatures up to 800 health take it. With Traits follow bosses beaten on " +
                "it waits for the fourth boss. Needs Creature traits on. This is a server setting.");

            // A bool server setting whose vanilla value is false.
            Affixes.FollowStars = Bind("4 - Combat", "Traits follow stars", false,
                "Stars bring traits: each star adds 10 to Creature trait chance for that creature, a " +
                "creature with two stars can carry a second trait and one with four stars a third, " +
                "never more than Most traits on one creature allows. The more traits it carries, the " +
                "more it drops with Creature traits pay better on. Off means stars and traits have " +
                "nothing to do with each other. Needs Creature traits on. This is a server setting.");
            // The literals make T int, so the range is 1 to 3 inclusive. With no vanilla value
            // passed, the registered vanilla value is the default of 1.
            Affixes.MostTraits = Range("4 - Combat", "Most traits on one creature", 1, 1, 3,
                "The most traits one creature can carry at once. 1 is how it always was. More than " +
                "one only comes with Traits follow stars on, from two stars up. Needs Creature traits " +
                "on. This is a server setting.");
            // A bool setting through Bind, registered with false as its vanilla value.
            Affixes.FollowBosses = Bind("4 - Combat", "Traits follow bosses beaten", false,
                "Harsher traits only open up as the world beats bosses, and a creature only takes " +
                "traits as harsh as its own land, so the Meadows keep the mild ones for good. " +
                "Shielded, Hardy, Enraged, Reflective, Swift and Regenerating come from the start, " +
                "then each boss down opens the next step: Burning, Venomous, Vampiric and Thorned, " +
                "then Frostbound, Ironhide, Draining and Warder, then Berserk, Plaguebearer, Summoner " +
                "and Splitting, and last Blinking and Mirrored. Off lets any trait that is on turn up " +
                "anywhere. Needs Creature traits on. This is a server setting.");
            // A bool server setting with a default and vanilla value of false.
            BossAffixes.Enabled = Bind("4 - Combat", "Boss affixes", false,
                "Every boss fight draws affixes from a pool of ten, two for the first four bosses and " +
                "three from Yagluth on, and shows them under the boss bar with what they do, like " +
                "Hrimkaldr, rime cold, which chills and slows you near the boss. None of them makes a " +
                "boss unfair: at most a sixth more toughness, a sixth harder blows below half health and " +
                "four thralls over a whole fight. A boss keeps the affixes it was given, and with " +
                "Creature traits pay better on each one adds a little more of the boss's own drops. " +
                "Bosses no longer roll creature traits while it is on. Needs Creature traits on. This is " +
                "a server setting.");
        }

        /// <summary>
        /// Moves the enchant reroll and raise shortcuts off Left Alt and Left Ctrl. Each check
        /// matches only an exact shape, so any other binding a player chose is left as it is. After
        /// a move the main key is R, so neither check matches again and repeated runs change
        /// nothing.
        /// </summary>
        private static void MoveEnchantKeysOffTransfer()
        {
            // Returns early if either entry has not been bound yet. Neither shortcut is touched in
            // that case, not even the one that exists.
            if (EnchantRerollKey == null || EnchantRaiseKey == null)
            {
                return;
            }
            // KeyboardShortcut is a struct, so this copy is only read. The change happens by
            // assigning a new value to the entry.
            KeyboardShortcut reroll = EnchantRerollKey.Value;
            // The shortcut must be a bare key with no modifiers. For example, Left Ctrl alone
            // moves to R, but Left Shift with Left Ctrl is not a bare key and stays.
            if (reroll.Modifiers != null && !reroll.Modifiers.Any())
            {
                // The old default on this server's config, and the one a player could also have
                // set for themselves.
                if (reroll.MainKey == KeyCode.LeftAlt || reroll.MainKey == KeyCode.LeftControl)
                {
                    // Chooses the log wording from the main key. The outer check guarantees the
                    // key is Left Ctrl or Left Alt.
                    string was = reroll.MainKey == KeyCode.LeftControl
                        ? "Left Ctrl, the game's own Transfer shortcut"
                        : "Left Alt, which is also the Favourite item key";
                    // Assigning Value replaces the stored shortcut with plain R, with no
                    // modifiers.
                    EnchantRerollKey.Value = new KeyboardShortcut(KeyCode.R);
                    Log.LogInfo("The enchant reroll key was still " + was +
                        ", so it has been moved to R. Set it back in the launcher if you want it where it was.");
                }
            }
            // Matches only when the shortcut has exactly one modifier and it is Left Shift. For
            // example, Left Ctrl with Left Shift moves, but Left Ctrl with Left Shift and Left Alt
            // has three keys and is kept.
            KeyboardShortcut raise = EnchantRaiseKey.Value;
            if (raise.Modifiers != null && raise.Modifiers.Count() == 1 && raise.Modifiers.First() == KeyCode.LeftShift)
            {
                // Left Ctrl and Left Shift together is the game's Split stack.
                if (raise.MainKey == KeyCode.LeftAlt || raise.MainKey == KeyCode.LeftControl)
                {
                    string was = raise.MainKey == KeyCode.LeftControl
                        ? "Left Ctrl and Left Shift, which the game uses for Transfer and Split stack"
                        : "Left Alt and Left Shift, which sat on top of the Favourite item key";
                    // The KeyboardShortcut constructor takes the main key first and then the
                    // modifiers, so this is R held with Left Shift.
                    EnchantRaiseKey.Value = new KeyboardShortcut(KeyCode.R, KeyCode.LeftShift);
                    Log.LogInfo("The enchant raise key was still " + was + ", so it has been moved to R and Left Shift.");
                }
            }
        }

        // A player option rather than a server setting
        private static PlayerOption<T> Own<T>(ConfigEntry<T> entry, T vanilla)
        {
            // Unlike Bind, no VanillaOf step runs, so the caller's vanilla value is registered
            // exactly as given.
            return ConfigSync.RegisterOption(entry, vanilla);
        }

        // Every server side binding goes through these instead of Cfg.Bind directly, so the
        // vanilla value is registered with ConfigSync at the same time.
        private Synced<T> Bind<T>(string section, string key, T defaultValue, string description,
            object vanilla = null)
        {
            // A plain text description with no acceptable values. The vanilla value goes through
            // VanillaOf, so for a bool with no vanilla given it is false even when the default is
            // true.
            return ConfigSync.Register(Cfg.Bind(section, key, defaultValue, description),
                VanillaOf(defaultValue, vanilla));
        }

        private Synced<T> Bind<T>(string section, string key, T defaultValue,
            ConfigurationManagerAttributes shown, string description)
        {
            // The ConfigurationManagerAttributes are passed as the description's tags. This
            // overload has no vanilla parameter, so the vanilla value always comes from the
            // default type rules in VanillaOf.
            return ConfigSync.Register(Cfg.Bind(section, key, defaultValue,
                new ConfigDescription(description, null, shown)), VanillaOf(defaultValue, null));
        }

        private Synced<string> Choice(string section, string key, string defaultValue,
            string[] options, string description, object vanilla = null)
        {
            // AcceptableValueList limits the entry to the given options. VanillaOf also receives
            // the options, so without an explicit vanilla value the vanilla choice comes from the
            // list: "Off" if it is there, then "Vanilla", then the first option.
            return ConfigSync.Register(Cfg.Bind(section, key, defaultValue,
                new ConfigDescription(description, new AcceptableValueList<string>(options))),
                VanillaOf(defaultValue, vanilla, options));
        }

        private Synced<T> Range<T>(string section, string key, T defaultValue, T min, T max,
            string description, object vanilla = null) where T : IComparable
        {
            // AcceptableValueRange needs T to be IComparable, which is why the constraint is
            // there. The vanilla value comes from VanillaOf, so an explicit vanilla value is
            // converted first, and otherwise the default is used.
            return ConfigSync.Register(Cfg.Bind(section, key, defaultValue,
                new ConfigDescription(description, new AcceptableValueRange<T>(min, max))),
                VanillaOf(defaultValue, vanilla));
        }

        private Synced<T> Range<T>(string section, string key, T defaultValue, T min, T max,
            ConfigurationManagerAttributes shown, string description) where T : IComparable
        {
            // The same as the Range overload above, but with ConfigurationManagerAttributes as
            // tags and no way to pass a vanilla value.
            return ConfigSync.Register(Cfg.Bind(section, key, defaultValue,
                new ConfigDescription(description, new AcceptableValueRange<T>(min, max), shown)),
                VanillaOf(defaultValue, null));
        }

        /// <summary>
        /// Works out the value a setting registers as vanilla, checking in a fixed order: an
        /// explicit vanilla value, then bool, then a list of choices, then the default. Because the
        /// explicit value is checked first, a caller can still make a bool's vanilla value true.
        /// </summary>
        private static T VanillaOf<T>(T defaultValue, object vanilla, string[] options = null)
        {
            if (vanilla != null)
            {
                // Converts with the invariant culture, so the string "0.5" becomes 0.5f on any
                // locale. A value that cannot be converted makes Convert.ChangeType throw.
                return (T)Convert.ChangeType(vanilla, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            if (typeof(T) == typeof(bool))
            {
                // default(bool) is false, so every bool setting without an explicit vanilla value
                // counts as off in vanilla.
                return default;
            }
            if (options != null && options.Length > 0)
            {
                // Off where there is one, then Vanilla, else the first choice.
                string first = options.FirstOrDefault(o => o == "Off")
                               ?? options.FirstOrDefault(o => o == "Vanilla") ?? options[0];
                // Casting through object works only when T is string. Choice is the only caller
                // that passes options, and it is bound to string.
                return (T)(object)first;
            }
            // Numbers, strings and anything else fall back to their own default. For example,
            // Range with a default of 800 registers 800.
            return defaultValue;
        }

        /// <summary>
        /// A static readonly initializer, so ReadDevBuild runs once when the type is initialised.
        /// </summary>
        internal static readonly string DevBuild = ReadDevBuild();

        /// <summary>
        /// An instance field keyed by ConfigEntryBase, so entries of any value type can share one
        /// set, and a set holds each entry only once.
        /// </summary>
        private readonly HashSet<ConfigEntryBase> _changedSettings = new HashSet<ConfigEntryBase>();

        /// <summary>
        /// A list rather than a set, so it keeps insertion order and can hold the same entry more
        /// than once.
        /// </summary>
        private readonly List<ConfigEntryBase> _changedNow = new List<ConfigEntryBase>();

        /// <summary>
        /// Another per-instance set of ConfigEntryBase, kept apart from the two collections above.
        /// </summary>
        private readonly HashSet<ConfigEntryBase> _unsaved = new HashSet<ConfigEntryBase>();

        /// <summary>
        /// Uses the ordinal comparer, so keys match case-sensitively and never depend on the
        /// current culture.
        /// </summary>
        private static readonly Dictionary<string, HashSet<int>> DetailPlaces =
            new Dictionary<string, HashSet<int>>(StringComparer.Ordinal);

        // The twelve settings the balance pass changed, with what each was and is now.
        private static readonly string[] BossBalanceKeys = new[]
        {
            "Mosskin health", "Mosskin damage", "Mosskin earthquake damage",
            "Vordr health", "Vordr damage", "Vordr poison pool damage",
            "Gravejarl health", "Gravejarl damage",
            "Red One health", "Red One damage", "Red One sky damage", "Red One wolf health",
        };
        /// <summary>
        /// Parallel to BossBalanceKeys: index i in all three arrays is the same setting. For
        /// example, index 0 pairs "Mosskin health" with 1800 before and 5000 now, and index 11
        /// pairs "Red One wolf health" with 600 and 900. The three arrays must keep the same length
        /// and order.
        /// </summary>
        private static readonly float[] BossBalanceWas = new float[]
            { 1800f, 60f, 40f, 4000f, 90f, 10f, 3000f, 40f, 9000f, 95f, 70f, 600f };
        /// <summary>
        /// The current values, in the same order as BossBalanceKeys and BossBalanceWas.
        /// </summary>
        private static readonly float[] BossBalanceNow = new float[]
            { 5000f, 90f, 60f, 8000f, 135f, 15f, 10000f, 60f, 30000f, 140f, 105f, 900f };

        /// <summary>
        /// Each row holds two strings: a .txt file name first, then a setting name.
        /// </summary>
        private static readonly string[][] OldSwitchOns = new[]
        {
            new[] { "cysara.title-screen-1590.txt", "Themed title screen" },
            new[] { "cysara.coins-weightless-1601.txt", "Coins weigh nothing" },
        };

        /// <summary>
        /// Static and internal, so one list is shared across the plugin and code elsewhere in the
        /// assembly can add to it.
        /// </summary>
        internal static readonly List<string> PatchFailures = new List<string>();

        // What each part of the mod is called in words when its patches failed.
        private static readonly Dictionary<string, string> PartPlainNames =
            new Dictionary<string, string>
        {
            { "DonorFeaturePatches", "the Hall of Mead shrine and cart hitching" },
            { "SkipLogosPatch", "skipping the startup logos" },
            { "Archery", "drawing and aiming a bow" },
            { "ArrowFlight", "how arrows fly and land" },
            { "ArrowRetrieval", "picking arrows back up" },
            { "BowCraft", "draw speed, reload, recoil and critical arrows" },
            { "Quiver", "the quiver bar and its keys" },
            { "SneakDamage", "the sneak hit readout" },
            { "CharacterPreviewPatches", "the character preview beside your bag" },
            { "LadderPatches", "climbing ladders comfortably" },
            { "StaffPatches", "the CysaRa staff badge and staff help on servers" },
            { "TamedSummonPatches", "summoned warriors fighting beside you" },
            { "FactionSeats", "the map line about faction seats" },
            { "BagFill", "where new items land in your bag" },
            { "PickupRoom", "leaving items on the ground when your bag has no room" },
            { "SwimmingPatches", "the swimming skill rewards" },
            { "CompanionBowPatches", "companions keeping the bow in hand" },
            { "FlashbangPatches", "the flash from lightning and explosions" },
            { "MountPatches", "riding mounts and taming ropes" },
            { "StatPatches", "the death counter and the leaderboard" },
            { "NetworkPatches", "sending settings and messages between the server and players" },
            { "PathSpeedPatches", "walking faster on your own paths and roads" },
            { "SupportPatches", "pieces holding more weight" },
            { "WorldTweakPatches", "the smaller world and building tweaks" },
            { "JoinMismatchPatches", "the message you get when your version does not match the server's" },
            { "ServerCharacterPatches", "characters kept on the server" },
            { "VirtualKeys", "the mod's own key bindings" },
        };

        /// <summary>
        /// The method groups are turned into Action delegates once, when the type is initialised.
        /// Calling them later needs no new delegate each time.
        /// </summary>
        private static readonly Action[] Ticks =
        {
            PortalPicker.Tick, MapIcons.Tick, OrePins.Tick, AdminPanel.Tick, BuildCamera.Tick,
            Plans.Tick, PlanHands.Tick, InventoryRows.Tick, SharedChests.Tick, GroundStore.Tick,
            CartHitch.Tick, DeathCounter.Tick, ServerListing.Tick, Leaderboard.Tick, DiscordFeed.Tick,
            WorldGrid.Tick, AreaSize.Tick, RadialMenu.Tick, GroundTools.Tick, Excavation.Tick,
            MistControl.Tick, MapMarkers.Tick, TrashAndRecycle.Tick, ZoneBorders.Tick,
            DoorAssist.Tick, OreSupport.Tick, ServerLimits.Tick, AnimalLabels.Tick,
            WishboneFinder.Tick, AmmoReadout.Tick, ClockHud.Tick, BeehiveRange.Tick,
            LowSpec.Tick, QuickBar.Tick,
            StormgrinderThor.Tick, ZeroBow.Tick, WorldTools.Tick,
        };

        /// <summary>
        /// Held in its own field rather than in Ticks, with a matching readable name in
        /// StepAsideName.
        /// </summary>
        private static readonly Action StepAsideCheck = StepAside.Check;
        /// <summary>
        /// Paired with DiagnosticsName, which describes this delegate in words.
        /// </summary>
        private static readonly Action DiagnosticsCheck = Diagnostics.Tick;
        /// <summary>
        /// Paired with AddonName, which describes this delegate in words.
        /// </summary>
        private static readonly Action AddonPump = Api.MidgardApi.Pump;

        /// <summary>
        /// A set of System.Type values, so each type is held at most once.
        /// </summary>
        private static readonly HashSet<System.Type> BrokenTicks = new HashSet<System.Type>();
        private static readonly string StepAsideName = "StepAside on its tick";
        private static readonly string DiagnosticsName = "Diagnostics on its tick";
        /// <summary>
        /// Paired with UiWatchName, which describes this delegate.
        /// </summary>
        private static readonly Action UiWatch = Ui.Watch;
        private static readonly string UiWatchName = "the held keys check on its tick";
        private static readonly string AddonName = "the add-ons on their tick";
        /// <summary>
        /// Paired with SettingsPumpName, which describes this delegate.
        /// </summary>
        private static readonly Action SettingsPump = ConfigSync.Pump;
        private static readonly string SettingsPumpName = "re-applying changed settings";

        /// <summary>
        /// Paired with HookGateName, which describes this delegate.
        /// </summary>
        private static readonly Action HookGateTick = HookGate.Tick;
        private static readonly string HookGateName = "Load only what you use on its tick";
    }
}
