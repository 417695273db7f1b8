/*
 * Registers the add-on's settings in the plugin's BepInEx config file and stores each returned
 * entry on a static member of the class named in the assignment. Four binder methods each run a
 * flat sequence of bind calls. Most calls go through the plugin's Bind, Range, Choice and Own
 * helpers, while a few call Cfg.Bind directly with BepInEx value limits. No entry reads another
 * here, so the binders can run in any order, but each member is set only once its binder has run.
 * The long description strings are the player-facing contract: they fix list formats, ranges,
 * worked examples and interactions that the reading code has to keep.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Utils;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Every statement is an independent assignment, so reordering them changes only the order
        /// of registration, not any value. The section and key strings together identify an entry
        /// in the saved config file, so renaming either one makes existing files fall back to the
        /// default.
        /// </summary>
        private void BindWorldPack()
        {
            // Entries are split by commas and fields by colons: Trader:Item:Stack:Price, with an
            // optional fifth field naming a boss. Haldor:BlackMetal:10:300:Yagluth offers a stack
            // of 10 at 300 coins once Yagluth has fallen, and All in the trader field puts the
            // item on every trader.
            Content.TraderLedger.ExtraGoods = Bind("6 - World", "Trader extra goods", "",
                "More things for Haldor, Hildir and the Bog Witch to sell, on top of " +
                "their own stock. Write each one as Trader:Item:Stack:Price and split " +
                "them with commas, like Haldor:Wood:50:25, Hildir:Tar:10:120, " +
                "BogWitch:Honey:5:40. Put a boss on the end, like Haldor:BlackMetal:10:300:Yagluth, " +
                "and it only shows once that boss has fallen: for the whole world, or for each player " +
                "on their own when Per player boss progression is on. " +
                "All in place of the trader name sells it everywhere. " +
                "Items are prefab names. The village trader keeps its own server run stock. Empty adds " +
                "nothing. This is a server setting.");
            // Each comma entry is Item:Boss. Seven boss names are accepted, plus any raw game key.
            // BeltStrength:Eikthyr keeps the belt off the shelf until Eikthyr is down, either
            // world-wide or per player, following Per player boss progression.
            Content.TraderLedger.BossLocks = Bind("6 - World", "Trader goods wait for bosses", "",
                "Hold back things the traders already sell until a boss falls, so the shop grows with the world. " +
                "Write each one as Item:Boss and split them with commas, like Wishbone:Elder, " +
                "MeadTasty:Bonemass, BeltStrength:Eikthyr. Boss names are Eikthyr, Elder, Bonemass, " +
                "Moder, Yagluth, Queen and Fader, or any game key. It follows Per player boss " +
                "progression like everything else that waits for a boss. Empty changes nothing. " +
                "This is a server setting.");
            // Turning this off only hides the cauldron recipes. The description promises that
            // purchases stay recorded, so switching it back on must restore every spice already
            // bought. Each spice unlocks on its own first purchase.
            Content.VendorUnlocks.Spices = Bind("6 - World", "Bog Witch spice recipes", false,
                "Buying a spice from the Bog Witch teaches you to grind it yourself at the cauldron from " +
                "what its land grows: forest spice from thistle, blueberries and yellow mushrooms, " +
                "ocean spice from chitin and a serpent scale, mountain spice from onions and a freeze gland, " +
                "plains spice from barley and cloudberries, Mistlands spice from jotun puffs and magecaps, " +
                "and Ashlands spice from vineberries, smoke puffs and fiddlehead. " +
                "Each spice is learned on its own, the first time you buy it. " +
                "Off takes the recipes out of the cauldron, and what you bought is still remembered for when " +
                "it comes back on. This is a server setting.", false);
            // The loom needs a spinning wheel to exist first, and the artisan table weaves only
            // clothing that was bought from Hildir at least once. Off removes the loom and the
            // clothes recipes but keeps the purchase records.
            Content.VendorUnlocks.Loom = Bind("6 - World", "Hildir loom", false,
                "Adds Hildir's loom to the hammer, built beside the artisan table from fine " +
                "wood, linen thread and bronze, so it needs a spinning wheel first. With the loom beside " +
                "it, the artisan table weaves any of Hildir's hats, dresses, tunics and capes that you " +
                "have bought from her once, from linen thread, leather scraps and deer hide. " +
                "Off takes the loom out of the hammer and the clothes out of the artisan table, and what " +
                "you bought is still remembered. This is a server setting.", false);
            // Worked numbers from the text: one pile roughly every twenty minutes per well-fed
            // breedable tame, ten minutes before it rots, and at most eight piles in one spot. A
            // pen therefore never holds more than eight piles, however many animals it has.
            Content.TameDung.Enabled = Bind("6 - World", "Tame dung", false,
                "Well fed tames that can breed, like boars, wolves, lox and chickens, leave a pile of dung now and then, " +
                "about every twenty minutes. Pick it up within ten minutes or it rots away, and no more than eight piles " +
                "lie around in one spot. Three piles and a stone make pungent pebbles at the cauldron, so you don't have " +
                "to buy them from the Bog Witch. Off: tames leave nothing, as in the game. This is a server setting.");
            // This toggle is independent of tame dung even though it is stored on the same class.
            // One forge craft turns one crystal and one resin into two vials.
            Content.TameDung.Vials = Bind("6 - World", "Corked vials from crystal", false,
                "Lets you make corked vials yourself at the forge, two from a crystal and a resin, instead " +
                "of only buying them. Off: corked vials come only from the Bog Witch, as in the game. " +
                "This is a server setting.");
            // A single purchase of barrel hoops unlocks a forge recipe of 1 iron and 1 fine wood.
            // Like the other purchase unlocks, turning it off keeps the record of the purchase.
            Content.VendorUnlocks.Hoops = Bind("6 - World", "Haldor barrel hoop recipe", false,
                "Buying barrel hoops from Haldor once teaches you to forge them yourself from 1 iron and " +
                "1 fine wood. Off takes the recipe out of the forge, and what you bought is still remembered. " +
                "This is a server setting.", false);
            // The range is 0 to 240 minutes, so a held item lasts at most four hours. The offer is
            // seen only by the seller and is priced at exactly what they were paid. It ends on
            // buyback, on expiry or when that player leaves, and 0 keeps every sale final.
            Content.TraderLedger.BuybackMinutes = Range("6 - World", "Trader buyback minutes", 0, 0, 240,
                "Something you sell to Haldor, Hildir or the Bog Witch stays on their shelf for you for " +
                "this many minutes, at exactly what they paid you, in case you sold the wrong thing. Only you " +
                "see it, and it goes when you buy it back, when the time runs out or when you leave the game. " +
                "0 is the game's own way: sold is sold. This is a server setting.");
            // The cost is this value times each worn piece's quality, with worn gear mended first.
            // At 50 coins, a quality 3 piece costs 150, and a purse of 120 mends only what 120
            // covers. 0 means no mending at traders.
            Content.TraderLedger.RepairCoins = Range("6 - World", "Trader repair coins", 0, 0, 1000,
                "Haldor, Hildir and the Bog Witch mend your gear for coin. A Mend button sits over the Sell " +
                "button, and each worn piece costs this many coins times its quality, what you wear first. " +
                "If your purse runs short they mend what it covers. 0 is the game's own way, no mending at " +
                "traders. This is a server setting.");
            // All five dungeon room settings share the range 0 to 200 and the same rule. At 80,
            // generation tries 80 rooms and keeps going until it has 60, three quarters of the
            // value; at 200 it keeps going to 150. Only ground generated after the change is
            // affected.
            Content.DungeonRooms.BurialChambers = Range("6 - World", "Burial chamber rooms", 0, 0, 200,
                "New world needed: this only changes dungeons in ground nobody has generated yet. How many rooms " +
                "a Black Forest burial chamber tries to lay out. The game tries 40 and stops once it has 20 and " +
                "every room it must have, so most come out small. A bigger number here tries that many and keeps " +
                "going to three quarters of it. 0 is the game's own. Big dungeons take longer to load on a slow " +
                "machine. This is a server setting.");
            // The game's crypt tries 30 rooms and stops at 20. A value of 40 tries 40 and keeps
            // going until it has 30.
            Content.DungeonRooms.SunkenCrypts = Range("6 - World", "Sunken crypt rooms", 0, 0, 200,
                "New world needed: this only changes dungeons in ground nobody has generated yet. How many rooms " +
                "a swamp sunken crypt tries to lay out. The game tries 30 and stops once it has 20. A bigger " +
                "number here tries that many and keeps going to three quarters of it. 0 is the game's own. " +
                "This is a server setting.");
            // Only a value larger than the game's own changes anything, and it follows the same
            // try-that-many, keep-three-quarters rule.
            Content.DungeonRooms.FrostCaves = Range("6 - World", "Frost cave rooms", 0, 0, 200,
                "New world needed: this only changes dungeons in ground nobody has generated yet. How many rooms " +
                "a mountain frost cave tries to lay out. A bigger number than the game's own tries that many and " +
                "keeps going to three quarters of it. 0 is the game's own. This is a server setting.");
            // Uses the same three-quarters rule: 100 tries 100 rooms and keeps going until it has
            // 75.
            Content.DungeonRooms.InfestedMines = Range("6 - World", "Infested mine rooms", 0, 0, 200,
                "New world needed: this only changes dungeons in ground nobody has generated yet. How many rooms " +
                "a Mistlands infested mine tries to lay out. A bigger number than the game's own tries that many " +
                "and keeps going to three quarters of it. 0 is the game's own. This is a server setting.");
            // One value covers both Ashlands fortresses and ruins; 120 tries 120 rooms and keeps
            // going until it has 90.
            Content.DungeonRooms.AshlandsForts = Range("6 - World", "Ashlands fortress rooms", 0, 0, 200,
                "New world needed: this only changes dungeons in ground nobody has generated yet. How many rooms " +
                "an Ashlands fortress or ruin tries to lay out. A bigger number than the game's own tries that many " +
                "and keeps going to three quarters of it. 0 is the game's own. This is a server setting.");
            // This is a percent per boss the world has beaten, in the range 0 to 50, applied on
            // top of the room counts above. At 10 with four bosses down, a dungeon generated
            // afterwards comes out 40 percent bigger, and dungeons already generated stay as they
            // are.
            Content.DungeonRooms.GrowthPerBoss = Range("6 - World", "Dungeons grow with each boss", 0, 0, 50,
                "Dungeons " +
                "generated after a boss falls come out bigger, by this many percent for every boss the world has " +
                "beaten, on top of the room numbers above. So an early crypt stays small and one you find after Moder " +
                "is a real delve. Only ground generated after the kill counts, and what is already there stays as it " +
                "is. 0 turns it off. This is a server setting.");

            // A single comma list mixes material words such as wood, stone or timber with prefab
            // names such as wood_wall_roof. Waterproofed pieces are spared whatever the list says.
            Content.Waterproofing.RainSpares = Bind(SecBuild, "Rain spares these pieces", "",
                "Pieces rain never wears down, even under the open sky, while everything else still weathers " +
                "the way Rain wear multiplier says. Write materials or piece names split with commas: wood, " +
                "corewood, stone, iron, marble, ashstone, ancient or timber, or a prefab name like " +
                "wood_wall_roof. Waterproofed pieces are always spared. Empty spares nothing. This is a " +
                "server setting.");
            // Protection lasts only while the fire burns and the piece sits inside its warmth.
            // Once the fire goes out, rain wear resumes.
            Content.Waterproofing.FiresKeepRainOff = Bind(SecBuild, "Fires keep the rain off", false,
                "A piece inside the warmth of a burning fire, a hearth, a brazier or a torch takes no rain " +
                "wear, so a campfire under the stars keeps the posts around it dry. Once the fire goes out " +
                "the rain gets to work again. Off is the game's own way. This is a server setting.");
            // This covers only wooden pieces in water or at the waterline. Stone and metal keep
            // the game's wet wear down to half health, and dry-land rain wear still follows the
            // rain settings.
            Content.Waterproofing.DryDocks = Bind(SecBuild, "Wood in water stays sound", false,
                "The game wears down any piece standing in water, a little every minute until it sits at half " +
                "health, rain or shine, so dock posts, pier legs and stilts rot out from under you. Turn this " +
                "on and wood, core wood, fine wood and every other wooden piece that stands in the water or " +
                "sits right at the waterline takes no wet wear at all. Stone and metal wear the way they always " +
                "have, and rain on dry land still wears down unroofed wood the way Buildings decay in the rain " +
                "and Rain wear multiplier say. Off is the game's own way. This is a server setting.");

            // Removes the half-health floor for wet, unroofed wooden pieces so that rain wear can
            // break them. Every exemption still applies: Rain spares these pieces, Wood in water
            // stays sound, waterproofing and fires. Inside a ward, wear goes past half only while
            // a player that ward allows is the one looking after the area. Needs Buildings decay
            // in the rain.
            Content.RainWreck.Enabled = Bind(SecBuild, "Rain can wreck wood", false,
                "The game stops rain wear at half health, so an open wooden wall looks worn but never breaks. " +
                "Turn this on and wooden pieces that stand wet under the open sky keep losing health in the rain, " +
                "at the pace Rain wear multiplier sets, until they break. Put a roof over them and they are safe, " +
                "the same as with the game's own rain wear. Rain spares these pieces and Wood in water stays sound " +
                "still keep it off, and so do Tar or Resin with Waterproof pieces with tar or resin on and fires with " +
                "Fires keep the rain off on. Inside a ward, rain only takes a " +
                "piece past half while a player that ward lets in is the one looking after the area, so a base never " +
                "falls apart because a stranger walked by. Boats, carts, stone and metal are never touched. Looking at " +
                "a piece shows Wet or Rotting while the rain gets at it. Needs Buildings decay in the rain. Off is the " +
                "game's own way. This is a server setting.");
            // Widens rain wear to every wooden piece under open sky. On its own it stops at half
            // health; together with Rain can wreck wood, the same pieces can break.
            Content.RainWreck.NoImmunity = Bind(SecBuild, "Wood pieces lose their water immunity", false,
                "The game lets rain wear only some wooden pieces and never touches the rest. Turn this on and " +
                "every wooden piece under the open sky weathers in the rain the same way, down to half health, " +
                "or all the way to breaking with Rain can wreck wood on. A roof and Rain spares these pieces " +
                "still keep it off, and so do waterproofing and fires with their own settings on. Needs Buildings " +
                "decay in the rain. Off is the game's own way. This is a server setting.");
            // Each comma entry is kind:number, and the most exact entry wins: a prefab name beats
            // ore, and ore beats materials. With Wood:5, materials:2, wood uses 5 and other
            // materials use 2. Meads start from a stack of 1, so meads:5 gives five per slot
            // before Stack size multiplier applies.
            ItemTuning.StackByKind = Bind("1 - Quality of Life", "Stack size by kind", "",
                "Stack sizes for one kind of item at a time, on top of Stack size multiplier. Write kind:number " +
                "split with commas, like materials:2, food:1.5, ammo:3, ore:4. Kinds are materials, ore, food, " +
                "meads, ammo, trophies, fish, valuables and everything, and an item's prefab name works too, like " +
                "Wood:5. Mead bases count as meads and start from a stack of 1, so meads:5 puts five in a slot, " +
                "and Stack size multiplier counts for them too. The most exact one wins: a name before ore, ore " +
                "before materials. Weapons, armour and tools never stack. Empty changes nothing. This is a " +
                "server setting.");
            // Uses the same kinds and prefab names as Stack size by kind, so the two lists share
            // one vocabulary. ore:0.5 halves ore weight and Coins:0 makes coins weightless.
            ItemTuning.WeightByKind = Bind("1 - Quality of Life", "Item weight by kind", "",
                "Weights for one kind of item at a time, on top of Item weight multiplier. Write kind:number " +
                "split with commas, like ore:0.5, Coins:0, trophies:0.25. The kinds are the same as Stack size " +
                "by kind, and an item's prefab name works too. 0 weighs nothing. Empty changes nothing. This " +
                "is a server setting.");

            // Bound directly with an AcceptableValueRange, which clamps the stored value into 0 to
            // 80, so 200 written in the file reads as 80. 0 stands for the game's own 10 KB. The
            // text promises that only the sending amount changes, so machines without the add-on
            // still connect.
            Patches.NetworkPacing.QueueKilobytes = Cfg.Bind("0 - Features", "Network queue size", 0,
                new ConfigDescription("How much world data, in KB, this machine lets wait for each connection " +
                    "before it holds back more updates. The game uses 10. A server with a good line can try 32 " +
                    "to 64 so players far apart see each other move more smoothly; a player on a weak line " +
                    "should leave it at 0. It only changes how much this machine sends at once, never what is " +
                    "sent, so players and servers without it still join. 0 is the game's own, and 80 is the " +
                    "most.",
                    new AcceptableValueRange<int>(0, 80)));
            // This is a percent of the game's twenty updates a second, clamped to 50 through 100.
            // 75 gives fifteen updates a second and 50 gives ten, so the rate can never exceed the
            // game's own or drop below half.
            Patches.NetworkPacing.UpdateRatePercent = Cfg.Bind("0 - Features", "Network update rate", 100,
                new ConfigDescription("How often this machine sends world updates, in percent of the game's own " +
                    "twenty times a second. 100 is the game's own. Lower it to 75 or 50 when your upload is what " +
                    "lags: things arrive a touch later, but far less gets stuck. It never goes above the game's " +
                    "own rate, and players and servers without it still join.",
                    new AcceptableValueRange<int>(50, 100)));
            // Clamped to 10 through 64, so the value can only raise the game's 10. Per the text,
            // it is read only on a dedicated server, a host playing in their own game stays at 10,
            // and crossplay tops out at 31 players.
            Patches.PlayerCap.MostPlayers = Cfg.Bind("0 - Features", "Most players", 10,
                new ConfigDescription("How many players a dedicated server lets in at once. 10 is the game's " +
                    "own. Raise it for a big community server, up to 64. It is read only on the server " +
                    "itself, so players need nothing extra to join, and a host playing in their own " +
                    "game keeps the game's 10. On a crossplay server the PlayFab network holds 32 devices " +
                    "with the server, so 31 players is the most there. More players means more work for the " +
                    "server and more upload, so watch the server log and its frame time when you raise it.",
                    new AcceptableValueRange<int>(10, 64)));
            // A plain Cfg.Bind with a string description, so it has no value limits and no helper.
            // The text says the change takes effect on the next start of the game and no server
            // sets it.
            Content.SupporterLegendaries.Upgraded = Cfg.Bind("0 - Features", "Upgraded legend models", false,
                "Puts the new models on Xiuhcoatl, Draugadrottinn, Ulfrinn's Fang, NightGod's Crescent and " +
                "Hringmaekir in your own game once it starts again, so you can judge them next to the old " +
                "ones. Off keeps the models they have always had, and no server sets it for you.");
            // The range is 2 to 10. Beyond two stars, each further star is rolled with the same
            // chance, never better than one in two. Even at that best chance, only half of
            // two-star creatures gain a third star and a quarter gain a fourth. Bosses, tames and
            // players are excluded.
            Content.StarLevels.MostStars = Range("4 - Combat", "Most creature stars", 2, 2, 10,
                "The most stars a creature can spawn with. The game stops at 2. Past that, a creature that " +
                "already rolled two stars keeps rolling with the same chance for each star after, never better " +
                "than one in two, so three and four stars are rare and ten is a legend even when the star " +
                "chance is turned right up. Each star adds health, damage and loot the game's own way, one " +
                "more share of each. Creatures past two stars wear the two star look and show a gold +1, +2 " +
                "and so on by their stars. Bosses, tames and players are never touched. 2 is the game's own. " +
                "This is a server setting.");
            // Each comma entry is biome:stars and can only raise a biome's limit above Most
            // creature stars. With the global limit at 2 and Plains:4, Plains creatures can reach
            // four stars while every other biome stops at two.
            Content.StarLevels.MostStarsByBiome = Bind("4 - Combat", "Most stars by biome", "",
                "A higher star limit for some biomes, over Most creature stars. Write biome:stars split with commas, " +
                "like Plains:4, Mistlands:5, Ashlands:6. Biomes are Meadows, BlackForest, Swamp, Mountain, Plains, " +
                "Mistlands, Ashlands, DeepNorth and Ocean. Empty uses Most creature stars everywhere. This is a " +
                "server setting.");
            // Allows one star beyond two for each boss the world has beaten, capped by Most
            // creature stars and the biome limit. With the global limit at 6, two bosses down
            // allow four stars, and five bosses down still allow only six.
            Content.StarLevels.FollowBosses = Bind("4 - Combat", "Stars follow bosses beaten", false,
                "Stars past two only open up as the world beats bosses: one more star allowed for every boss down, " +
                "never past Most creature stars or the biome's own limit. A fresh world plays like the game, and the " +
                "wilds get meaner as you go. Off lets the limits apply from day one. This is a server setting.");
            // The share of size added per star past two, in the range 0 to 0.5, with growth capped
            // at two and a half times. At 0.1, a four-star creature has two extra stars and is 1.2
            // times the two-star size.
            Content.StarLevels.SizePerStar = Range("4 - Combat", "Size per extra star", 0f, 0f, 0.5f,
                "How much bigger a creature grows for each star past two, as a share of its size. 0.1 makes a four " +
                "star creature a fifth bigger than a two star one. It stops at two and a half times. 0 keeps every " +
                "creature past two stars at the two star size. This is a server setting.");
            // The caps are indexed by the number of bosses beaten: the first entry applies with
            // none, the second with one. With 20, 30, 40, 50, 60, 70, 85, 100 and three bosses
            // down, skills stop at 50. After all seven named bosses the eighth entry applies, and
            // past the list's end there is no cap. Existing levels are never lowered.
            Content.SkillCaps.CapsByBoss = Bind("6 - World", "Skill caps by bosses beaten", "",
                "Skills stop rising at a cap that lifts as bosses fall. Write the caps in order split with commas, the " +
                "first for no boss beaten, the next for one boss, and so on, like 20, 30, 40, 50, 60, 70, 85, 100. Past the " +
                "end of the list skills are free again. With Per player boss progression on each player counts their " +
                "own bosses, so someone who skipped a fight stays capped until they win it. It covers every skill, the " +
                "CysaRa ones too, and never takes a level away. Empty is the game's own way. This is a server setting.");
            // The three creature loot settings share the range 0 to 10 and apply on top of
            // Creature loot multiplier. At 2, animals drop twice as much.
            Content.LootMultipliers.AnimalLoot = Range("4 - Combat", "Animal loot multiplier", 1f, 0f, 10f,
                "Scales what animals drop when they die, deer, boar, lox, wolves and the rest, on top of " +
                "Creature loot multiplier. 2 is twice as much. 1 is the game's own. This is a server setting.");
            // Covers trophies and the add-on's own bosses as well as the game's.
            Content.LootMultipliers.BossLoot = Range("4 - Combat", "Boss loot multiplier", 1f, 0f, 10f,
                "Scales what a boss drops when it dies, trophies included, on top of Creature loot multiplier. " +
                "It counts the game's bosses and the CysaRa ones alike. 1 is the game's own. This is a " +
                "server setting.");
            // Only stackable items are scaled, and each result stays between one and a full stack.
            // A stack of 1 at 0.3 stays 1, while 50 coins at 10 stop at a full stack. Scaling
            // happens only on a chest's first fill, or per player's copy with Loot chests per
            // player on.
            Content.LootMultipliers.ChestLoot = Range("6 - World", "Found chest loot multiplier", 1f, 0f, 10f,
                "Scales stacks in chests the world made, in dungeons, camps and ruins, the first time " +
                "they fill. With Loot chests per player on it scales each player's own copy. Only things " +
                "that stack are scaled, so gear and its loot rarity stay one of each, and a stack never " +
                "drops below one or past a full stack. 1 is the game's own. This is a server setting.");
            // Covers ore and scrap only; wood and stone stay under Resource yield multiplier. This
            // value applies on top of that multiplier and the Mining skill.
            Content.LootMultipliers.OreYield = Range(SecCraft, "Ore yield multiplier", 1f, 0f, 10f,
                "Scales ore and scrap from deposits and rocks, copper, tin, iron, silver, black metal and " +
                "flametal, on top of Resource yield multiplier and the Mining skill. Wood and " +
                "stone are left to Resource yield multiplier. 1 is the game's own. This is a server setting.");

            // The range is 10 to 60 percent, and the game's own is 30. The whole day keeps its
            // length, so for a 1000-second day, 30 gives 300 seconds of night and 20 gives 200.
            Content.Daylight.NightPercent = Range("6 - World", "Night length percent", 30, 10, 60,
                "How much of each day is night, in percent. The game gives night 30. 20 makes long days and " +
                "short nights, 45 long nights. The whole day still lasts Day length in seconds, and sleeping still " +
                "wakes you at dawn. 30 is the game's own. This is a server setting.");
            // Shifts the night share by 12 points when Seasons is on. At 30, summer nights take 18
            // percent of the day and winter nights 42, while spring and autumn keep 30.
            Content.Daylight.SeasonsChangeDaylight = Bind("6 - World", "Seasons change daylight", false,
                "With Seasons on, summer nights are 12 points shorter and winter nights 12 points longer than " +
                "Night length percent, the way the north really turns. Spring and autumn keep it as set. Off keeps " +
                "every season the same. This is a server setting.");
            // Moves the night share a little each day, up to 12 points either side of the set
            // value. Night is shortest in mid-summer and longest in mid-winter, and the share
            // passes the set value in spring and autumn. When both this and Seasons change
            // daylight are on, this one takes over.
            Content.Daylight.FollowsYear = Bind("6 - World", "Daylight follows the year", false,
                "With Seasons on, the day grows and shrinks a little every day through the year instead of jumping at " +
                "each new season: the longest day falls in the middle of summer and the longest night in the middle of " +
                "winter, up to 12 points either side of Night length percent, and spring and autumn pass right through " +
                "it. The whole day still lasts Day length in seconds and sleeping still wakes you at dawn. It works on " +
                "its own and takes over from Seasons change daylight when both are on. Off is the game's own way. " +
                "This is a server setting.");

            // Recipes are split by semicolons because commas already separate ingredients inside a
            // recipe. Tar x6: Resin 8, Coal 4 @ workbench 2 makes six tar from eight resin and
            // four coal at a level 2 workbench. Item 4+2 costs four plus two more per upgrade, and
            // ArrowFlint: off removes that recipe. Clearing the whole value restores every recipe
            // at once.
            RecipeTuning.RecipeChanges = Bind("9 - Crafting and inventory", "Recipe changes", "",
                "Change what a recipe costs, makes or needs. Split recipes with semicolons. Write the item's " +
                "prefab name, then x and how many one craft makes, then a colon and what it takes, then @ and " +
                "the station and its level: Tar x6: Resin 8, Coal 4 @ workbench 2; IronNails x20: Iron 1; " +
                "Chain @ forge 1; ArrowFlint: off. Give Item 4+2 to also set how many more each upgrade costs. " +
                "Off takes a recipe out. Stations are workbench, forge, stonecutter, artisan, cauldron, " +
                "blackforge, galdr, preptable, meadcauldron or none. It works on CysaRa recipes too, and " +
                "clearing it puts every recipe back at once. Empty changes nothing. This is a server setting.");
        }

        /// <summary>
        /// Binds the pressure plate and lift settings, all in the building section.
        /// </summary>
        private void BindPackDoors()
        {
            // A plate never opens a locked door, a door needing a key, or a door behind a ward the
            // stepper cannot use. Mirrored doors swing together only while Double doors open
            // together is on, and a plate near a lift calls it to that floor.
            Content.PackDoors.Plates = Bind(SecBuild, "Pressure plates", false,
                "Adds a pressure plate to the hammer. Step on it and the doors around it swing open, then close again once " +
                "it has been left alone for a moment. Press the use key on a plate to set how close you step, how far it " +
                "reaches, how long it holds, a delay, toggle mode, doors that start open, and who counts: players, your " +
                "companions, your tames. It never opens a locked door, a door that needs a key, or a door behind a ward " +
                "whoever stepped on it could not open, and a mirrored pair of doors swings together when Double doors open " +
                "together is on. A plate near a lift calls the lift to its floor. This is a server setting.");
            // Has no effect unless Pressure plates is on. Off limits every plate to the players
            // and companions its ward already trusts.
            Content.PackDoors.PlateStrangers = Bind(SecBuild, "Pressure plates let strangers in", false,
                "Lets whoever built a pressure plate switch on Strangers for it, so players the ward does not let in can " +
                "open its doors too, for a shop or a guest hall. Off keeps every plate to the players and companions its " +
                "ward already trusts, and guild and party members count when their ward sharing is on. Needs Pressure plates " +
                "on. This is a server setting.");
            // Whichever machine the game gives the lift to moves it for all players, so everyone
            // sees the same motion. The lift stops rather than come down on someone below it, and
            // only players the ward allows can send it.
            Content.PackDoors.Lifts = Bind(SecBuild, "Lifts", false,
                "Adds a lift to the hammer: a floor with a platform that rides straight up to a height you " +
                "set and back down. Press the use key on it or on the platform to send it, or step on a " +
                "pressure plate beside it to call it to your floor, and hold the alternate place key with use to " +
                "set its height and speed. Whoever the game gives the lift to moves it for everyone, every player " +
                "sees it glide the same way, and anyone standing on it, companions and tames included, rides along. It stops " +
                "rather than come down on someone standing under it. Only players the ward lets in can send " +
                "it. This is a server setting.");
        }

        /// <summary>
        /// Binds world recovery, dropped item, tree replanting, stump and floating settings.
        /// </summary>
        private void BindPackWorld()
        {
            // Only leviathans that go down while this is on get noted, so turning it on later
            // brings back nothing lost before. A noted spot refills only after World recovery days
            // with nobody near, never under a build within 30 metres, near a grave or in sight of
            // a player. Only the server or host runs it.
            Content.LeviathanReturn.Enabled = Bind("6 - World", "World recovery leviathans", false,
                "Leviathans come back. When one dives away or is mined out, World recovery notes the spot, and once nobody has been near for World recovery days it rises again right where it " +
                "was, with all its ore, the way the game first set it down. The flametal in the Ashlands lava " +
                "counts too. It never rises under a ship, a dock or anything else a player built within 30 metres, " +
                "or near a grave, and never while a player is close enough to watch it happen. Only leviathans that go down while this is " +
                "on are noted, so ones that sank before stay gone. Needs World recovery on. This is a server " +
                "setting, and only the server or host runs it.");
            // Entries use equals signs, name=days, unlike the colon lists elsewhere in this file.
            // SunkenCrypt4=3 makes that place wait three days, an unlisted place waits World
            // recovery days, and 100000 means never.
            Content.WorldRecovery.PlaceDays = Bind("6 - World", "World recovery days per place", "",
                "Gives some places their own wait instead of World recovery days, as a comma list of name=days, like " +
                "SunkenCrypt4=3, GoblinCamp2=14, Leviathan=5. Use the same names as World recovery places, and " +
                "Leviathan or LeviathanLava for the leviathans. A place you leave out waits World recovery days. A huge " +
                "number like 100000 means that place never comes back. Needs World recovery on. This is a " +
                "server setting.");
            // Only the first player to return to a refreshed place is told, and Hugin's
            // explanation comes only the very first time.
            Content.WorldRecovery.TellPlayers = Bind("6 - World", "World recovery tells players", false,
                "The first player to come back to a place World recovery made fresh is told it has woken again, with " +
                "its dead walking and its chests full. The first time ever, Hugin lands and explains. Needs World " +
                "recovery on. This is a server setting.");
            // Minutes, in the range 0 to 10080, which is seven days of 1440 minutes. 0 stops
            // vanishing entirely, and the game's exceptions still apply: within 25 metres of a
            // player, inside a base, stuck in tar, or a placed piece.
            Content.DroppedItems.VanishMinutes = Range("6 - World", "Dropped items vanish after", 60, 0, 10080,
                "How many minutes an item lies on the ground before it vanishes. The game uses 60. The game's own " +
                "rules still hold: nothing vanishes while a player is within 25 metres, inside a player base, stuck " +
                "in tar, or when it is a placed piece. 0 means dropped items never vanish, which keeps everything " +
                "but lets the ground fill up. This is a server setting.");
            // Adds exceptions on top of the timer: active wards, base fires and workbenches, and
            // 20 metres around a grave. Anywhere in the world, gear a player crafted and loot with
            // a rarity step also stay.
            Content.DroppedItems.SafePlaces = Bind("6 - World", "Dropped items stay in safe places", false,
                "Dropped items never vanish inside an active ward, near a player base fire or workbench, within 20 " +
                "metres of a grave, and gear a player crafted or loot with a rarity step never vanishes anywhere, so a " +
                "lost sword or an Epic drop waits for you however long you are gone. Everything else follows " +
                "Dropped items vanish after. This is a server setting.");
            // Checked when an item's time runs out: a chest with room within 10 metres takes the
            // item. The eligible chests match those used by Chests collect items on the ground.
            Content.DroppedItems.IntoChests = Bind("6 - World", "Dropped items tidy into chests", false,
                "When a dropped item's time is up and a chest with room stands within 10 metres, it goes into that chest " +
                "instead of vanishing. The same chests as Chests collect items on the ground: never a private chest, a cart, " +
                "a ship or a chest someone has open. This is a server setting.");
            // A radius in metres, from 0 to 100, around any crafting station where no sapling
            // goes. It has no effect unless Felled trees replant themselves is on.
            Patches.TreeReplantPatches.KeepClear = Range(SecCraft, "Tree replant keep clear", 0, 0, 100,
                "No sapling is planted within this many metres of a workbench, forge or any other crafting station, so " +
                "the trees you clear around your base stay cleared while the forest further out grows back. 0 plants " +
                "right up to the stations. Only matters while Felled trees replant themselves is on. This is a server setting.");
            // Any tree that grows here draws at random from the saplings that suit the spot, and
            // gives a tree with no sapling of its own a suitable one if there is one.
            Patches.TreeReplantPatches.Species = Choice(SecCraft, "Tree replant species", "Same tree",
                new string[] { "Same tree", "Any tree that grows here" },
                "Which sapling a felled tree leaves behind. Same tree plants the kind that stood there. Any tree that grows here " +
                "draws one at random from every sapling that suits the land at that spot, so a birch wood can come back mixed " +
                "with beech and oak, and a tree with no sapling of its own gets one that suits the land, if there is one. Only " +
                "matters while Felled trees replant themselves is on. This is a server setting.", null);
            // Scales Tree replant chance by season: doubled in spring, as set in summer and
            // autumn, and zero in winter.
            Patches.TreeReplantPatches.FollowSeasons = Bind(SecCraft, "Tree replanting follows the seasons", false,
                "With Seasons on, the forest grows back with the year: in spring Tree replant chance counts twice, in " +
                "summer and autumn it counts as set, and in winter no sapling is planted at all, the ground is frozen. " +
                "Needs Seasons and Felled trees replant themselves on. This is a server setting.");
            // Break in one hit also applies to stumps that already exist. No stump forgoes the
            // stump's wood and makes replanting happen as soon as the tree falls.
            Content.TreeStumps.Mode = Choice(SecCraft, "Tree stumps", "As in the game",
                new string[] { "As in the game", "Break in one hit", "No stump" },
                "What a felled tree leaves behind. As in the game leaves a stump you chop away. Break in one hit makes " +
                "every stump, old ones too, go with a single hit from a tool that can cut it. No stump means a tree you " +
                "fell leaves no stump at all, so you also miss the bit of wood a stump gives, and Felled trees replant " +
                "themselves plants the sapling as soon as the tree falls. This is a server setting.", "As in the game");
            // Takes prefab names plus the group words trophies, meat, hides, gear, treasure, ores,
            // bars and rarity. Rarity covers loot-rarity items and Jarl gear.
            Content.FloatRules.Floats = Bind("6 - World", "Items that float", "",
                "Items that float on water even with Everything floats off, as a comma list of item prefab names, like " +
                "SerpentScale, IronNails, and these group words: trophies, meat, hides, gear, treasure, ores, bars and " +
                "rarity. Gear is weapons, armour, tools and trinkets, treasure is coins, rubies, amber, amber pearls and " +
                "silver necklaces, and rarity is any piece with a loot rarity step or a Jarl weapon or piece of Jarl gear. " +
                "Empty adds nothing. Read when an item is dropped. This is a server setting.");
            // Wins over both Items that float and Everything floats. To float everything but ore,
            // turn Everything floats on and write ores here.
            Content.FloatRules.Sinks = Bind("6 - World", "Items that sink", "",
                "Items that sink in water, as a comma list of item prefab names and the same group words as " +
                "Items that float. This wins over Everything floats and Items that float, so you can float " +
                "everything but the ore, or sink the wood that the game lets float. Empty sinks nothing " +
                "extra. Read when an item is dropped. This is a server setting.");
        }

        /// <summary>
        /// Binds map sharing and the multiplayer choices. Keep my map to myself and the three
        /// entries passed through Own sit in the quality-of-life section, and the rest are world
        /// settings.
        /// </summary>
        private void BindPackMap()
        {
            // Sharing only ever adds land: nothing is taken from a player's own map. A player who
            // turns Keep my map to myself on, or who leaves, keeps their map as it is. The server
            // saves the shared map in its own file beside the world save.
            Content.MapShare.Mode = Choice("6 - World", "Server map share", "Off",
                new string[] { "Off", "Everyone", "Guild", "Party", "Guild and party" },
                "The server keeps one shared map for the world. What each player explores goes to the server, " +
                "which saves it in its own file beside the world save and hands it back to everyone on the list when " +
                "they join and as they play, so the land your friends found shows on your map the way land from a " +
                "cartography table does. Everyone shares with all players, Guild with your guild, Party with " +
                "your party, and Guild and party with both. Map only at cartography tables holds the shared land back " +
                "until you read a table. It only adds to maps: nothing on anyone's own map is ever taken away, and a " +
                "player who turns Keep my map to myself on, or leaves, keeps their map as it is. Off: as in the game, " +
                "maps are only shared at cartography tables. This is a server setting.", null);
            // Needs Server map share. Only the player who placed a shared marker can remove it, so
            // a lost map gets its markers back on the next join. Removing someone else's marker
            // changes only your own map, and death markers are never shared.
            Content.MapShare.Markers = Bind("6 - World", "Server map shares markers", false,
                "With Server map share on, the markers players place are kept on the server too and shared with the " +
                "same people. The server never forgets a marker by itself: only the player who placed it can take it " +
                "away, so a lost map gets its markers back on the next join. Removing someone else's marker only takes " +
                "it off your own map. Copy markers from map tables off, or a player's own Take markers other players " +
                "left on map tables off, keeps other players' markers off that map. Death markers are never shared. Off: only the " +
                "explored land is shared. This is a server setting.");
            // Bound with Cfg.Bind and not passed through Own, unlike the three entries after it.
            // Its text promises it stays each player's own choice, even on a server that controls
            // player options.
            Content.MapShare.KeepMine = Cfg.Bind("1 - Quality of Life", "Keep my map to myself", false,
                "On a server with Server map share, your explored land and markers stay on your own map and are not sent, " +
                "and nothing shared comes in. Your map keeps everything it already has. This one always stays your own choice, " +
                "even on a server that controls player options.");
            // Own receives the bound entry plus a second argument equal to its default. The text
            // says a server that controls player options supplies the value while a player is
            // connected.
            Content.MultiplayerTweaks.SkipValkyrie = Own(Cfg.Bind("1 - Quality of Life", "Skip the Valkyrie ride", false,
                "A new character starts standing at the start stone instead of riding in on the Valkyrie, and the opening text " +
                "and film for a new world are left out too. On a server that controls player options, the server's value is used while you are connected."), false);
            // Marks tutorials as read only while they are turned off in the game's settings. The
            // add-on's own Hugin news, such as boss warnings, is never marked.
            Content.MultiplayerTweaks.TutorialsRead = Own(Cfg.Bind("1 - Quality of Life", "Tutorials you turned off count as read", false,
                "While Hugin's tutorials are turned off in the game's settings, every tutorial you run into is marked as read, so " +
                "turning them back on later does not bring a flock of old lessons. CysaRa's own news from Hugin, like boss warnings, " +
                "legendary rumours and the first village, is never marked, so it waits for you. On a server that controls player options, " +
                "the server's value is used while you are connected."), false);
            // AcceptableValueList limits the value to the four texts, and a value not in the list,
            // such as a misspelled option, becomes the first one, As in the game, which is also
            // the default given to Own. Bundle together shows one pop up per kind for everything
            // learned within a moment.
            Content.UnlockPopups.Mode = Own(Cfg.Bind("1 - Quality of Life", "New unlock pop ups", "As in the game",
                new ConfigDescription("The pop up in the corner when you learn something new. As in the game shows them all. Hide build " +
                    "pieces skips the ones for new build pieces and crafting stations, so a stack of wood does not bury you in them. Hide all " +
                    "skips the new item, recipe, material and trophy ones too. Bundle together shows everything you learn within a moment as " +
                    "one pop up for each kind, with the names in it, and every entry still goes to your log. You still learn everything, the " +
                    "pop up just stays away. On a server that controls player options, the server's value is used while you are connected.",
                    new AcceptableValueList<string>(
                        "As in the game", "Bundle together", "Hide build pieces", "Hide all"))), "As in the game");
            // Four options control the join shout: heard by everyone with a map mark, nearby only
            // with no mark, party and guild only, or nothing at all.
            Content.MultiplayerTweaks.Arrival = Choice("6 - World", "Arrival message", "As in the game",
                new string[] { "As in the game", "No shout", "Group only", "Off" },
                "What happens when a player joins and shouts I have arrived. As in the game: everyone hears the shout and sees " +
                "it on the map. No shout: it is said out loud for those nearby only, with no mark on the map. Group only: only " +
                "your party and guild members hear it and see where you came in. Off: nothing is said. This is a server setting.", "As in the game");
            // Affects only the trader and start stone icons. With Once you have been there, each
            // player sees a pin only after walking within 50 metres of that place.
            Content.MultiplayerTweaks.PlacePins = Choice("6 - World", "Trader and start stone pins", "As in the game",
                new string[] { "As in the game", "Once you have been there", "Hidden" },
                "The map icons for Haldor, Hildir, the Bog Witch and the start stone. As in the game: they show for everyone as soon " +
                "as the place exists. Once you have been there: each player sees one only after walking within 50 metres of it, so " +
                "finding a trader means something again. Hidden: they never show. Markers players place themselves are never touched. This is a server setting.", "As in the game");
            // Always on and Always off force everyone's PvP and lock the inventory tick box.
            // Always on combined with No friendly fire in groups lets groups fight everyone but
            // their own.
            Content.MultiplayerTweaks.Pvp = Choice("6 - World", "Player versus player", "Players choose",
                new string[] { "Players choose", "Always on", "Always off" },
                "Players choose: as in the game, each player ticks PvP in the inventory. Always on or Always off sets it for " +
                "everyone and locks the tick box. Always on with No friendly fire in groups on makes guilds and parties fight " +
                "everyone but their own. This is a server setting.", "Players choose");
            // Group only limits a ping to the sender's party and guild, and Off stops map pings
            // entirely.
            Content.MultiplayerTweaks.Pings = Choice("6 - World", "Map pings", "As in the game",
                new string[] { "As in the game", "Group only", "Off" },
                "Pings from the map. As in the game: everyone sees them. Group only: a ping reaches only your party and guild " +
                "members. Off: nobody can ping the map. This is a server setting.", "As in the game");
        }
    }
}
