/*
 * Creates the add-on's configuration entries, one private method per feature pack, and stores each
 * returned entry on a member of a Content class, or on GameGuard, where the feature code reads it.
 * Each pack binds its master switch first, mostly under "0 - Features", then the values that tune
 * it under "6 - World", "4 - Combat", SecBuild or the crafting section. Three helpers do the
 * binding: Bind takes a section, key, default and text; Range adds a lower and upper limit after
 * the default; Choice adds a fixed list of allowed strings. Two entries call Cfg.Bind directly.
 * The methods share nothing but those target members and never read one another's entries.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;
using CysaRa.Content;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Binds the Hallow Hunt switch and every tuning value for the Hallow King fight. Each
        /// tuning value's text names the switch it depends on. These dependencies are only written
        /// into the descriptions; nothing in this method ties one entry to another.
        /// </summary>
        private void BindPackHallow()
        {
            // The master switch starts off, so a fresh install adds nothing Halloween-related
            // until it is turned on. It sits under "0 - Features" with the other pack switches,
            // while its numbers go under "6 - World".
            Content.HallowSettings.Enabled = Bind("0 - Features", "Hallow Hunt", false,
                "Adds the Hallow Hunt for Halloween, in the Black Forest once this world has beaten Eikthyr. The Hallow King, a huge tree with a jack-o'-lantern head in blue fire, a rusted scythe and a spiked mace, comes when you lay a Lost Head on a Hallow Shrine at night. Greydwarfs killed at night in the Black Forest drop the Hallow pumpkins you need for the head and the shrine. Build the shrine with the hammer, and make the Hallow Crown and the Rusted Scythe from the embers the King drops. Admins can call him with cysara hallow king. Off stops anything new, and what you already have stays yours. This is a server setting.");
            // Float literals make this a float setting. The default of 4000 has to lie inside the
            // limits 10 to 100000, and here it does.
            Content.HallowSettings.KingHealth = Range("6 - World", "Hallow King health", 4000f, 10f,
                100000f, "How much health the Hallow King has, for one player. The Elder has 2500 and Mosskin 5000, so the 4000 he starts at keeps him at the Elder's tier. Boss scaling adds to it for every extra player nearby. Needs Hallow Hunt on. This is a server setting.");
            // This single number sets the scythe swing. The description says the mace slam lands a
            // little harder, which means the slam's damage is worked out from this value rather
            // than bound on its own.
            Content.HallowSettings.KingDamage = Range("6 - World", "Hallow King damage", 70f, 1f,
                2000f, "How hard one swing of the Hallow King's scythe lands, before your armour. His mace slam lands a little harder. 70 is a bit over a troll's blow, so bronze or troll leather and a shield up are what he expects. Needs Hallow Hunt on. This is a server setting.");
            // A multiplier on the King's scale, limited to 0.5 to 3. The default of 1.2 is the
            // "fifth taller" that the description mentions.
            Content.HallowSettings.KingSize = Range("6 - World", "Hallow King size", 1.2f, 0.5f, 3f,
                "Scales the Hallow King, his scythe and his reach with him. 1 is the Elder's own height, the body he is built on, and he starts a fifth taller than that. Needs Hallow Hunt on. This is a server setting.");
            // The default, "Fire", has to be one of the strings in the option list. The list
            // begins with "None" so the weakness can be left out entirely.
            Content.HallowSettings.KingWeakTo = Choice("6 - World", "Hallow King weak to", "Fire",
                new[] { "None", "Fire", "Frost", "Lightning", "Poison", "Spirit", "Blunt", "Slash", "Pierce", "Chop", "Pickaxe" },
                "Which kind of damage bites deeper into the Hallow King. He is old dry wood, and fire takes him fast. None leaves him evenly armoured against everything. Needs Hallow Hunt on. This is a server setting.");
            // Uses the same eleven options as the weakness, in the same order. The description
            // settles the case where both are set to the same kind: the weakness wins.
            Content.HallowSettings.KingResists = Choice("6 - World", "Hallow King shrugs off", "Pierce",
                new[] { "None", "Fire", "Frost", "Lightning", "Poison", "Spirit", "Blunt", "Slash", "Pierce", "Chop", "Pickaxe" },
                "Which kind of damage barely troubles him. Arrows and spears go through his hollow body and out the other side. Set it to the same kind as Hallow King weak to and the weakness wins. Needs Hallow Hunt on. This is a server setting.");
            // Starts off, so by default the King fights as one head from full health to death. The
            // two thresholds below have an effect only when this is on.
            Content.HallowSettings.KingStages = Bind("6 - World", "Hallow King stages", false,
                "As the Hallow King loses health he grows more heads: a second one at the second stage and five in all at the third, each burning blue, and his scythe lands harder each time. Off, he keeps one head to the end. Needs Hallow Hunt on. This is a server setting.");
            // Int literals make this an integer percentage from 5 to 95. At the default of 65, the
            // second head appears once the King's health falls to 65 percent.
            Content.HallowSettings.KingSecondStage = Range("6 - World", "Hallow King second stage health", 65, 5,
                95, "The health, in percent, at which the Hallow King grows his second head. Needs Hallow King stages on. This is a server setting.");
            // Accepts the same 5 to 95 range as the second stage, independently of it. The
            // ordering rule in the description, never above the second stage, is not applied by
            // this binding. With the defaults, the order of change is 65 percent and then 30
            // percent.
            Content.HallowSettings.KingThirdStage = Range("6 - World", "Hallow King third stage health", 30, 5,
                95, "The health, in percent, at which the Hallow King grows all five heads. Never above the second stage. Needs Hallow King stages on. This is a server setting.");
            Content.HallowSettings.KingRoots = Bind("6 - World", "Hallow King roots", false,
                "The Hallow King calls roots up under whoever he is hunting, the way the Elder does, and sends vines through the ground at anyone who keeps their distance. Needs Hallow Hunt on. This is a server setting.");
            Content.HallowSettings.KingMinions = Bind("6 - World", "Hallow King minions", false,
                "From his second stage the Hallow King calls skeletons and greydwarfs with pumpkin heads out of the ground, a few more for every extra player nearby. They crumble when he falls or leaves. Needs Hallow Hunt and Hallow King stages on. This is a server setting.");
            // An integer cap from 1 to 30 on minions standing at once. The Hallow night entry's
            // description reuses this cap for the per-player count of risen dead, so changing it
            // affects both features.
            Content.HallowSettings.KingMinionLimit = Range("6 - World", "Hallow King minion limit", 6, 1, 30,
                "The most of his own minions the Hallow King can have standing at once. He calls more as they fall. Needs Hallow King minions on. This is a server setting.");
            // This switch belongs to HallowNight rather than HallowSettings, yet its description
            // still requires Hallow Hunt to be on. The night event therefore depends on the main
            // hunt switch as well as its own.
            Content.HallowNight.Enabled = Bind("0 - Features", "Hallow night", false,
                "On Halloween, 31 October and 1 November by the server's clock, the Hallow King and his dead come out on their own. At dusk skeletons and greydwarfs with pumpkin heads rise around every player, never more than the Hallow King minion limit each, and once a night the King rises at a Hallow Shrine near you, or 80 to 160 m away, and walks to you with his boss bar. One King at a time, and after he falls or walks off he comes again the next night, never inside a ward and never in a world's first 3 days. The dead crumble at dawn. Admins can start it with cysara hallow night. Needs Hallow Hunt on. This is a server setting.");
            // Lifts only the date restriction. The night event's other conditions, such as the
            // ward rule and the world's first three days, are not touched by it.
            Content.HallowNight.Always = Bind("6 - World", "Hallow night always", false,
                "Lets Hallow night run on any date, not just 31 October and 1 November. Handy for admins to try it out. Needs Hallow night on. This is a server setting.");
            // A float percentage from 0 to 100. Worked example: a Lost Head and a Shrine need 3
            // pumpkins each, so 6 in total, and at the default of 30 percent that takes on average
            // 6 / 0.3 = 20 night kills, which matches the "about twenty" in the text.
            Content.HallowSettings.PumpkinChance = Range("6 - World", "Hallow pumpkin chance", 30f, 0f,
                100f, "The chance, in percent, that a Greydwarf killed at night in the Black Forest drops a Hallow pumpkin. A Lost Head and a Hallow Shrine take 3 each, so at 30 about twenty kills bring the first King. 0 means none drop. Needs Hallow Hunt on. This is a server setting.");
        }

        /// <summary>
        /// Binds the master switch for the rune emitters, plus one combat option for whether their
        /// flame burns buildings.
        /// </summary>
        private void BindPackRuneEmit()
        {
            // Off hides the recipes and makes fitted devices do nothing, but it leaves them on
            // ships. Turning it off is therefore not a removal: turning it back on brings fitted
            // devices back into use.
            Content.RuneEmit.Enabled = Bind("0 - Features", "Rune emitters", false,
                "Adds the Dvergr mouths and the light beam. The mouths are made at a level 2 forge once Bonemass is dead, the beam at a level 3 forge once Moder is dead. Eldmunnr breathes a short calm cone of fire that burns foes, Hrimmunnr a cone of frost that slows them, Gneistmunnr throws an arc of lightning ahead, and Ljosgeisli shines a bright beam that only hurts things of the dark like skeletons and ghosts, the undead most. Fit them on a ship's helm like the Vatnsmunnr, the bow on a karve or the bow and sides on a longship, and press the Rune spray key while you steer to fire them for four seconds: a mouth burns 4 units a second and the beam 3 from the battery in the power socket. Glued to a contraption as part pieces they run while it runs. A Spegill mirror piece turns the beam and the lightning the way it faces, up to two mirrors in a row. A bellows on the same contraption makes the fire reach further, a running water mouth makes the frost bite harder and turns the fire to steam. Players, tames and village folk are never hurt. Needs Dvergr rune devices and Device batteries on. Off hides the recipes and the mouths do nothing, but fitted ones stay on the ship. This is a server setting.");
            // Placed under "4 - Combat" rather than "6 - World". Default off means the fire cone
            // harms creatures only.
            Content.RuneEmit.Burns = Bind("4 - Combat", "Rune flame burns buildings", false,
                "On, the Eldmunnr fire also scorches wooden buildings standing in its cone, like any fire. Off, buildings take no harm from it. Needs Rune emitters on. This is a server setting.");
        }

        /// <summary>
        /// Binds the Autobuild switch, the two contraption limits that apply while it is on, and
        /// the key that opens the schematics.
        /// </summary>
        private void BindPackAutobuild()
        {
            // The description gives 32 parts as the limit with Autobuild off. That means the part
            // limit entry below takes effect only while this switch is on.
            Content.Autobuild.Enabled = Bind("0 - Features", "Autobuild", false,
                "Adds Autobuild, the Zelda way to build a contraption again from a saved plan. Press the Autobuild key to open your schematics. Look at a contraption and press Save current to keep it, and you get a Construct scroll for it that you can give to a friend, who reads it to add it to their own list. Pick Build and a ghost copy follows where you look, green where it fits and red where it would go into the ground or into another piece. Left click builds it and pays the materials from your bag and, with Craft from nearby chests on, from the chests around you. Right click cancels, the mouse wheel turns it and the alternate place key with the wheel raises it. Rename and Delete tidy the list. Schematics are kept on your character, so they stay through a reinstall. It also lifts the contraption limits to Contraption part limit parts within 32 m, joins planks that touch into fewer colliders so big builds stay smooth, and Running contraptions per player caps how many run at once. Typing contraption save, spawn and list in the console still works. Needs Contraptions on. This is a server setting.");
            // Uses the SecBuild constant for its section instead of a literal string, so all of
            // this pack's tuning entries share whatever section that constant names. The range is
            // 16 to 128, with 64 as the default.
            Content.Autobuild.PartLimitSetting = Range(SecBuild, "Contraption part limit", 64, 16, 128,
                "How many parts one contraption can hold while Autobuild is on, from 16 to 128. 64 is the Zelda feel. More parts cost the player who drives it a little more frame time. With Autobuild off a contraption holds 32 parts, as before. This is a server setting.");
            // An integer cap from 1 to 10 on contraptions running at once per builder. The
            // description says that starting one over the cap is refused with a message, not
            // queued.
            Content.Autobuild.RunningCap = Range(SecBuild, "Running contraptions per player", 3, 1, 10,
                "How many contraptions built by one player can run at the same time while Autobuild is on. Starting one more tells them to stop one first. This is a server setting.");
            // Calls Cfg.Bind directly with KeyboardShortcut.Empty, which is BepInEx's no-key
            // value, so there is no key bound until the player picks one. It also bypasses the
            // Bind helper, and its description does not call it a server setting.
            Content.Autobuild.Key = Cfg.Bind(SecBuild, "Autobuild key", KeyboardShortcut.Empty,
                "Press it to open your Autobuild schematics, and again to close them. Needs Autobuild on. Empty turns the key off.");
        }

        /// <summary>
        /// Calls BindQolAdmin first, then binds the World tools switch and the runaway-object watch
        /// with its threshold.
        /// </summary>
        private void BindPackWorldTools()
        {
            BindQolAdmin();

            // Starts off. Its description says world-changing commands show a preview and need a
            // separate confirm command, and that a backup save is made first.
            Content.WorldTools.Enabled = Bind("6 - World", "World tools", false,
                "Gives admins tools to repair the world from the F5 console and the World tools buttons in F9. cysara world count shows what is around you, find lists where a thing is, remove takes a thing away in a radius or your zone, reset makes your zone fresh again, and places sets dungeons and camps down again. Player builds, tames, graves and items players own are kept unless you add builds. Anything that changes the world shows a preview first and needs cysara world confirm, and the world is saved with a backup right before. cysara world undo puts back what the last remove took. Admins only. This is a server setting.");
            // Bound as a separate switch from World tools. According to its description, fix,
            // confirm and undo stay usable while this watch is on even when World tools is off.
            Content.WorldTools.Watch = Bind("6 - World", "Runaway objects watch", false,
                "The server counts what is in the zones around each player every 10 seconds and tells admins when one thing starts multiplying in a zone, like a spawner gone wild near the spawn stones. It names the thing, the zone and how fast it grows, and cysara world fix, or Fix in F9, takes away the new copies in just that zone after a preview and a confirm, keeping as many as were there before. Player builds never count. Admins can use fix, confirm and undo with this on even when World tools is off. This is a server setting.");
            // An integer from 50 to 20000 giving the number of new copies of one thing a zone may
            // gain within a minute. At the default of 300, the watch speaks up once one thing
            // gains more than that in a zone during a minute.
            Content.WorldTools.Limit = Range("6 - World", "Runaway objects limit", 300, 50, 20000,
                "How many new copies of one thing a zone may gain within a minute before Runaway objects watch speaks up. A zone the game has just made, or one that was just reset, is left alone for two minutes. Needs Runaway objects watch on. This is a server setting.");
        }

        /// <summary>
        /// Binds the server stability fixes, each as its own switch, along with the switch that
        /// lets world hooks run on untested game versions.
        /// </summary>
        private void BindPackStability()
        {
            // Most fixes here default to false, so an install keeps the game's own behaviour until
            // an admin opts in to each one.
            Content.StabilityFixes.HourlyCleanup = Bind("6 - World", "Fix hourly cleanup stall", false,
                "Once an hour a dedicated server frees memory it no longer uses, and that can freeze it for half a second while people play. On, the server waits until nobody has been on for 2 minutes, and does it anyway after 12 hours. It writes how long the cleanup took and how much memory it freed to the log. Only a dedicated server does anything with this. This is a server setting.");
            Content.StabilityFixes.LeavePause = Bind("6 - World", "Fix pause when a player leaves", false,
                "Every time a Steam player leaves or drops, the game holds the whole server still for a tenth of a second while it closes the connection. On, the connection closes without that wait, and Steam still delivers the last messages. Crossplay connections never had the wait. Players need nothing for this. This is a server setting.");
            Content.StabilityFixes.PortalPairing = Bind("6 - World", "Fix slow portal pairing", false,
                "Every 5 seconds the server looks for a partner for each portal that has none, and for each one it checks every portal in the world, which slows down on worlds with many unpaired portals. On, it sorts the portals by name once per check, so each portal only looks at portals with its own name. The same portals pair up, with the same chances. This is a server setting.");
            Content.StabilityFixes.PlayerChanges = Bind("6 - World", "Fix unsaved player changes", false,
                "Since 1.0 the world save only writes the parts of the world that changed. The server does not count changes that come from players' games, like pieces built or creatures moved where a player looks after the area, so some of them can be missing after a restart. On, those changes are marked for the next save too. Saves can write a little more. This is a server setting.");
            Content.StabilityFixes.SpawnerLinks = Bind("6 - World", "Fix broken spawner links", false,
                "Spawners remember the creature they made through a link number in the save. The game gives every link a new number at each save but only writes the parts that changed, so a spawner and its creature can end up with numbers that no longer match, and after a restart the spawner makes a second one. On, a link keeps its number for as long as it does not change. The save files keep the same format. Pairs well with Fix unsaved player changes. This is a server setting.");
            // The description limits this fix to worlds in the old save format. A world already
            // saved in the 1.0 format cannot hold duplicate ids, so this switch has no effect
            // there.
            Content.StabilityFixes.DoubledObjects = Bind("6 - World", "Fix doubled objects on load", false,
                "A world saved in Valheim's old save format can hold two objects with the same id, and the game then stops loading it and turns saving off. On, the second object gets a new id and the world loads and saves as normal. Its saved details, like what a chest held, stay with the first one. Worlds already saved in the 1.0 format cannot have this. This is a server setting.");
            Content.StabilityFixes.TeleportGhosts = Bind("6 - World", "Fix teleport ghosts", false,
                "After someone goes far through a portal, players near that portal can keep seeing them standing there, because the server checks where they were instead of where they went. On, the server checks again where they landed and tells those players to drop the old picture. Works for vanilla and console players too. This is a server setting.");
            Content.StabilityFixes.TerrainEdits = Bind("6 - World", "Fix doubled terrain edits", false,
                "Sometimes a player's game makes a second terrain compiler for ground that already has one, most often in the Deep North. The game later keeps only the one with the most edits and throws the other away, with all its digging, levelling and paint. On, the server merges them into one as soon as nobody is looking after that ground, so every edit stays. This is a server setting.");
            Content.StabilityFixes.JoinCode = Bind("6 - World", "Fix crossplay join code", false,
                "On a crossplay server, PlayFab sometimes answers the join code check with half an answer. The game then stops halfway and the server stays offline until a restart. On, the server asks again every 3 seconds, and after 10 tries it gets a new join code. Only crossplay servers use this. This is a server setting.");
            Content.StabilityFixes.StationItems = Bind("6 - World", "Fix lost station items", false,
                "Ore or fuel you put in a smelter, kiln, furnace, fire, oven, fermenter or turret leaves your bag and goes to the player whose game looks after that station. If that changed just then, the game drops it and the item is gone. On, the server sends it on to whoever looks after the station now. Works for vanilla and console players too. This is a server setting.");
            // The only fix that defaults to true. Its Bind call also passes a fifth argument,
            // true, which no other Bind call in this method passes.
            Content.StabilityFixes.RunawayItems = Bind("6 - World", "Runaway item guard", true,
                "Stops items from piling up where nobody can see them. When a mod makes an item over and over without saying where, the game drops it at the centre of the world, under the ground near the spawn stones, and thousands of them slow everyone to a crawl there. On, such items stay off the world and are never saved, the same item made on one spot in more than 120 frames within a minute is held back too, and the server clears items already buried at the centre. The log names what made them. Off: every item is kept, as in the game. This is a server setting.",
                true);
            // Default off. The description says the first line of each kind is still logged, and
            // that a once-a-minute summary counts the lines that were held back.
            Content.StabilityFixes.LogSpam = Bind("6 - World", "Fix log spam", false,
                "Quiets lines the game writes to the log over and over: failed sends on a busy connection, objects from mods that are gone, temporary objects cleared when someone leaves, chest open lines and the biome check. The first of each still shows, and once a minute one line says how many were held back. This is a server setting.");
            // Stored on GameGuard, not on a Content class. Default off means that on an
            // unrecognised game version, the listed save and load features stay out for that
            // session.
            GameGuard.RunUntested = Bind("6 - World", "Run world hooks on untested game versions", false,
                "When Valheim updates to a version this CysaRa was not tested on, CysaRa leaves its hooks into world saving, world loading and the game's object data off for that session, so a changed game cannot cost you your world, and says so at the top left. Smooth world saves, the save and load stability fixes, worn paths, map sharing saves, the companion limit watch, network pacing and the save interval sit out until a CysaRa update tested on that Valheim; everything else works. On, they run anyway. Only turn it on if you are sure the update left those parts alone. This is a server setting.");
        }

        /// <summary>
        /// Binds the Audulfr boss switch, his base numbers and drop odds, and then the
        /// AudulfrPowers entries for his stages and powers.
        /// </summary>
        private void BindPackAudulfr()
        {
            // Default off, and the description says off adds neither the stone nor the boss. Every
            // other Audulfr entry's description depends on this switch.
            Content.Audulfr.Enabled = Bind("0 - Features", "Audulfr boss", false,
                "Adds Auðúlfr the Gold-Road King, a jarl and merchant king half again a man's size in dented gold plate, a wolf-head helm and a grey wolf cloak, made in honour of Brann Oakley, our biggest supporter. He is built on the player body, so he walks, thrusts and falls like one of us, and he wears his own model: a wolf head, gold and grey plate and a long dark cloak. Raise a Tollsteinn with the hammer at a stonecutter from twenty stone and two silver, set it beside a road you have paved, and once this world has beaten Bonemass pay the toll in coin: he comes down the road to collect. He fights with Gullsproti, his wolf-headed sceptre, and when he falls he leaves the toll back with interest, his wolf helm and a Gráfeldr pelt for every player close by, wolf fangs and pelts, and sometimes Gullsproti itself or Úlfbrandr, his wolf blade. He never breaks your walls, and one toll is one fight. Admins can also call him with cysara audulfr in the console. His stages and powers have their own settings in 6 - World. Off, as it starts, adds nothing: no stone and no boss. This is a server setting.");
            // A float from 10 to 200000. The default of 12000 is for one player, and the
            // description says boss scaling adds to it for each extra player nearby.
            Content.Audulfr.Health = Range("6 - World", "Audulfr health", 12000f, 10f, 200000f,
                "How much health Auðúlfr the Gold-Road King has, for one player. Bonemass has 5000 and the Gravejarl 10000, so the 12000 he starts at puts him a little past the Gravejarl: he is fought after Bonemass, by someone already wearing what the mountain gives. Boss scaling adds to it for every extra player nearby. Needs Audulfr boss on. This is a server setting.");
            // Every other attack is scaled from this one value. At the default of 85: a coin lands
            // at a little over 42.5; the charge at about 113; the sword at 0.9 × 85 = 76.5; and
            // the last-stage thrust at about 112.
            Content.Audulfr.Damage = Range("6 - World", "Audulfr damage", 85f, 1f, 2000f,
                "How hard one thrust of Auðúlfr's sceptre lands, before your armour. Everything else he does is worked out from this one number: each gold coin of his hail lands at a little over half of it and his charge down the road at about a third more. Úlfbrandr, the sword he draws from his second stage, lands at nine tenths of a thrust, mostly slash with a little spirit, and staggers. He starts at 85, and with Audulfr stages on his last stage lands near 112. His sceptre is his own copy, so nobody else's spear is made stronger by this. Needs Audulfr boss on. This is a server setting.");
            Content.Audulfr.Size = Range("6 - World", "Audulfr size", 1.5f, 0.5f, 3f,
                "Scales Auðúlfr and his reach with him. 1 is a man's height; the 1.5 he starts at is half again a man's size, so he looks down on you without filling the road. Needs Audulfr boss on. This is a server setting.");
            Content.Audulfr.WeakTo = Choice("6 - World", "Audulfr weak to", "Blunt",
                new[] { "None", "Fire", "Frost", "Lightning", "Poison", "Spirit", "Blunt", "Slash", "Pierce", "Chop", "Pickaxe" },
                "Which kind of damage bites deeper into Auðúlfr. His gold plate is old and dented, and a mace or a sledge dents it further. None leaves him evenly armoured against everything. Needs Audulfr boss on. This is a server setting.");
            Content.Audulfr.Resists = Choice("6 - World", "Audulfr shrugs off", "Frost",
                new[] { "None", "Fire", "Frost", "Lightning", "Poison", "Spirit", "Blunt", "Slash", "Pierce", "Chop", "Pickaxe" },
                "Which kind of damage barely troubles him. He has walked the mountain roads in his wolf cloak for a long time, and the cold has nothing left to tell him. Set it to the same kind as Audulfr weak to and the weakness wins. None leaves him evenly armoured. Needs Audulfr boss on. This is a server setting.");
            // A float distance in metres from 0 to 90. At 0 he appears at the Tollsteinn itself;
            // at the default of 30 he walks 30 m along the road to reach it.
            Content.Audulfr.Arrive = Range("6 - World", "Audulfr arrival distance", 30f, 0f, 90f,
                "How far down the road from the Tollsteinn Auðúlfr appears, in metres, before he walks in to collect. He comes along the road the stone stands by, facing it, so you see him coming. 0 brings him at the stone itself. Needs Audulfr boss on. This is a server setting.");
            // An integer coin count from 0 to 5000. A toll of 0 summons him for free, and because
            // the payback is a percentage of the toll, he then pays back nothing.
            Content.Audulfr.Toll = Range("6 - World", "Audulfr toll", 150, 0, 5000,
                "How many coins the Tollsteinn takes to call Auðúlfr. He pays it back with interest when he falls, so a good fight earns more than it costs. 0 calls him for free and he pays back nothing. Needs Audulfr boss on. This is a server setting.");
            // A percentage added on top of the toll. Worked example: a toll of 150 at 50 percent
            // returns 150 + 75 = 225 coins. At 0 percent the same toll returns exactly 150.
            Content.Audulfr.Interest = Range("6 - World", "Audulfr interest", 50, 0, 300,
                "How much more than the toll Auðúlfr leaves when he falls, in percent. At 50, a toll of 150 comes back as 225 coins, in one pile where he fell. 0 gives the toll back and nothing more. Needs Audulfr boss on. This is a server setting.");
            // A per-player percentage with a pity count. At the default of 20, three falls in a
            // row without the sceptre make the fourth certain. For players who already carry one,
            // the chance falls to 5.
            Content.Audulfr.SceptreChance = Range("6 - World", "Audulfr Gullsproti chance", 20, 0, 100,
                "The chance, in percent, that Auðúlfr leaves Gullsproti, his sceptre, for each player close by when he falls. Every fall that leaves nothing counts, and the fourth one in a row is sure. Once you carry one, the chance drops to a quarter. 0 means only the sure fourth fall gives it. Needs Audulfr boss on. This is a server setting.");
            // Rolled separately from the sceptre with its own count, so a single fall can give
            // both, either or neither. The fourth miss in a row is certain here too.
            Content.Audulfr.SwordChance = Range("6 - World", "Audulfr Úlfbrandr chance", 20, 0, 100,
                "The chance, in percent, that Auðúlfr leaves Úlfbrandr, his wolf blade, for each player close by when he falls. It is rolled on its own, apart from Gullsproti, with its own count: every fall that leaves no Úlfbrandr counts, and the fourth one in a row is sure. Once you carry one, the chance drops to a quarter. 0 means only the sure fourth fall gives it. Needs Audulfr boss on. This is a server setting.");

            // The master switch for all of his powers. Hail, wolves and charge each have their own
            // switch, but according to their descriptions each also needs this one on.
            Content.AudulfrPowers.Stages = Bind("6 - World", "Audulfr stages", false,
                "As Auðúlfr loses health he goes through his three stages: the Toll, then the Pack Runs the Road, then Every Coin Comes Due. At each step his thrusts land harder and everyone close enough to see him is told. From his second stage he also draws Úlfbrandr, his wolf blade, and swings it wide at anyone who comes close, keeping the sceptre for reach. What happens in each stage has its own settings: Audulfr gold hail, Audulfr spirit wolves and Audulfr road charge. Off, as it starts, leaves him fighting with his sceptre alone from full health to dead. Needs Audulfr boss on. This is a server setting.");
            // An integer percentage from 5 to 95. At the default of 65 the second stage, with the
            // sword and wolves, begins at 65 percent health.
            Content.AudulfrPowers.SecondPhase = Range("6 - World", "Audulfr second stage health", 65, 5,
                95, "The health, in percent, at which Auðúlfr's pack runs the road. Needs Audulfr stages on. This is a server setting.");
            // Shares the 5 to 95 range with the second stage and is bound independently of it. Its
            // "never above the second stage" rule lives only in the description text.
            Content.AudulfrPowers.ThirdPhase = Range("6 - World", "Audulfr third stage health", 30, 5,
                95, "The health, in percent, at which every coin comes due. Never above the second stage. Needs Audulfr stages on. This is a server setting.");
            Content.AudulfrPowers.Hail = Bind("6 - World", "Audulfr gold hail", false,
                "From his first stage, every so often Auðúlfr throws a hail of gold coins: a soft gold ring marks the ground under each player near him and a little way round him, and a moment later the coins come down there. Step out of the ring and they miss. Three coins at first, five at the second stage and seven at the third, a little quicker each stage. Off, as it starts, keeps his coins in his purse. Needs Audulfr stages on. This is a server setting.");
            Content.AudulfrPowers.Pack = Bind("6 - World", "Audulfr spirit wolves", false,
                "At his second stage, and again at his third, Auðúlfr howls and spirit wolves rise out of the road to run with him. They bite softer than a mountain wolf, drop nothing and fade after 45 seconds or when he falls. Off, as it starts, leaves him to fight alone. Needs Audulfr stages on. This is a server setting.");
            // An integer from 1 to 8 setting the wolves per howl for one player. The description
            // says scaling can raise it, but never past twelve wolves at once.
            Content.AudulfrPowers.PackSize = Range("6 - World", "Audulfr spirit wolf count", 3, 1, 8,
                "How many spirit wolves come each time Auðúlfr howls. With Boss scaling on, the summon share raises it for every extra player nearby, never past twelve at once. Needs Audulfr spirit wolves on. This is a server setting.");
            Content.AudulfrPowers.Charge = Bind("6 - World", "Audulfr road charge", false,
                "From his second stage, every twenty seconds or so, Auðúlfr howls, a gold line shows on the ground where he will go, and a moment later he charges along it and tramples anyone still standing on it. When you are along the road from him he charges down the road itself, otherwise straight at you. At his third stage he charges more often. Off, as it starts, keeps him walking. Needs Audulfr stages on. This is a server setting.");
        }

        /// <summary>
        /// Binds the two item-keeping options: the player's own save-side keep switch, and the
        /// server's switch for emptying removed bag rows into a chest.
        /// </summary>
        private void BindPackItemSafe()
        {
            // Calls Cfg.Bind directly rather than the Bind helper, and defaults to true. Its
            // description calls it the player's own setting that a server cannot turn off.
            Content.ItemSafe.Keep = Cfg.Bind("9 - Crafting and inventory",
                "Keep items safe without CysaRa", true,
                "When your character is saved, whatever only CysaRa can hold is written into a part of your character the game leaves alone: items in bag rows past the game's 9, and items CysaRa adds, such as Jarl weapons or the backpack. Play without CysaRa and the game never drops or deletes them, they just wait there, and the next time you play with CysaRa they are back in their cells and still worn. While CysaRa runs you notice nothing. To keep the bag rows' items without CysaRa for good, type mp_itemsafe chest first and they go into a chest at your feet. While another slot mod owns your bag rows, only CysaRa items in the game's own rows are kept this way, and that mod's slots are left to it. On, as it starts. Off saves the game's own way, where those items are dropped or lost. This is your own setting, a server cannot turn it off.");
            // Goes through the Bind helper and is described as a server setting. The default, off,
            // keeps removed rows until they are empty; on moves their contents to a chest after 30
            // seconds on solid ground.
            Content.ItemSafe.EmptyIntoChest = Bind("9 - Crafting and inventory",
                "Rows that go away empty into a chest", false,
                "When a bag row past the game's 9 goes away because Bag rows past 9 was lowered or turned off, CysaRa keeps that row until it is empty, so nothing is dropped. With this on, once a player has stood on solid ground for 30 seconds, whatever still sits in those rows goes into a chest at their feet instead and the bag shrinks right away. Worn gear and CysaRa items stay in the bag. It never happens at sea, while swimming or on a server without CysaRa. Off keeps the rows until they are empty. This is a server setting.");
        }
    }
}
