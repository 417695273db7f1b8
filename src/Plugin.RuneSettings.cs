/*
 * Registers this plugin's configuration entries, one private method per group of features, and
 * stores each returned entry in a static field on the class that uses it. On/off values and free
 * text go through the Bind helper. Numbers with a lower and upper bound go through Range, the one
 * multi-option value through Choice, and key bindings straight through Cfg.Bind. Every feature
 * toggle starts false, so nothing changes until it is turned on. The methods only assign fields
 * and share no state, so they do not depend on each other's order.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Utils;
using CysaRa.Content;
using CysaRa.Patches;
using UnityEngine;

namespace CysaRa
{
    public partial class Plugin : BaseUnityPlugin
    {
        // Hall Board and the Bryti who keeps it.
        private void BindPackHall()
        {
            // BepInEx stores each value under its section and key together, so renaming either one
            // makes existing configs fall back to the default. The 8 to 40 m area and the job list
            // exist only in this text, and nothing in the binding limits them.
            HallBoard.Allowed = Bind(SecContent, "Hall Board", false,
                "Adds the Hall Board to the hammer, in the misc tab: a big wooden board full of pinned notes for 12 wood, 2 resin and 2 leather scraps at a workbench. It looks after the area around it, 8 to 40 m, or the whole work area marker it stands in. Press Use on it to write the jobs for your base: Lights (light every torch, sconce and brazier at dusk, put them out at dawn and keep them fuelled), Furnace work (feed smelters and blast furnaces from the chests until they made the bars you asked for), Kitchen (cook so many of one dish and leave a stock of the raw food alone), Fuel (fires, ovens, kilns and the hearth), Fields (harvest, plant again and fill the seed chest), Tames (fill feeders and troughs and pick up what lies around the pens), Repairs (mend damaged pieces with materials from the chests) and Haul (move items from one chest to another). Each job gets a priority, a time of day, its progress and what it is missing, and a stuck job puts a pin on your map. Your companions in the area take the jobs that fit them: gatherers haul, fuel, light and feed, builders repair and run the furnaces, gardeners work the fields and cooks the kitchen. Jobs only use chests inside the area, never locked ones, and leave paused stations alone. Station queues, barracks orders and Stations fuel themselves keep working as before. This is a server setting.");
            // Bound on its own: the text says it only matters when the Hall Board is on, but this
            // call does not check that, so the two toggles can be set in any combination.
            Bryti.Allowed = Bind(SecContent, "Bryti", false,
                "Lets you hire a Bryti at a Hall Board, the old Norse steward who runs a farm for its owner. Open the board and hire him for 50 coins from your bag. He lives at the board and does the light jobs himself: lights, fuel, feeders and hauling. He is not free: every morning he takes his wage in coins from the chests in the board's area, or two meals when there are no coins, and with neither he sits on his hands until you pay. He can't be hurt. Let him go from the board. Only matters when Hall Board is on. This is a server setting.");
            // Range takes the default first, then the lowest and highest allowed values: 10 coins
            // a morning, anywhere from 1 to 100. At the default, hiring for 50 coins and paying
            // five mornings costs 100 coins. The two-meal fallback stays the same whatever this
            // number is.
            Bryti.Wage = Range(SecContent, "Bryti daily wage", 10, 1, 100,
                "How many coins the Bryti takes from the chests in the board's area each morning. With no coins there he takes two meals instead. This is a server setting.");
        }

        // Built pieces a strong blow no longer takes.
        private void BindPackBuildGuard()
        {
            // The only Choice setting in this file. The default "Off" is also the first entry in the options
            // array, and the description explains each option by its exact wording. Any option
            // renamed or added in the array needs the same change in the text.
            BuildGuard.Pieces = Choice(SecBuild, "Protect built pieces from", "Off",
                new[] { "Off", "Creatures", "Players", "Creatures and players", "Everything" },
                "Which hits the pieces players built shrug off. Off is the game's own way. Creatures: monsters and animals cannot hurt your walls, raids included, while players still can. Players: no player can break a built piece with a weapon, a tool or magic, you included, while monsters still can. Creatures and players: neither can. Everything: nothing hurts a built piece at all, fire, falling trees, lightning and the Ashlands included. Taking a piece down with the hammer always works. Wear is not a hit, so rain, water and missing support still go the way Buildings decay in the rain, Wood in water stays sound and Ignore structural stability say. It goes further than Monster damage in wards, which only softens monsters inside a ward. Boats and carts have their own settings. This is a server setting.");
            // Boats have two separate toggles. This one covers every damage source, and the next
            // covers only water knocks. With both on, this wider one already stops everything the
            // narrower one does.
            BuildGuard.BoatsUnhurt = Bind(SecBuild, "Boats take no damage", false,
                "Boats players built take no damage from anything: monsters, players, rocks, the sea floor, waves, capsizing and the boiling Ashlands sea. Off is the game's own way. This is a server setting.");
            // With only this one on, rocks, the sea floor, monsters, capsizing and the Ashlands
            // sea still do damage. Those are exactly what the previous toggle adds.
            BuildGuard.BoatsWaterproof = Bind(SecBuild, "Boats take no water damage", false,
                "Boats no longer take a knock each time they slam down hard on the water in rough seas, and never wear down from being wet. Rocks, the sea floor, monsters, capsizing and the Ashlands sea still hurt them the game's way, and Boats take no damage stops those too. Off is the game's own way. This is a server setting.");
            // Carts mirror the boat pair: this is the all-sources switch, and the next is the
            // water-only one.
            BuildGuard.CartsUnhurt = Bind(SecBuild, "Carts take no damage", false,
                "Carts players built take no damage from anything: monsters, players, rocks, falls and bumps. Off is the game's own way. This is a server setting.");
            // Applies only while the cart is in water, floating or sunk. Once it is out, bumps
            // count again and only the previous toggle stops them.
            BuildGuard.CartsWaterproof = Bind(SecBuild, "Carts take no water damage", false,
                "A cart standing in water, floating or sunk, takes no knocks from the river bed or the shore and never wears down from being wet. Out of the water it bumps and breaks the game's way, and monsters and players can still hurt it anywhere; Carts take no damage stops those too. Off is the game's own way. This is a server setting.");
            // Free text rather than a ranged number. The material:number format, the nine material
            // names and the 0.25 to 5 bound are not checked by this binding and are left to
            // whatever reads the string. For example, "stone:2, wood:1.5" doubles stone, adds half
            // again to wood and leaves the other seven materials alone.
            MaterialSupport.Strength = Bind(SecBuild, "Support strength by material", "",
                "How much weight each material carries where it stands on firm ground, one material at a time. Write material:number split with commas, like stone:2, wood:1.5. The materials are wood, corewood, stone, iron, marble, grausten, ancient, ice and timber. 2 is twice as strong, so a tower of it stands taller and heavier pieces can rest on it, and 0.5 is half. Numbers run from 0.25 to 5. Empty changes nothing. It works on top of Structural support multiplier, and Ignore structural stability still switches support off entirely. This is a server setting.");
            // Same format and bounds as the strength string, but a separate entry. A material can
            // therefore reach further without getting stronger, or the reverse. wood:1.5 on its
            // own stretches wood's reach by half and leaves its strength untouched.
            MaterialSupport.Reach = Bind(SecBuild, "Support reach by material", "",
                "How far each material carries weight before it needs something under it, one material at a time, on top of Structural support multiplier. Write material:number split with commas, like wood:1.5, iron:2. The materials are wood, corewood, stone, iron, marble, grausten, ancient, ice and timber. 1.5 lets that material reach half as far again and 0.5 half as far. Numbers run from 0.25 to 5. Empty changes nothing. This is a server setting.");
            // By this text only placement changes. Whether a fire under a roof keeps burning is
            // still decided by the two other settings it names.
            BuildGuard.FiresOnWood = Bind(SecBuild, "Fires on wooden floors", false,
                "The campfire and the bonfire can be built on wooden floors and other wooden pieces, which the game refuses. Only where they may stand changes: Fire needs open space above and Smoke size still decide whether a fire under a roof keeps burning. Off is the game's own way. This is a server setting.");
            // Works independently of the previous toggle, as a second way to put a fire on wood.
            // Turning it off only removes the recipe, so floors already built stay standing.
            HearthFloor.Enabled = Bind(SecBuild, "Raised hearth floor", false,
                "Adds a raised hearth floor to the hammer, in the furniture tab: a 2 by 2 bed of stone half a metre high for 10 stone and 2 wood at a workbench. Lay it on a wooden floor and a campfire, bonfire or hearth can stand on it, even with Fires on wooden floors off, so a longhouse gets its fire pit without a stonecutter. It counts as stone for fires but bears its weight like wood, so it stays up on a wooden floor where plain stone would crack. Off takes it out of the build menu; ones already built stay. This is a server setting.");
            // The two caps bound a single press. On a 3000-piece building the walk stops after
            // 2000 pieces, and the mending stops after 200, or sooner if stamina runs out. Unlike
            // the other entries, the field lives on a patch class.
            AreaRepairPatches.RepairJoined = Bind(SecBuild, "Repair connected pieces", false,
                "One press of repair with the hammer also mends every damaged piece joined to the one you repair, walking from piece to touching piece through the whole building, up to 2000 pieces walked and 200 mended a press. Each piece costs the same stamina, eitr and hammer wear as repairing it on its own, needs the workbench or forge it was built at in range, and is never touched inside somebody else's ward. The sweep stops when you run out of stamina. It works alongside Area repair radius, and one press does both. Off is the game's own way, one piece per press. This is a server setting.");
        }

        // The Vatnsmunnr spray and the Skotbelgr cannon.
        private void BindPackRuneWater()
        {
            // The section here is a literal string, unlike the SecContent and SecBuild constants.
            // BepInEx files each entry under the exact section text, so any spelling different
            // from the other "0 - Features" entries would start a separate section. One mouth
            // spraying four seconds at 2 units a second burns 8 units, so a 120-unit Device
            // Battery gives 15 sprays, and fewer with several mouths.
            RuneArms.Water = Bind("0 - Features", "Rune water mouth", false,
                "Adds the Vatnsmunnr, a Dvergr water mouth made at a forge once Bonemass is dead. Use it on a ship's helm while you look where you want it: the bow on a karve, or the bow, port or starboard side on a longship. Press the Rune spray key while you steer and each water mouth on the ship sprays for four seconds, burning 2 units a second from the battery in the power socket. You can also build it with the hammer as a standing water mouth next to a Battery Post and use it to spray. The water puts out spreading fire, fires that can be turned off go out like in rain, and a campfire or hearth loses its fuel, but only where you can use the ward. Creatures it hits get wet, which puts out burning, and are pushed back gently without harm. Players, tames and village folk are never pushed. Needs Dvergr rune devices and Device batteries on. Off hides the recipe and the piece and the water mouths do nothing, but fitted ones stay on the ship. This is a server setting.");
            // At 8 units a shot, a 120-unit Device Battery fires 15 rocks and a 400-unit Big
            // Device Battery fires 50. With at least 2 seconds between shots, the small battery
            // lasts about half a minute of steady fire.
            RuneArms.Cannon = Bind("4 - Combat", "Rune cannon", false,
                "Adds the Skotbelgr, a Dvergr rock cannon made at a level 2 forge once Bonemass is dead. Use it on a ship's helm while you look where you want it: the bow on a karve, or the bow, port or starboard side on a longship. Look the way a cannon faces and press the Rune cannon key while you steer to fire a rock. Each shot burns 8 units from the battery in the power socket, and the cannon rests 2 seconds between shots. A rock hits for 45 blunt damage and knocks back. Other players are only hit when both of you have PvP on, the same as with arrows. Buildings and ships take no damage unless Rune cannon hits buildings is on. Needs Dvergr rune devices and Device batteries on. Off hides the recipe and the cannons do nothing, but fitted ones stay on the ship. This is a server setting.");
            // A separate toggle, so cannon rocks stay harmless to buildings and ships even when
            // the cannon itself is on.
            RuneArms.Buildings = Bind("4 - Combat", "Rune cannon hits buildings", false,
                "On, Skotbelgr rocks damage buildings and ships like any other hit. Off, a rock that lands on a building or a ship does it no damage. Needs Rune cannon on. This is a server setting.");
            // Key bindings skip the Bind helper and go straight to Cfg.Bind, and unlike every
            // other entry here their text has no server-setting note. KeyboardShortcut.Empty has
            // no main key, so the spray has no key until a player sets one.
            RuneArms.SprayKey = Cfg.Bind("10 - Sailing", "Rune spray key", KeyboardShortcut.Empty, "Press it while you steer a ship with a Vatnsmunnr to spray water for four seconds. Each water mouth burns 2 units a second from the battery in the power socket. Empty turns the key off.");
            // A separate entry from the spray key, bound the same way and also starting empty.
            RuneArms.ShootKey = Cfg.Bind("10 - Sailing", "Rune cannon key", KeyboardShortcut.Empty, "Press it while you steer a ship with a Skotbelgr to fire the cannon that faces where you look. Each shot burns 8 units from the battery in the power socket. Empty turns the key off.");
        }

        // The rune devices, their batteries, lights and stakes,
        // and the contraption parts.
        private void BindPackRunes()
        {
            // Master toggle for the rune family. Most entries below say they need it, but none of
            // those bindings reads it, so any of them can be on while this is off. At three jumps
            // per Surtling core, ten cores in the bag cover thirty Leapshield jumps.
            RuneDevices.Enabled = Bind("0 - Features", "Dvergr rune devices", false,
                "Adds Dvergr rune devices that run on Surtling cores and Device Batteries. The Leapshield, made at a forge with one upgrade once Bonemass is dead: hold block with it and press the Leapshield key to jump high into the air, then keep holding block to glide down slowly with no fall damage. One Surtling core gives three jumps and it takes them from your bag by itself. The Eldflaug, a rune rocket made at the forge once the Elder is dead: use it on a ship's helm to fit it at the stern, seat a Device Battery there too, and press the Rune burst key while you steer for a three second push. The rocket needs Device batteries on to fire. Off hides the recipes and the devices do nothing, but fitted rockets and seated batteries stay on the ship. This is a server setting.");
            // Height in metres: default 12, allowed from 6 to 20. It sits in the player section,
            // while the device itself is switched on under features.
            RuneDevices.LeapHeight = Range(SecPlayer, "Leapshield height", 12f, 6f, 20f, "How high, in metres, one Leapshield jump throws you. Needs Dvergr rune devices on. This is a server setting.");
            // Bound into the player section next to the height it goes with. It starts empty, so
            // the jump has no key until one is set.
            RuneDevices.LeapKey = Cfg.Bind(SecPlayer, "Leapshield key", KeyboardShortcut.Empty, "Press it while you hold block with the Leapshield to jump. Empty turns the key off.");
            // A plain multiplier: the default 1 is the normal push, the lowest value 0.25 gives a
            // quarter of it, and the highest value 2 doubles it.
            RuneDevices.RocketStrength = Range("10 - Sailing", "Rune rocket strength", 1f, 0.25f, 2f, "How hard the Eldflaug pushes a ship during a burst. 2 pushes twice as hard as 1. Needs Dvergr rune devices on. This is a server setting.");
            // A speed ceiling in metres a second that, by the bellows text, the Vindbelgr obeys as
            // well. At the default 14, a ship already moving at 14 m/s gets no more push from
            // either device.
            RuneDevices.TopSpeed = Range("10 - Sailing", "Rune device top speed", 14f, 6f, 24f, "The fastest, in metres a second, a rune rocket pushes a ship. Once a ship goes this fast the rocket stops pushing it any faster. Needs Dvergr rune devices on. This is a server setting.");
            // At 20 units a burst, a 120-unit Device Battery fires six bursts and a 400-unit Big
            // Device Battery fires twenty.
            RuneDevices.BurstKey = Cfg.Bind("10 - Sailing", "Rune burst key", KeyboardShortcut.Empty, "Press it while you steer a ship with an Eldflaug to fire a burst. Each burst burns 20 units from the battery in its power socket. Empty turns the key off.");
            // The text says these batteries and the rune devices each need the other, but neither
            // binding checks that. Charge only comes from cores at 60 units each. Filling a
            // 120-unit battery therefore takes two cores, and a 400-unit one takes seven (420
            // units).
            DeviceBattery.Enabled = Bind("0 - Features", "Device batteries", false,
                "Adds batteries that power the Dvergr rune devices, with nothing shared with the Lantern Ring. The Device Battery holds 120 units and is made at a level 2 forge once Bonemass is dead. The Big Device Battery holds 400 units and needs a level 3 forge once Moder is dead. Use a battery on a ship's helm or on a cart to seat it in the power socket. Using another one swaps them and gives you the old one back with what is left in it. Each Eldflaug burst burns 20 units, and with no battery or too little charge it does not fire. The Battery Post is built with the hammer at a workbench and holds two batteries. Use a Surtling core on it to add 60 units, and use the post to take a battery out. Nothing charges by itself. Needs Dvergr rune devices on. Off hides the recipes and the post, and seated batteries keep their charge. This is a server setting.");
            // The five minutes follow from the text's own numbers: one core adds 60 units, and 60
            // divided by 0.2 a second is 300 seconds. Turning this off also darkens lights already
            // built, unlike the toggles that only leave the hammer.
            RuneLights.Enabled = Bind("0 - Features", "Rune lights", false,
                "Adds the Runaljos, a rune light built with the hammer at a workbench once Bonemass is dead. It takes its power from a Battery Post within 8 m and burns 0.2 units a second while it is lit, so one Surtling core at the post keeps it lit for 5 minutes. With no power nearby it goes dark by itself, and you can switch it off by hand to save the battery. Needs Dvergr rune devices and Device batteries on. Off hides it from the hammer, and lights already built go dark. This is a server setting.");
            // The only device here that needs no power, so it depends on Dvergr rune devices but
            // not on batteries. Its 3 m reach to a boat or cart is fixed in the text and has no
            // setting.
            RuneStakes.Enabled = Bind("0 - Features", "Rune stakes", false,
                "Adds the Stikill, a stake built with the hammer at a workbench once the Elder is dead. Build it within 3 m of a raft, a karve, a skiff or a cart and it holds that boat or cart where it is, so nothing drifts off or rolls away. It needs no power. A cart you hitch up can still be pulled away, and a boat stays put until you take the stake down with the hammer. Needs Dvergr rune devices on. Off hides it from the hammer, and stakes already built hold nothing. This is a server setting.");
            // At 1 unit a second, a 120-unit battery runs the bellows for 120 seconds, the two
            // minutes the text gives, and a 400-unit battery runs it for about six and a half
            // minutes. It shares the back socket with the Eldflaug and obeys the top speed entry
            // above.
            RuneFan.Enabled = Bind("0 - Features", "Rune bellows", false,
                "Adds the Vindbelgr, wind bellows made at a forge once the Elder is dead. Use it on a ship's helm or on a cart to fit it at the back, where the Eldflaug goes, and seat a Device Battery there too. Press the Rune bellows key to start it and again to stop it. It gives a steady push with no wind and burns 1 unit a second, so a full Device Battery runs it for 2 minutes, and it stops by itself when the battery is empty. It never pushes past Rune device top speed, and does nothing while the ship is anchored, moored or held by a stake. Needs Dvergr rune devices and Device batteries on. Off hides the recipe, and fitted bellows stay on the ship but do nothing. This is a server setting.");
            // Unlike the burst and cannon keys, this one toggles: one press starts the bellows and
            // the next stops them. It also works standing by a cart, not only at a ship's helm.
            RuneFan.Key = Cfg.Bind("10 - Sailing", "Rune bellows key", KeyboardShortcut.Empty, "Press it while you steer a ship, or stand by a cart, with a Vindbelgr to start or stop it. It burns 1 unit a second from the battery in its power socket. Empty turns the key off.");
            // An add-on to a running Vindbelgr rather than a device of its own, so it adds nothing
            // to the hammer. Each carried power costs battery on top of the bellows' own 1 unit a
            // second, so a full battery then lasts less than two minutes.
            RuneGust.Enabled = Bind("0 - Features", "Rune bellows blast", false,
                "On, a running Vindbelgr also blows a cone of wind out of its back, about 8 m long. The wind shoves foes, loose items and light carts away, and it never pushes players, tames or villagers. A Rune mouth fitted on the same ship, or standing within 3 m of the bellows, sends its power down the wind: fire burns, frost chills, lightning shocks, the light beam burns the dead harder, and water puts out fires and soaks foes. Fire and water together only make steam, and water makes the lightning reach further. Each carried power costs extra battery on top of the 1 unit a second. Buildings only burn when Rune flame burns buildings is on. Needs Rune bellows on. This is a server setting.");
            // The part limits exist only in the text: at most 32 parts, all within 16 m. Every
            // running part draws from the one battery in the cradle, so each bellows, mouth or
            // light added shortens a run.
            Contraptions.Enabled = Bind("0 - Features", "Contraptions", false,
                "Lets the Rune Hand glue things together into a contraption that moves as one, like the constructs in Zelda. Put down a piece you carry so it touches another piece and the two become a contraption. Glue on more planks, beams, stone, or the new part pieces from the hammer: a wheel, a battery cradle, a bellows, a lift bladder, a glider wing, a fuse bomb, a water mouth and a shock stone. Seat a Device Battery in the cradle and use the contraption, or press the Rune bellows key near it, to run everything on it at once: bellows push the way they face, water mouths spray, shock stones strike nearby foes and the Runaljos lights come on. Hold the Rune lift key near one with lift bladders to lift it. Wings make it glide once it is in the air and moving, wheels let it roll, wood floats and stone sinks, and a hard knock sets off any fuse bomb on it, bigger with a fuller battery and tamed by a running water mouth. Aim the Rune Hand at a part and press the Grab key to take it off again. Type contraption save <name> in the console while you look at one to keep it, and contraption spawn <name> to build it again for its materials. A contraption holds at most 32 parts within 16 m. Needs Grab and glue and Dvergr rune devices on, and the devices need Device batteries. This is a server setting.");
            // Running costs add up per part. A steering stone at 0.5, a hover stone at 1 and a
            // level stone at 0.2 units a second draw 1.7 together. A 120-unit Device Battery then
            // lasts about 70 seconds before any bellows run.
            RuneMove.Enabled = Bind("0 - Features", "Rune motion stones", false,
                "Adds six more parts for contraptions, built with the hammer at a workbench. The Leidarsteinn is a steering stone: stand on the contraption while it runs and it turns the way you look, or press A and D near it, for half a unit a second while you steer. The Svifsteinn is a hover stone that holds the contraption 1.5 m over the ground for 1 unit a second, but only near the ground, so it is no balloon. The Jafnsteinn is a level stone that calms pitch and roll on any contraption, in the air too, for 0.2 units a second. The Fylgivagn is a homing crate that makes the contraption follow whoever glued it and stop 4 m away, for half a unit a second. The sled runner is a low friction floor, so a contraption slides along on one or two runners, and the big Hvel is a wheel half as big again as the small one. Needs Contraptions, Dvergr rune devices and Device batteries on. Off hides the parts from the hammer, and ones already glued on do nothing. This is a server setting.");
            // Wheel drive costs a quarter unit a second for each wheel on the ground. Four
            // grounded wheels therefore draw 1 unit a second, as much as a running bellows.
            RuneFeel.Lively = Bind("0 - Features", "Lively contraptions", false,
                "Makes contraptions act more like real machines. Bellows and rockets push from where they sit, so one on the side turns the body and two facing apart spin it. Wheels grip the ground so the body goes where they point instead of sliding sideways, and while the body runs on a battery the wheels drive it themselves, a quarter unit a second for each wheel on the ground. Hit a contraption with a weapon or an arrow to start or stop it. Put a piece down to glue it and it squares up with what you glue it to and closes the gap, so planks line up flush. Needs Contraptions on. This is a server setting.");
            // Two parts behind one toggle with different boss gates: the stake after Eikthyr and
            // the spring after the Elder. The spring needs no battery, so it works on a
            // contraption with an empty cradle.
            RuneFeel.Parts = Bind("0 - Features", "Rune springs and stakes", false,
                "Adds two more parts for contraptions, built with the hammer at a workbench. The Fjodr is a spring: start the contraption or hit it and the plate shoots out, so it throws the contraption off the ground or a wall it faces, and throws you up about 4 m if you stand on the plate. It needs no battery and rests 2 s between throws. A light contraption goes about 6 m up, a heavy one less, more springs throw more. The Stikill part is a stake: when its point touches the ground, a wall or a building it holds the contraption there, and the contraption can only turn round the stake, so a stake and a bellows make a windmill. Grab the contraption with the Rune Hand to pull it loose. Needs Contraptions on. The spring comes once the Elder is dead, the stake once Eikthyr is dead. Off hides the parts from the hammer, and ones already glued on do nothing. This is a server setting.");
            // At 1 unit a second, a 120-unit Device Battery gives two minutes of following. The 12
            // m knock range is measured from the player, not from the head. At 15 blunt every 2
            // seconds, the knock comes to 7.5 damage a second.
            RuneRest.Heads = Bind("0 - Features", "Rune construct heads", false,
                "Adds the Smidshofud, a stone construct head built with the hammer at a workbench once Bonemass is dead, for 8 stone, 4 copper and 2 Surtling cores. Glue it onto a contraption that has a Device Battery in its cradle and start the contraption: it rolls or drifts after whoever glued it, keeps about 3 m back, and gives any monster within 12 m of you a light knock of 15 blunt every 2 seconds. It carries a hold of 10 slots, as much as a wood chest: hold Shift and press use on the contraption to open it. Only a Device Battery powers it, never a ring. It never touches players or tames, and it stops when the battery runs dry. It burns 1 unit a second while it follows. Taking the head off spills the hold onto the ground. Needs Contraptions on. This is a server setting.");
        }

        // Dragons from egg to saddle, their incubator and nest,
        // camp tents and the two crafting stations.
        private void BindPackIncubator()
        {
            // The saddle depends on two entries: this one adds it at all, and the next removes the
            // Queen requirement. A whelp that is still growing refuses the saddle, and under
            // Dragon raising it also needs a bond of 50.
            WildDragonRide.Enabled = Bind("0 - Features", "Dragon riding", false,
                "A grown dragon whelp takes a Dragon saddle, forged at a level 4 forge from carapace, linen thread, black metal and eitr once this world has beaten the Queen. Use the saddle on the grown whelp and climb on with the use key. Hold jump and it takes off and climbs, steer with the camera and forward, let go of jump and it glides along, hold crouch to come down, and it lands by itself close to the ground. Flying costs saddle stamina and climbing costs more, so an empty mount sinks back to the ground. Getting off in the air puts you down on the ground under it. A whelp that is still growing will not take the saddle. Off, as it starts, keeps the saddle out of the forge. Needs Mounts and Baby dragons on. This is a server setting.");
            // Only the boss gate changes. With both this and Dragon riding on, a level 4 forge and
            // the listed materials are all a saddle takes.
            WildDragonRide.NoQueen = Bind("0 - Features", "Dragon saddle without the Queen", false,
                "Lets the Dragon saddle be forged before this world has beaten the Queen, so riders can take a grown whelp up into the sky sooner. The cost, the forge level and everything else about the saddle stay the same. Off, as it starts, keeps the Queen as the gate. Needs Dragon riding on. This is a server setting.");
            // At growth speed 1, each stage lasts three in-game days while the whelp is fed. Wrong
            // weather halves the pace, so a stage spent entirely in bad weather stretches to six
            // days. The bond thresholds, 50 and 75, and the 20 to 80 metre flight range are fixed
            // in this text.
            DragonRaise.Enabled = Bind("0 - Features", "Dragon raising", false,
                "Turns raising a dragon whelp into a long project. A whelp grows through five stages, hatchling, whelp, juvenile, young dragon and grown, and each stage takes three in-game days while it is fed. It grows at half pace in the wrong weather for its kind: Black Forest and Plains whelps want it dry and warm, Swamp whelps want it warm, Frost whelps want the cold and no fire close by, Mistlands whelps hate freezing nights and Ashlands whelps want a fire close by or the Ashlands. Pet it with the use key once a day and that day it grows faster. Feeding and petting build its bond, hunger wears the bond down, and a whelp left hungry for a whole day loses some of its growth but never a stage. It needs a bond of 50 to grow past the whelp stage and to take the Dragon saddle, and 75 to fly. A young dragon glides when you jump off a height, a grown one climbs, and every hour in the air lets it fly higher and faster, from 20 up to 80 metres. Off, as it starts, keeps the old quick growth. Needs Baby dragons on. This is a server setting.");
            // At riding level 5 the bonus is five times 5 percent, the 25 percent cap the text
            // names. It applies on top of health reaching half the wild kind's and damage reaching
            // up to twice a whelp's.
            DragonMight.Enabled = Bind("0 - Features", "Dragons grow stronger", false,
                "A tame dragon whelp gets stronger as it grows, not only bigger. Its health climbs from a whelp's to half of its wild kind's by the time it is grown, its bites, claws and breath hit up to twice as hard, and its bites and claws reach as far as its grown body does. Every riding level it earns under the saddle adds 5 percent more health and damage, up to 25 percent at level 5. Off, as it starts, leaves a whelp with a whelp's health, damage and reach at every size. Needs Baby dragons on. This is a server setting.");
            // The cooldown shortens with each stage: 16, 10 and then 8 seconds. Breath on the
            // attack key while saddled depends on Dragon riding, not on this toggle, so turning
            // this off only quiets a following dragon.
            DragonBreath.Enabled = Bind("0 - Features", "Tame dragon breath", false,
                "A tame dragon from the Juvenile stage on breathes its kind's breath at foes while it follows you: fire, poison, frost, lightning, or the wind wyvern's gust. A Juvenile breathes weakly every 16 seconds, a Young one every 10 seconds and a grown one every 8 seconds and hardest, and Dragons grow stronger adds to it. A saddled dragon breathes where you look on the attack key and bites or claws on the secondary attack whether this is on or off, as long as Dragon riding is on; a breath costs 15 saddle stamina and waits for its cooldown. It never hurts players or other tames. Off, as it starts, leaves a following dragon with bites and claws as before. Needs Baby dragons on. This is a server setting.");
            // Divides the three-day stage. At 1 a stage takes three days, at 2 one and a half, and
            // at 0.5 six. The bounds give 30 days at 0.1 and 0.6 days at 5.
            DragonRaise.Speed = Range("6 - World", "Dragon growth speed", 1f, 0.1f, 5f, "How fast a whelp grows while Dragon raising is on. 1 is three in-game days a stage, 2 is twice as fast and 0.5 is half as fast. This is a server setting.");
            // Catch-up is capped twice: by how long the last meal would have lasted, and at one
            // stage per load. A whelp whose last meal lasted one day and that was left for a week
            // catches up at most one day of growth.
            WhelpsAway.Enabled = Bind("6 - World", "Whelps grow while you are away", false,
                "A dragon whelp only grows while someone is close enough for its area to be loaded, so it stands still while you are out exploring. With this on, when its area loads again it catches up on the growth it would have had, but only for as long as its last meal would have lasted, the same rule Tames live on while you are away uses, and never more than one stage at a time. It works without Tames live on while you are away and never tames or breeds anything. Off leaves whelps growing only while someone is near. Needs Baby dragons on. This is a server setting.");
            // Warmth is kept, not reset. An egg warmed for 40 minutes, taken out and laid back in
            // needs only 20 more minutes to hatch.
            DragonIncubator.Enabled = Bind("0 - Features", "Dragon egg incubator", false,
                "Adds the Dragon Egg Incubator to the hammer, built at a workbench: a standing brazier on a stone base with a pillar beside it. Lay a wild dragon egg in its fire and keep the fire fed with wood, coal or Surtling cores. The egg glows brighter as it grows, a small figure of its dragon stands on the pillar, and the whelp hatches right there after an hour of warmth. If the fire goes out the egg just waits and never starts over, and an egg you take out keeps its warmth for later. Look at it to see if the egg is warm and how long is left. Needs Baby dragons on. This is a server setting.");
            // Upgrade levels run from 1 to 4, and the level travels with the bundle when the camp
            // is packed. Turning the feature off hides pitched camps rather than removing them.
            CampTents.Enabled = Bind("0 - Features", "Camp tents", false,
                "Adds the camp bundle, made at a workbench. Use it on open ground and it unpacks a small tent with a cooking fire and a bedroll in one go, no building materials needed. The tent counts as a roof, so you can rest, cook and sleep in the rain, and the bedroll sets your spawn. Upgrade the bundle at the workbench like gear, up to level 4, each level asking for pricier materials from later biomes: level 2 gives more comfort and keeps the fire side sheltered too, level 3 adds a mending kit that repairs workbench and forge gear up to its level, level 4 adds a calm ward so creatures leave whoever sleeps in the camp alone, though raids and bosses still come. Hold use on the tent to pack it back into the bundle at the same level. Food left on the spit drops, a full bag drops the bundle beside the tent, and it won't pack while someone sleeps there. One camp per player, and only its owner or an admin can pack it. Off hides the recipe and every pitched camp. This is a server setting.");
            // Healing on the nest is three times faster only while the dragon is fed and not
            // fighting. The 8 metre reach decides which spot a staying dragon keeps to: inside it,
            // the nest replaces the spot where it was left.
            DragonNest.Enabled = Bind("0 - Features", "Dragon nest", false,
                "Adds a dragon nest to the hammer, under Furniture, for 12 wood and 4 deer hide at a workbench: a straw bed inside a ring of logs, wide enough for a grown dragon. A tame dragon resting on it heals three times as fast as anywhere else, as long as it is fed and not fighting, and a whelp on its nest stays dry in the rain as if it had a roof over it. Tell a dragon to stay within 8 metres of a nest and it keeps to the nest instead of the spot where you left it. Needs Baby dragons on. Off takes it out of the build menu and nests already built go quiet. This is a server setting.");
            // Making sea charts also needs the Sea charts setting. With that setting off, this
            // toggle only adds the table to the hammer.
            CraftStations.ChartEnabled = Bind("0 - Features", "Chart table", false,
                "Adds the Chart Table to the hammer, built at a workbench: a pale table with a hide map, a quill and ink on it. With Sea charts on it makes sea charts from deer hide, coal and chitin. This is a server setting.");
            // A second place to make two forge items, using the forge's materials and boss gates,
            // so it brings no new items and no earlier access.
            CraftStations.BenchEnabled = Bind("0 - Features", "Rune bench", false,
                "Adds the Rune Bench to the hammer, built at a workbench: a dark table with Surtling cores and a soft blue glow. It makes the Leapshield and the Eldflaug from the same things as the forge, once the same bosses are dead. Needs Dvergr rune devices on. This is a server setting.");
        }

        // Lift bladders and fuse bombs for ships, carts and throws.
        private void BindPackRuneAir()
        {
            // Rising at 3 metres a second reaches the 12 metre ceiling in four seconds, which
            // costs 2 units at half a unit a second. A full 120-unit battery covers 240 seconds of
            // lifting.
            RuneAir.LiftEnabled = Bind("0 - Features", "Rune lift bladders", false,
                "Adds the Loftbelgr, a lift bladder made at a level 2 forge once Moder is dead. Use it on a ship's helm or a cart to fit it, seat a Device Battery there, then hold the Rune lift key to rise 3 metres a second, up to 12 metres over the ground or the sea. It burns half a unit a second and stops when you let go or the battery runs dry, then sinks back down slowly. Needs Dvergr rune devices and Device batteries on. This is a server setting.");
            // A held key rather than a toggle. It works from a ship you steer, a ship you stand
            // on, or beside a cart. Contraptions with lift bladders listen to the same key.
            RuneAir.LiftKey = Cfg.Bind("10 - Sailing", "Rune lift key", KeyboardShortcut.Empty, "Hold it while you steer or stand on a ship with a Loftbelgr, or next to a cart with one, to lift it. Empty turns the key off.");
            // Takes its 10 units from a Device Battery carried in the bag, not one seated in a
            // socket, so a 120-unit battery gives twelve throws. The 4 metre blast breaks only
            // rock and wood.
            RuneAir.BombEnabled = Bind("0 - Features", "Rune fuse bombs", false,
                "Adds the Eldkoll, a fuse bomb made at a level 2 forge once Bonemass is dead. Throw it and it takes 10 units from a Device Battery in your bag, burns for 3 seconds, then breaks rock and wood within 4 metres. It never hurts players, creatures, tames, companions, villagers, ships, carts or anything built. Needs Dvergr rune devices and Device batteries on. This is a server setting.");
        }
    }
}
