/*
 * Registers the mod's configuration entries for several feature groups, with one private method
 * per group; each method stores every returned entry on a member of Content, QolChestRules or
 * QolTrees. Most entries go through the class's own Bind, Range and Choice helpers, called with a
 * section, a key, a default and a description. Range also takes a minimum and a maximum after the
 * default, and Choice takes the array of allowed strings. A few entries go straight through
 * Cfg.Bind, with a KeyboardShortcut, a plain bool or a ConfigDescription. The methods only create
 * and store entries and read none of them, so they share no state and need no call order among
 * themselves.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Binds the ward, bed, rest bench, tombstone and early-biome entries. Sections are mixed
        /// here: some calls pass the literal "6 - World" and others pass the SecPlayer constant.
        /// Entries are identified by section plus key, so moving one to another section or renaming
        /// its key leaves a player's saved value behind and starts the entry from its default.
        /// </summary>
        private void BindPackWards()
        {
            // The description refers to the Guilds setting by its key name. If that key is
            // renamed, this text goes stale.
            Content.GuildWards.Enabled = Bind("6 - World", "Guild wards", false,
                "A ward can belong to a guild. On a ward you built, the alternate use key and use, " +
                "Shift and E by default, steps its access through your group, just you, and your " +
                "guild. A guild ward lets in everyone in that guild for as long as they are in it, " +
                "even when the builder leaves, and the guild leader and officers can switch it on " +
                "and off with the use key as if they had built it. Guild members who leave or are " +
                "kicked lose access at once. Needs Guilds on. Off: wards work as before and any guild " +
                "a ward was given to is kept for when it is back on. This is a server setting.");
            // All the "Wards guard ..." switches default to false, so a fresh config leaves
            // portals, stations, crops and rides as open as the description's "Off" case says.
            // Each switch is separate, so turning one on never turns on another.
            Content.WardGuard.Portals = Bind("6 - World", "Wards guard portals", false,
                "Nobody can step through a portal that stands inside an active ward they have no " +
                "access to, and the portal destination picker stays shut for them too. Your party, " +
                "your guild and guild wards count as access, like everywhere else. Off: anyone can " +
                "use any portal, as in the game. This is a server setting.");
            // Covers stations, smelting buildings and beds under one switch. Beds are also touched
            // by the BedRest entries further down, which are bound separately and have defaults of
            // their own.
            Content.WardGuard.Stations = Bind("6 - World", "Wards guard stations and beds", false,
                "Inside an active ward you have no access to, you cannot use workbenches, forges and " +
                "other crafting stations, feed or empty smelters, kilns, furnaces, windmills and " +
                "spinning wheels, use cooking stations and ovens, or lie down in a bed. Anything you " +
                "built yourself stays yours even inside somebody else's ward. Off: only chests, doors " +
                "and the few things the game already guards are locked, as in the game. This is a " +
                "server setting.");
            // A plain bool with no range. Only the ward's access decides who may pick, per the
            // description.
            Content.WardGuard.Crops = Bind("6 - World", "Wards guard crops", false,
                "Crops, berry bushes and anything else you can pick inside an active ward can only be " +
                "picked by players the ward lets in, so nobody harvests your fields while you are " +
                "away. Off: anyone can pick anything, as in the game. This is a server setting.");
            // Boats and carts share this switch. PieceAccess.CartsAndShips in BindPackAccess is a
            // different entry that covers cart and ship storage.
            Content.WardGuard.Rides = Bind("6 - World", "Wards guard boats and carts", false,
                "Inside an active ward you have no access to, you cannot steer a boat or hitch " +
                "yourself to a cart. Your own boat or cart stays yours, even parked in somebody " +
                "else's ward. Off: anyone can take any boat or cart, as in the game. This is a server " +
                "setting.");
            // Range arguments are default 1, minimum 0 and maximum 1. The multiplier can therefore
            // only lower monster damage and never raise it. For example, 0.25 turns a 40-point hit
            // on a warded piece into 10 points, and 1 leaves it at 40.
            Content.WardGuard.MonsterDamage = Range("6 - World", "Monster damage in wards",
                1f, 0f, 1f,
                "How much damage monsters do to building pieces inside an active ward, as a share of " +
                "the usual. 0.5 is half, 0 means monsters cannot hurt your warded buildings at all. " +
                "Players, tames, fire and the weather are not affected, so raids still hurt the " +
                "people in them. 1 is the game's own damage. This is a server setting.");
            // This entry sits in the SecPlayer section, yet its description calls it a server
            // setting. Section placement does not tell you who sets a value. The text names the
            // alternate place key and the use key, not a key of its own, so no KeyboardShortcut is
            // bound for it.
            Content.BedRest.SleepWithoutSpawn = Bind(SecPlayer, "Sleep without setting spawn", false,
                "Hold the alternate place key, Left Shift unless you changed it, and press the use key " +
                "on a bed to lie down and sleep in it without claiming it or making it your spawn " +
                "point. Your own spawn stays where it was. The game's own rules for sleeping still " +
                "apply: it has to be night, with a roof, a fire nearby, no enemies around and you " +
                "dry. Any bed works, even one another player claimed, unless Sleep only in unclaimed " +
                "beds is on. Off is the game's own way. This is a server setting.");
            // This only narrows SleepWithoutSpawn. With that switch off, this one has nothing to
            // restrict, whatever its value.
            Content.BedRest.UnclaimedOnly = Bind(SecPlayer, "Sleep only in unclaimed beds", false,
                "While Sleep without setting spawn is on, you can only sleep that way in a bed nobody " +
                "has claimed, or in one of your own, never in a bed another player claimed. This is a " +
                "server setting.");
            // Choice is given the default "Off" and the three allowed strings. The default is the
            // first option, and the description names each option word for word. A renamed option
            // has to change in the array, in the default and in the text together.
            Content.RestBench.Mode = Choice(SecPlayer, "Rest bench", "Off",
                new[] { "Off", "Everyone nearby", "Vote" },
                "Adds a Rest bench to the hammer, under Furniture. Sit by a burning fire on a full " +
                "stomach, with three meals eaten, and use it while holding the build alternate key to " +
                "let the day move on to its next part: morning to midday, midday to evening, evening to " +
                "nightfall. Your meals wear down as if you had lived through that time. At night use a " +
                "bed. With more than one player online, Everyone nearby needs every player within " +
                "20 m of the bench, and Vote asks everyone and rests when more than half agree within " +
                "30 seconds. Alone it always works. Off hides the bench. This is a server setting.");
            // A probability from 0 to 1, default 0.15, which is about 15 rests in every 100 cut
            // short on average. The description also fixes the effects of an ambush: half the time
            // and half the meal, plus two or three creatures.
            Content.RestBench.AmbushChance = Range(SecPlayer, "Rest bench ambush chance",
                0.15f, 0f, 1f,
                "The chance that something from the dark cuts your rest short while Rest bench is " +
                "on. Half the time passes, half the meal is used and two or three creatures of the " +
                "biome come at you. 0 means you always rest in peace. This is a server setting.");
            // Range 0 to 3, default 1. A value of 3 makes a rest cost three times the meals the
            // skipped time would have used, and 0 makes it free. Rounding is decided wherever the
            // value is read.
            Content.RestBench.FoodCost = Range(SecPlayer, "Rest bench food cost",
                1f, 0f, 3f,
                "How much of your meals a rest uses while Rest bench is on. 1 wears them down as if " +
                "you had lived through the time you skipped, 0.5 is half that and 0 costs nothing. " +
                "This is a server setting.");
            // Bound through Cfg.Bind, not the Bind helper, so its description carries no
            // server-setting wording. The KeyboardShortcut has V as the main key and LeftAlt as
            // the modifier, so both must be held.
            Content.RestBench.VoteKey = Cfg.Bind(SecPlayer, "Rest vote key",
                new KeyboardShortcut(KeyCode.V, KeyCode.LeftAlt),
                "When someone asks to rest at a Rest bench on a server set to Vote, press it within " +
                "30 seconds to agree. Empty turns the key off.");
            // The default "Anyone" is the option that matches the game's own rule. The other two
            // strings are compared as written, so their spelling here is what a config file must
            // contain.
            Content.TombLock.Who = Choice("6 - World", "Who can open a tombstone", "Anyone",
                new[] { "Anyone", "Owner and group", "Owner only" },
                "Who may open the tombstone you leave when you die. Owner and group lets in you, " +
                "your party and your guild. Owner only is just you. Players in god mode can always " +
                "open it, so an admin can help. Anyone is the game's own way. This is a server setting.");
            // An integer range from 0 to 600, so at most 600 minutes, which is ten hours. The
            // value 0 does not switch the lock off. It keeps the tombstone locked for as long as
            // it stands, which is the opposite of what 0 means for most ranges in this file.
            Content.TombLock.Minutes = Range("6 - World", "Tombstone lock minutes", 0, 0, 600,
                "How many minutes after a death the tombstone stays locked by Who can open a tombstone, " +
                "before anyone may open it. Its hover shows how long is left. Nothing is ever destroyed; " +
                "the tombstone only opens up. 0 keeps it locked for as long as it stands. This is a " +
                "server setting.");
            // Independent of Who and Minutes: it only stops items going in, so an unlocked
            // tombstone can still be emptied by anyone the other two entries allow.
            Content.TombLock.OnlyGive = Bind("6 - World", "Tombstones only give", false,
                "Nothing can be put into a tombstone, not by dragging, not by quick moving and not " +
                "with place stacks, so nobody can keep one as free storage that never breaks. Taking " +
                "your things out works exactly as before, and an emptied tombstone still goes away on " +
                "its own. Off: tombstones take items like any chest, as in the game. This is a server " +
                "setting.");
            // The description points to another entry, Disabled sieges, by its key. It also spells
            // out the boss gate for each biome, from the Meadows needing the Elder up to the
            // Mistlands.
            Content.EarlyBiomes.Enabled = Bind("6 - World", "Early biomes stay early", false,
                "Creatures that only start to spawn once a later boss is dead stay out of the earlier " +
                "biomes, so a new player in the Meadows or the Black Forest does not meet what the old " +
                "hands woke up. A biome keeps the spawns of its own boss and the ones before it: the " +
                "Meadows block anything that needs the Elder or later, the Black Forest anything that " +
                "needs Bonemass or later, and so on up to the Mistlands. Raids from the game and from " +
                "other mods are not touched, but the sieges CysaRa adds, the Ashen Host siege from " +
                "Faction sieges and the seasonal ones, leave out creatures from any land whose boss still " +
                "stands, and one with nobody left does not come. To stop a raid altogether, list it in " +
                "Disabled sieges. Creatures already in the world stay. Off: every spawn follows the world, " +
                "as in the game. This is a server setting.");
            // An integer range from 0 to 12000 metres, measured from the middle of the world. For
            // example, 3000 keeps the early-biome rules within 3 km of the centre and drops them
            // beyond. 0 stands for the whole world, not for no area.
            Content.EarlyBiomes.Radius = Range("6 - World", "Early biomes safe radius", 0, 0, 12000,
                "How far from the middle of the world, in metres, Early biomes stay early keeps its " +
                "rules, so the land around the start stays gentle and further out the world grows with you. " +
                "0 means the whole world. Only matters while Early biomes stay early is on. This is a " +
                "server setting.");
        }

        /// <summary>
        /// Binds the chest-filter entries and the tree planting switch. These entries go on
        /// QolChestRules and QolTrees, not on Content. Crafting rules and store rules are two
        /// separate master switches, and each one gates only its own lists.
        /// </summary>
        private void BindQolChests()
        {
            // The master switch for Skips, Only and Items. While it is false, those three strings
            // keep their text but are ignored, per the description.
            QolChestRules.Enabled = Bind(SecChests, "Crafting chest rules", false,
                "Makes the three chest lists below count when Craft from nearby chests builds, crafts " +
                "and repairs for you, so a base can keep its ore chest out of crafting, or let only " +
                "the pantry feed the kitchen. Off ignores the lists. This is a server setting.");
            // Stored as one raw string with an empty default. This call attaches no format check,
            // so a mistyped list is still accepted when it is bound.
            QolChestRules.Skips = Bind(SecChests, "Crafting skips these chests", "",
                "Chests that Craft from nearby chests leaves alone, with commas between. Write a chest " +
                "the way you named it with Chest names, the way the game shows it, or by its prefab " +
                "name, like Ore chest, Reinforced chest or piece_chest_private. A star stands for any " +
                "text, so Ore* leaves out every chest whose name starts with Ore. Empty leaves out " +
                "none. Needs Crafting chest rules on. This is a server setting.");
            // Example of an overlap: with Only set to "Pantry" and Skips set to "Pan*", the pantry
            // matches both lists and is skipped. Crafting then draws from no chest at all, even
            // though Only is not empty.
            QolChestRules.Only = Bind(SecChests, "Crafting only uses these chests", "",
                "When this is not empty, Craft from nearby chests only takes from the chests written " +
                "here, the same way as in Crafting skips these chests. A chest on both lists is " +
                "skipped. Empty uses every chest in range. Needs Crafting chest rules on. This is a " +
                "server setting.");
            // The grammar is: semicolons between chests, a colon after each chest name, and commas
            // between items. For example, "Ore chest: !Iron" lets that chest give everything
            // except iron, and "Pantry: Food" lets the pantry give food only. A chest that is not
            // listed gives everything.
            QolChestRules.Items = Bind(SecChests, "Crafting chest items", "",
                "What single chests give to crafting. Write a chest, a colon and its items with " +
                "commas between, and split chests with semicolons, like Ore chest: !Iron, !Copper; " +
                "Pantry: Food, Meads. An item on its own means that chest gives only those things, " +
                "and an item with ! in front means it never gives that one. Name items as the game " +
                "shows them, by prefab name, or by a kind word like Food, Meads or Valuables. A star " +
                "works in chest names. Chests you do not write give everything. Needs Crafting chest " +
                "rules on. This is a server setting.");
            // The second master switch, separate from the crafting one. It gates only Ground and
            // Pockets, so crafting filters and store filters can be on or off independently.
            QolChestRules.StoreEnabled = Bind(SecChests, "Chest store rules", false,
                "Makes the two lists below count when a chest takes things in on its own, so the wood " +
                "chest takes only wood and the ore chest never swallows your tools. Off ignores the " +
                "lists. This is a server setting.");
            // Takes effect only with two switches on: the ground-collecting setting it names and
            // StoreEnabled. With either off, the text here is kept but has no effect.
            QolChestRules.Ground = Bind(SecChests, "Chests take from the ground", "",
                "What a chest picks up from the ground, written like Crafting chest items: Wood chest: " +
                "Wood, FineWood, Resin; Ore chest: !Wood. An item on its own means that chest takes " +
                "only those things from the ground, and an item with ! in front means it never takes " +
                "that one. Chests you do not write take what Chests collect items on the ground lets " +
                "them. Needs Chests collect items on the ground and Chest store rules on. This is a " +
                "server setting.");
            // Hand placement is never filtered by this list, so a wrong rule here cannot lock
            // items out of a chest. It only changes what the automatic put-away paths choose.
            QolChestRules.Pockets = Bind(SecChests, "Chests take from your pockets", "",
                "What a chest takes from your pockets when quick-stack, Quick-stack at home or a chest " +
                "passing things to its neighbours puts them away, written like Crafting chest items: " +
                "Tool chest: Hammer, Pickaxe; Wood chest: !Coins. Putting things in a chest by hand " +
                "always works. Chests you do not write take what they would have taken. Needs Chest " +
                "store rules on. This is a server setting.");
            // Unlike its neighbours, this description does not call the entry a server setting.
            QolTrees.Enabled = Bind(SecCraft, "Plant every tree", false,
                "Every vanilla tree can be planted with the cultivator, in any biome. The saplings the " +
                "game has stay, and the trees it never gave a sapling, like the frost fir and the " +
                "swamp tree, get one, paid for with the seed their own tree drops. Tree saplings also " +
                "grow in any biome, the cold and the heat included. Crops grow in any biome does the " +
                "same for crops.");
        }

        /// <summary>
        /// Binds the collector entries, then the hidden-piece and building-plan entries. The three
        /// collectors each get an on switch and a minutes value. They share one capacity and one
        /// chest-filling switch.
        /// </summary>
        private void BindPackCollectors()
        {
            // Turning this off removes the piece from the build menu and stops collectors already
            // built, but leaves them standing.
            Content.Collectors.TarOn = Bind(SecCraft, "Tar collector", false,
                "The Tar collector in the hammer, in the crafting tab, for 10 wood and 2 iron at a " +
                "forge. Build it within 10 metres of a tar pit in the Plains and it slowly fills with tar " +
                "by itself, even while nobody is near. Press E on it to take what it holds. It stops if " +
                "the tar pit is gone. Off takes it out of the build menu, and ones already built stop " +
                "collecting. This is a server setting.");
            Content.Collectors.FeatherOn = Bind(SecCraft, "Feather collector", false,
                "The Feather collector in the hammer, in the crafting tab, for 6 wood and 2 feathers at " +
                "a workbench. Build it on a living tree in the Meadows, the Black Forest or the Plains " +
                "and birds slowly leave feathers in it, even while nobody is near. Nothing comes while " +
                "it rains, and if the tree is cut down it stops. With Seasons on, birds bring more in " +
                "spring and fewer in autumn and winter. Press E on it to take what it holds. Off takes " +
                "it out of the build menu, and ones already built stop collecting. This is a server " +
                "setting.");
            Content.Collectors.GuckOn = Bind(SecCraft, "Guck collector", false,
                "The Guck collector in the hammer, in the crafting tab, for 4 ancient bark and 1 iron at " +
                "a forge. Build it in the Swamp within 12 metres of a guck sack hanging on a tree and it " +
                "slowly drips full of guck, even while nobody is near. Burst the sack and it stops. Press " +
                "E on it to take what it holds. Off takes it out of the build menu, and ones already built " +
                "stop collecting. This is a server setting.");
            // Range arguments are default 30, minimum 0.5 and maximum 1440 game minutes, and 1440
            // minutes is 24 hours. With the default capacity of 10, an untouched tar collector
            // fills after 10 × 30 = 300 game minutes.
            Content.Collectors.TarMinutes = Range(SecCraft, "Tar collector minutes", 30f, 0.5f, 1440f,
                "How many minutes of game time the Tar collector takes to gather one tar. This is a " +
                "server setting.");
            // The default is 20 minutes per feather, and the season then scales it. With the
            // default capacity of 10, a full collector takes 200 game minutes before any seasonal
            // change.
            Content.Collectors.FeatherMinutes = Range(SecCraft, "Feather collector minutes", 20f, 0.5f, 1440f,
                "How many minutes of game time the Feather collector takes to gather one feather, before " +
                "the season changes it. This is a server setting.");
            // Same bounds as the tar timer, with its own default of 30. Changing one collector's
            // minutes never changes another's.
            Content.Collectors.GuckMinutes = Range(SecCraft, "Guck collector minutes", 30f, 0.5f, 1440f,
                "How many minutes of game time the Guck collector takes to gather one guck. This is a " +
                "server setting.");
            // An integer range from 1 to 100 shared by all three collectors, so there is no
            // per-collector capacity. The minimum of 1 means a collector always holds at least one
            // item before it waits.
            Content.Collectors.Capacity = Range(SecCraft, "Collector capacity", 10, 1, 100,
                "How much a Tar, Feather or Guck collector holds before it is full and waits for you to " +
                "empty it. This is a server setting.");
            // Chests within 2.5 metres are filled first, and the collector's own store fills only
            // when all of them are full. Open chests and private chests are skipped, so with only
            // such chests nearby, the collector keeps its items itself.
            Content.Collectors.FillChests = Bind(SecCraft, "Collectors fill a chest beside them", false,
                "A Tar, Feather or Guck collector puts what it gathers straight into a chest within " +
                "2.5 metres of it, as long as nobody has that chest open and it has room. Only when " +
                "every chest beside it is full does the collector fill up and wait. Private chests are " +
                "left alone. This is a server setting.");
            // Gates the extra hammer pieces. Pieces already built stay standing when it is turned
            // off, so switching it back on does not rebuild or replace anything.
            Content.HiddenPieces.MoreOn = Bind(SecBuild, "More hidden game pieces", false,
                "About forty more of the game's own pieces that you normally only find out in the " +
                "world, now in the hammer: Dvergr tables, chairs, stools, beds, shelves, banners, " +
                "curtains, lanterns, a torch stand, poles, beams and stake walls at the black forge, " +
                "Fuling roofs, fences, poles, stairs, walls, banners and beds at the workbench, a " +
                "wooden ledge, Ashlands stone walls, floors and stairs and the curved black marble " +
                "stairs at the stonecutter. Pieces the game already lets you build are never touched. " +
                "Taking one down with the hammer gives back what it cost, and one you built never " +
                "drops anything more. Off takes them out of the build menu. Pieces already built stay " +
                "standing. This is a server setting.");
            // Entries are split on semicolons, and each one is a prefab, a colon and a cost. For
            // example, "goblin_fence: Wood 4" with no "at" part is built at the workbench, and
            // "goblin_banner: off" removes that piece. An empty string leaves both built-in lists
            // unchanged.
            Content.HiddenPieces.PieceList = Bind(SecBuild, "Extra piece list", "",
                "Your own changes to the extra pieces, for Dvergr and marble pieces and More hidden " +
                "game pieces. Split entries with ; and write each as the prefab name, a colon, then " +
                "the cost, like goblin_fence: Wood 4, BoneFragments 2 at piece_workbench. The station " +
                "after at is optional and is the workbench if left out. A prefab that is not on either " +
                "list is added too, if it is a real building piece that drops no loot. Write off " +
                "instead of a cost to take a piece out, like goblin_banner: off. Empty keeps the lists " +
                "as they are. This is a server setting.");
            // A gate for the extra pieces, and also the precondition for HiddenPlans below. With
            // this off, the plans entry has nothing to sell.
            Content.HiddenPieces.NeedFinding = Bind(SecBuild, "Hidden game pieces need finding first", false,
                "The extra pieces from Dvergr and marble pieces and More hidden game pieces only show " +
                "in your hammer once you have found where they come from. Stand within 30 metres of a " +
                "Fuling village or Fuling tower in the Plains and every Fuling piece unlocks. Any " +
                "Dvergr building in the Mistlands or the Ashlands unlocks every Dvergr piece, doors " +
                "too. Black marble ruins in the Mistlands unlock the black marble, and the old stone " +
                "ruins of the Ashlands unlock the grausten pieces. The wooden ledge needs no finding. " +
                "A piece from Extra piece list that fits none of these unlocks when you stand near " +
                "one. Each character remembers what it has found. Off shows them all as soon as you " +
                "have the materials. This is a server setting.");
            // Each plan is gated by a boss kill and priced in coins: Fuling 300, black marble 400,
            // Dvergr 500 and Ashlands stone 600. Each character can buy each plan once, and plans
            // for pieces the character has already found are not offered.
            Content.HiddenPlans.Enabled = Bind(SecBuild, "Haldor sells building plans", false,
                "While Hidden game pieces need finding first is on, Haldor sells building plans, so " +
                "you do not have to clear village after village. Fuling plans cost 300 coins once " +
                "Moder is dead, black marble plans 400 and Dvergr plans 500 once Yagluth is dead, and " +
                "Ashlands stone plans 600 once the Queen is dead. A plan unlocks every piece of its " +
                "kind for the character that buys it, the same as finding them, and he sells each one " +
                "once to each character. Plans you already found the pieces for are not offered. Off: " +
                "Haldor sells only his own goods. This is a server setting.");
        }

        /// <summary>
        /// Binds the training yard, the fishing entries, spearfishing and ground effects.
        /// Fishing.Enabled is the master switch for most of the fishing entries after it.
        /// TapToReel, SteerAssist and JournalKey are bound through Cfg.Bind as each player's own
        /// choices.
        /// </summary>
        private void BindPackSkills()
        {
            // An integer range from 0 to 100 that holds a skill level, not a percentage of
            // progress. 0 means off. With 30, hits on the dummy teach only until the skill reaches
            // 30.
            Content.TrainingYard.SkillCap = Range("4 - Combat", "Training yard skill cap", 0, 0, 100,
                "Turns the training dummy and the archery target into a real training yard, up to this " +
                "skill level. Hits on them teach faster, a counter above the dummy shows your damage " +
                "per second, and you get a summary when you stop. Past the cap they teach nothing, and " +
                "they teach nothing while you stand idle, so no farming them overnight. Swing after " +
                "swing wears you out and teaches less, so rest now and then. Blocking the dummy teaches " +
                "blocking, and warrior companions spar with it, up to the same " +
                "share of their top level. 0 is off. This is a server setting.");
            // The minimum is 1, so this can speed skills up but never slow them. A value of 3
            // triples the pace, and it only matters while SkillCap is above 0.
            Content.TrainingYard.XpMultiplier = Range("4 - Combat", "Training yard XP multiplier", 1f, 1f, 5f,
                "How much faster skills rise at the training yard while it is on. 1 is the normal pace, 3 " +
                "is three times as fast. Needs Training yard skill cap. This is a server setting.");
            // The master switch for Difficulty, Rewards, JournalKey, DerbyEvery, TapToReel,
            // SteerAssist and Recipes. Each of those says in its text that it needs this one.
            // Spearfishing does not.
            Content.Fishing.Enabled = Bind("6 - World", "Fishing minigame", false,
                "A real fight after the bite. Answer the bite in time, then hold block to reel and let " +
                "go to give line, keep the line in the gold zone, steer against runs with A and D and " +
                "let go when the fish jumps. Too tight and the line snaps, too slack and the fish " +
                "throws the hook. Your Fishing skill widens the zone. Adds new fish in every biome with " +
                "sizes and records, legendary fish, fishing spots with ripples and gulls, a fish " +
                "journal, fish food, bait from your catches and a trophy plaque. With Living Water on " +
                "it also brings deep sea fish, nets and trawls for ships, crab pots and bottles with " +
                "wrecks in them. The rod can be made and upgraded at the workbench, legendary fish " +
                "fight in three rounds, a small fish can stay on the hook as live bait, with Seasons on " +
                "some fish only bite in their season, and fishing close to friends can bring up a " +
                "shoal. Off is the game's own fishing. This is a server setting.");
            // Choice defaults to "Relaxed", the first and easiest option. The three strings are
            // matched as written, so renaming one means changing the array, the default and the
            // text together.
            Content.Fishing.Difficulty = Choice("6 - World", "Fishing difficulty", "Relaxed",
                new[] { "Relaxed", "Normal", "Hard" },
                "How hard the fish fight in the fishing minigame. Relaxed has a wide gold zone, a slow " +
                "line, gentle runs and jumps, one free save a fight when the line would snap or the " +
                "fish would throw the hook, and a common fish comes in within about 5 to 10 seconds; " +
                "rare and legendary fish still put up a long fight. Normal is a narrower zone and " +
                "longer fights, Hard pulls harder with a narrow zone and no second chances. Keeping the " +
                "needle in the gold reels faster and tires the fish quicker on every setting. Needs " +
                "Fishing minigame on. This is a server setting.");
            // Only a switch, with no range. Every bonus the description lists comes on together,
            // and none can be picked on its own here.
            Content.Fishing.Rewards = Bind("6 - World", "Fishing rewards", false,
                "Makes fishing pay a bit more. A small common fish sometimes comes up two at once, " +
                "more often with Fishing skill and a better rod. Your Fishing skill rises faster from " +
                "fights. A perfect or quick catch can bring up something with it: bait, a coin pouch, " +
                "amber, an amber pearl, a ruby, chitin or a message in a bottle at sea, picked by the " +
                "biome. The fish journal gives a small gift the first time you find 3, 6, 10, 15 and 20 " +
                "kinds and your first legendary: bait, legend lures, the makings of a trophy plaque. " +
                "Rarer fish sell to Haldor for a little more, live bait and shoals bring up rare fish a " +
                "bit more often, sunken chests come up a little more, the derby pays more and gives " +
                "everyone on the board a few coins, and a legendary catch is told to everyone on the " +
                "server. None of it outclasses the gear of the biome you fish in. Needs Fishing " +
                "minigame on. This is a server setting.");
            // Bound through Cfg.Bind with KeyCode.None, so no key is assigned by default. Until a
            // player picks one, the journal opens only from a plaque or the Saga Book.
            Content.Fishing.JournalKey = Cfg.Bind("6 - World", "Fish journal key",
                new KeyboardShortcut(KeyCode.None),
                "Press it to open your fish journal: every fish, how many you caught and your biggest. " +
                "It also opens from a fish trophy plaque and sits in the Saga Book. Only works when " +
                "Fishing minigame is on.");
            // An integer range from 0 to 30 in-game days, and 0 means off. With 7, a derby runs
            // every seventh day. The coin prizes of 150, 75 and 40 are fixed in the description
            // and have no entry of their own.
            Content.Fishing.DerbyEvery = Range("6 - World", "Fishing derby every", 0, 0, 30,
                "Every this many in-game days the server holds a fishing derby from morning to sundown. " +
                "Each fish scores against the biggest of its own kind, so a fat perch can beat a small " +
                "tuna. Everyone sees who leads, and at sundown the top three get 150, 75 and 40 coins. " +
                "0 is off. Needs Fishing minigame on. This is a server setting.");
            // Bound through Cfg.Bind as a plain bool, so it stays each player's own setting, even
            // though the entries around it in the same section are server settings.
            Content.Fishing.TapToReel = Cfg.Bind("6 - World", "Fishing tap to reel", false,
                "Tap block once to start reeling and tap it again to stop, so you never hold the " +
                "button through a fight. Answering the bite is still one tap. Needs Fishing minigame " +
                "on. This is your own setting, the server never changes it.");
            // Another per-player bool bound through Cfg.Bind. It changes only the input side of
            // the fight, not the difficulty the server chose.
            Content.Fishing.SteerAssist = Cfg.Bind("6 - World", "Fishing steer assist", false,
                "Leans the rod against every run for you and lets the line go while a fish is in the " +
                "air, so the fight is only about keeping the needle in the gold. Made for hands that " +
                "can't do it all at once. Needs Fishing minigame on. This is your own setting, the " +
                "server never changes it.");
            // The recipe switch is separate from Rewards. One dish, the swordfish steaks, also
            // needs Living Water on.
            Content.Fishing.Recipes = Bind("6 - World", "Fish recipes", false,
                "Thirteen dishes for the new fish, at least one for every biome and the sea. They cook " +
                "at the cauldron, the cooking station and the oven, each at the station level of its " +
                "biome, with that biome's own vegetables and mushrooms. Grilled brook trout on the " +
                "cooking station, bog eel broth, ice char chowder, sunscale barley bake, glowgill in " +
                "sap glaze, cinder eel pie from the oven, frost cod chowder and more. A legendary fish " +
                "cuts into four fillets for two feasts that feed the whole table. Each dish sits next " +
                "to the game's own food of its biome and never beats the best of it, it just leans its " +
                "own way. Swordfish steaks need Living Water. Needs Fishing minigame on. This is a " +
                "server setting.");
            // Unlike the other fishing entries, its description names no dependency on the fishing
            // minigame, so it can be on with that switch off.
            Content.Spearfishing.Enabled = Bind("6 - World", "Spearfishing", false,
                "Throw a spear or a harpoon, or shoot an arrow or a bolt, at a fish in the water to " +
                "catch it. The fish goes into your bag, or lands at your feet when the bag is full. A " +
                "catch raises your Fishing skill and the skill of the weapon. The higher your Fishing, " +
                "the wider your strike and the surer your catch, and bigger fish slip away more often. " +
                "This is a server setting.");
            // A float range from 0 to 3, default 0, which is off. 1 gives the modest strength and
            // 3 is three times that. Path speed multiplier still sets paved-road speed whenever it
            // is above 1.
            Content.GroundEffects.Strength = Range(SecPlayer, "Ground effects", 0f, 0f, 3f,
                "The ground under your feet changes how you move. Paved roads and dirt paths are fast, " +
                "easy on stamina and let you carry more, and carts roll lighter on them. Stone and wood " +
                "floors are a little quicker. Snow, deep snow and swamp mud slow you, cut your jump and " +
                "tire you, and ash wears you down. Fields you have tilled are soft going. Rain turns " +
                "dirt and fields to mud, and with Seasons change the weather on, winter grass counts as " +
                "snow. 1 gives modest effects, 2 twice as strong. 0 is off. Path speed multiplier still " +
                "sets the speed on paved road when it is above 1. This is a server setting.");
        }

        /// <summary>
        /// Binds the save, fire, snow, gear-stand and trophy entries. The snow entry is the only
        /// one bound with an explicit ConfigDescription, and it lives in the "1 - Quality of Life"
        /// section.
        /// </summary>
        private void BindPackHearth()
        {
            // Only the host or server writes saves, so the entry takes effect only there. The
            // description says the saved file is identical either way, so turning it on or off
            // does not change world data.
            Content.HearthSave.Smooth = Bind("6 - World", "Smooth world saves", false,
                "Makes the hitch when the world saves shorter on big worlds. The game only writes the " +
                "parts of the world that changed since the last save, but it still copies the extra " +
                "data of every object in the world before it starts. On, only the objects that are " +
                "about to be written are copied, so the file on disk is exactly the same and the game " +
                "is held still for less time. Pairs well with a lower World save interval minutes. " +
                "Turn on Detailed log to see how long each save held the game. Only the host or server " +
                "saves, so this is a server setting.");
            // Fuel per piece is 2 for fine wood, core wood, elder bark and coal, and 3 for
            // yggdrasil wood and blackwood. So 5 fine wood add 10 fuel and 4 blackwood add 12.
            // Pressing use still adds only plain wood.
            Content.HearthFires.AnyWood = Bind(SecCraft, "Fires burn any wood", false,
                "Fires that take wood also take fine wood, core wood, elder bark, yggdrasil wood, " +
                "blackwood and coal from your hotbar, and the better wood lasts longer: two pieces of " +
                "fuel for fine wood, core wood, elder bark and coal, three for yggdrasil wood and " +
                "blackwood. Pressing use still only adds plain wood, so you never burn good wood by " +
                "accident. Off, fires take plain wood only, as the game does. This is a server setting.");
            // Affects only fires players built and excludes switchable fires. Ashlands fires light
            // themselves, so in that biome the entry has no visible effect.
            Content.HearthFires.NeedLighting = Bind(SecCraft, "Fires need lighting", false,
                "A fire you build, or one that has burnt out, stays cold until you light it, even with " +
                "wood in it. Put fuel in, then press use with a torch in your hand, with another fire " +
                "burning close by, or with a flint in your bag, which it uses up. Builder companions " +
                "light the fires they feed. Fires in the Ashlands light themselves. Only fires players " +
                "built are touched, and fires you can switch on and off work as always. Off, fuel " +
                "burns the moment it goes in, as the game does. This is a server setting.");
            // When candles fill from chests, this depends on the separate station chest setting
            // named in the text. This entry alone only lets them take fuel again.
            Content.HearthFires.RefillCandles = Bind(SecCraft, "Refill candles", false,
                "Candles you built take fuel again after they burn down, the same as a torch, so you " +
                "no longer have to break and rebuild them. With Stations use nearby chests on for " +
                "fires, they fill from your chests too. Off, a burnt out candle stays out, as the " +
                "game does. This is a server setting.");
            // BepInEx's AcceptableValueList limits the value to the four listed strings, and the
            // default "Preset" is one of them. The entry is bound through Cfg.Bind, not the Bind
            // helper, so it stays a local display choice.
            Content.HearthSnow.Snow = Cfg.Bind("1 - Quality of Life", "Lighter graphics snow", "Preset",
                new ConfigDescription(
                    "How many flakes a snowstorm draws, for machines that slow down in the mountains. " +
                    "Preset follows Lighter graphics and only thins the snow on Low end. Keep leaves " +
                    "snowstorms as the game has them. Less draws half the flakes. Least draws a fifth. " +
                    "The storm, the cold and what you can see through it do not change, only how many " +
                    "flakes are drawn on your screen. It is yours alone: it is never sent to anyone and " +
                    "no server can set it.",
                    new AcceptableValueList<string>("Preset", "Keep", "Less", "Least")));
            // Works on armour stands and on item stands or weapon racks. The description requires
            // the swap to refuse to start when the bag has no room, and to drop anything that
            // still does not fit at the player's feet.
            Content.HearthStands.Swap = Bind(SecBuild, "Swap gear with stands", false,
                "Point at an armour stand and press Stand swap key to trade the helmet, chest, legs " +
                "and cape you wear for what the stand holds, all in one go, and wear what you took. " +
                "Point at an item stand or weapon rack to trade what is in your hand for the weapon, " +
                "shield, tool or torch on it. An empty stand takes your gear and a stand with gear " +
                "fills empty hands. Nothing is ever lost: if your bag has no room the swap does not " +
                "start, and if something still does not fit it lands at your feet. Rarity, " +
                "enchantments and quality stay on every piece. With Item stands take any item on, racks " +
                "hold any hand item. Stands inside a ward follow the ward. This is a server setting.");
            // The KeyboardShortcut has only the main key T and no modifier. It works only while
            // Swap is on.
            Content.HearthStands.SwapKey = Cfg.Bind(SecBuild, "Stand swap key",
                new KeyboardShortcut(KeyCode.T),
                "Press it while you point at an armour stand, item stand or weapon rack to swap your " +
                "gear with it. Only works when Swap gear with stands is on. Empty turns the key off.");
            // Turning this off takes the three pieces out of the build menu, and ones already
            // built keep working. The costs in the text are part of the description only and have
            // no entries here.
            Content.TrophyDisplays.Enabled = Bind(SecBuild, "Trophy displays", false,
                "Three trophy pieces in the hammer, in the furniture tab, built at a workbench: a " +
                "Trophy plaque for a wall (6 wood, 2 bronze nails), a Trophy pedestal of stone with a " +
                "glowing rune band (12 stone, 4 iron nails, 1 surtling core) and a Trophy rack, a long " +
                "wall shelf that holds four trophies (10 fine wood, 4 bronze nails). They take " +
                "trophies and nothing else, like an item stand. A nameplate on each shows the " +
                "creature's name, who put the trophy up and on which day. Forsaken powers from " +
                "trophies on item stands works with them too. Off takes them out of the build menu, " +
                "and ones already built keep working. This is a server setting.");
        }

        /// <summary>
        /// Binds the chest and door access-mode entries and the map privacy switch. Enabled is the
        /// master switch that DefaultMode, ApplyExisting, CartsAndShips and Key each depend on, per
        /// their descriptions.
        /// </summary>
        private void BindPackAccess()
        {
            // The master switch for access modes. Admins, personal chests and the Party and Guild
            // groups follow the rules spelled out in the text, where Party and Guild depend on the
            // Parties and Guilds settings.
            Content.PieceAccess.Enabled = Bind(SecBuild, "Access modes", false,
                "Every chest and door a player builds gets an access mode its builder picks: Private " +
                "for the builder alone, Party, Guild, Party and guild, or Public for everyone. The " +
                "builder looks at it and presses Access key to change it, and anyone looking at it " +
                "sees the mode and who built it. Nobody else can open it, take from it, stack into " +
                "it, swing the door or take the piece down, and the server checks every request as " +
                "well. A Public piece opens for all, but only its builder takes it down. Admins can " +
                "always open and change any of them. Companions and stations only use chests their " +
                "owner may open, and auto doors, double doors and pressure plates never open a door " +
                "for someone who may not use it. Personal chests keep the game's own rule. Party goes " +
                "by Parties and Guild by Guilds. Off is the game's own way. This is a server setting.");
            // Five options, with "Private" as the default and the first entry. Access key steps
            // through the modes in this same order and then wraps round to the start.
            Content.PieceAccess.DefaultMode = Choice(SecBuild, "Default access", "Private",
                new[] { "Private", "Party", "Guild", "Party and guild", "Public" },
                "The access mode a chest or door gets when it is built while Access modes is on: " +
                "Private, Party, Guild, Party and guild or Public. Its builder can change it any time " +
                "with Access key. This is a server setting.");
            // Off, pieces built before Access modes stay open to everyone until their builder
            // picks a mode. On, they follow Default access like new pieces.
            Content.PieceAccess.ApplyExisting = Bind(SecBuild, "Apply access to existing pieces", false,
                "Chests and doors built before Access modes was on follow Default access too. Off, " +
                "they stay open to everyone as before, until their builder picks a mode with Access " +
                "key. Needs Access modes. This is a server setting.");
            // Extends access modes to carts and ship storage. It has no effect while Enabled is
            // false.
            Content.PieceAccess.CartsAndShips = Bind(SecBuild, "Access on carts and ships", false,
                "Carts and the storage on ships get an access mode too, the same as chests, so only " +
                "the players it allows can open them or take them down. Off, anyone can open them, the " +
                "game's own way. Needs Access modes. This is a server setting.");
            // The KeyboardShortcut has K as the main key and LeftAlt as the modifier. Per the
            // text, holding Left Shift as well on a door toggles a hand-only lock instead of
            // changing the mode.
            Content.PieceAccess.Key = Cfg.Bind(SecBuild, "Access key",
                new KeyboardShortcut(KeyCode.K, KeyCode.LeftAlt),
                "Look at a chest or door you built and press it to change who may use it: Private, " +
                "Party, Guild, Party and guild, Public, then round again. Admins can change any chest " +
                "or door. Hold Left Shift as you press it on a door to lock that door so it only " +
                "opens by hand: it never opens as you walk up, pressure plates leave it and companions " +
                "leave it shut, which keeps tames in their pen. Do the same again to unlock it. Only " +
                "works when Access modes is on. Empty turns the key off.");
            // Independent of the access-mode switches. It keeps player hiding, and Force map
            // visibility then shows each player only to their own party and guild.
            Content.MapPrivacy.Enabled = Bind("6 - World", "Map shows only group members", false,
                "Players see each other on the map only when they share a party or a guild. Admins " +
                "still see everyone. Visible on map still counts, so a player who hides stays hidden " +
                "from everyone, and Force map visibility shows each player to their own party and " +
                "guild only. This is a server setting.");
        }
    }
}
