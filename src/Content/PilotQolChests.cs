/*
 * Runs nine in-game checks on the container settings, one after another, through a coroutine that
 * hands each check to TestPilot.Run. The checks look settings up in Plugin.Settings. They spawn
 * three wooden chests ahead of the player, change the container settings step by step through
 * PilotKit.Cfg, and compare what crafting, ground pickup and pocket storing then see against
 * counts that follow from what Build put in the chests. A changed setting is only read after
 * Settle has waited. Checks that change settings or spawn objects undo that at the end, most of
 * them in a finally block so a failed expectation still cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    // the crafting chest rules, and chests that take what is dropped near them.
    internal static class PilotQolChests
    {
        /// <summary>
        /// the suite key in TestPilot.Suites, and the first argument of every Run.
        /// </summary>
        private const string S = "qolchests";
        /// <summary>
        /// the config section that every Set call writes to.
        /// </summary>
        private const string Containers = "8 - Containers";
        private const string NameKey = "MP_ChestName";
        /// <summary>
        /// the order matters: the first four are the crafting settings that CraftRules saves with
        /// Take(4), indices 4 to 6 are the store settings that StoreRules saves with
        /// Skip(4).Take(3) and restores as Keys[4 + i], and the last is the tree setting.
        /// </summary>
        private static readonly string[] Keys = new[] {
            "Crafting chest rules", "Crafting skips these chests", "Crafting only uses these chests", "Crafting chest items",
            "Chest store rules", "Chests take from the ground", "Chests take from your pockets", "Plant every tree" };
        /// <summary>
        /// English is not listed because a key is its own English name; English is only checked for
        /// tokens, further down in Words.
        /// </summary>
        private static readonly string[] Languages = new[] { "Russian", "Spanish", "Portuguese_Brazilian", "Italian" };
        // the settings that moved class: they must be in the real add-on config.
        private static readonly string[] Moved = new[] {
            "Rain wear multiplier", "Rain spares these pieces", "Buildings decay in the rain",
            "Everything floats", "Items that float", "Items that sink", "Weapons in water",
            "Item drawers", "Item drawer capacity", "Item drawer cost",
            "Tar collector", "Feather collector", "Guck collector", "Collector capacity",
            "Collectors fill a chest beside them", "Tar collector minutes", "Use items in water" };

        internal static void Register()
        {
            // a second registration replaces the first under the same key.
            TestPilot.Suites[S] = Suite;
        }

        private static System.Collections.IEnumerator Suite(TestPilot t)
        {
            // each yield waits for that check to finish, so the checks run in this order and share
            // one world.
            yield return t.Run(S, "1 the new settings exist, start off and read in five languages", Words);
            yield return t.Run(S, "2 rain, float, swim, drawer and collector settings are in the add-on", Classed);
            yield return t.Run(S, "3 crafting skips, only-uses and per item rules", CraftRules, 240f);
            yield return t.Run(S, "4 chests take from the ground and from pockets by rule", StoreRules, 240f);
            yield return t.Run(S, "5 tree saplings, any biome", Trees, 120f);
            yield return t.Run(S, "6 drawers and collectors are vanilla pieces, off unless asked", Pieces);
            yield return t.Run(S, "7 rain and float settings act", Tweaks, 120f);
            yield return t.Run(S, "8 chest scan cost: time and garbage with every rule on", Cost);
            // Frames needs the TestPilot itself, so a lambda adapts it to the one-argument shape
            // the other checks have.
            yield return t.Run(S, "9 frame time with the chest rules on", c => Frames(t, c), 120f);
        }

        // --- settings, translations and class ---------------------------------------------------

        private static ConfigEntryBase Entry(string section, string key)
        {
            var d = new ConfigDefinition(section, key);
            // returns null, not an exception, when the settings are not loaded yet or the pair is
            // not defined.
            return Plugin.Settings == null || !Plugin.Settings.ContainsKey(d) ? null : Plugin.Settings[d];
        }
        private static string SectionOf(string key)
        {
            // a linear scan in which the first section holding that key wins; null when no section
            // has it.
            foreach (var d in Plugin.Settings.Keys) if (d.Key == key) return d.Section;
            return null;
        }

        private static void Words(TestPilot.Check c)
        {
            // reads a private static dictionary, keyed by language code and then by setting key,
            // through reflection; if the field holds another type the cast gives null and every
            // description lookup below fails.
            var more = AccessTools.Field(typeof(SettingWords), "MoreDescriptions").GetValue(null)
                as Dictionary<string, Dictionary<string, string>>;
            foreach (var key in Keys)
            {
                var section = SectionOf(key);
                var entry = section == null ? null : Entry(section, key);
                // Expect returns whether its condition held, so a missing setting fails once and
                // the rest of its checks are skipped rather than failing on a null entry.
                if (!c.Expect(entry != null, key + " is not a setting")) continue;
                // a bool counts as off when its default is false, and anything else when its
                // default, read as a string, is null or empty: a default of "x" is on, while a
                // default of 5 reads as null and so counts as off.
                bool off = entry.DefaultValue is bool b ? !b : string.IsNullOrEmpty(entry.DefaultValue as string);
                c.Expect(off, key + " does not start off");
                // the entry must be one QolMode keeps and must also belong to the config file
                // QolMode.Real.
                c.Expect(QolMode.Keeps(section, key) && entry.ConfigFile == QolMode.Real,
                    key + " is not in the real add-on config");
                foreach (var lang in Languages)
                {
                    var name = SettingWords.NameIn(lang, key);
                    var code = SettingWords.CodeOf(lang);
                    string tip;
                    Dictionary<string, string> codeWords;
                    string m;
                    // null when any of the three lookups fails.
                    tip = more != null && more.TryGetValue(code, out codeWords) && codeWords.TryGetValue(key, out m) ? m : null;
                    // a name equal to the key means no translation was found.
                    c.Expect(!string.IsNullOrEmpty(name) && name != key, key + " has no name in " + lang);
                    // the description must be longer than 40 characters, so a stub or a missing
                    // description fails.
                    c.Expect(!string.IsNullOrEmpty(tip) && tip.Length > 40, key + " has no text in " + lang);
                    // rejects the en dash and the em dash in either text; a null description
                    // concatenates as empty, so this line still runs.
                    c.Expect(!(name + tip).Contains('–') && !(name + tip).Contains('—'), key + " has a dash in " + lang);
                }
            }
            // English is included here, and every language needs all four tokens.
            foreach (var lang in new[] { "English", "Russian", "Spanish", "Portuguese_Brazilian", "Italian" })
                c.Expect(Loc.Has(lang, "qolt_frostfir_name") && Loc.Has(lang, "fgrp_craft_chest_rules")
                    && Loc.Has(lang, "fgrp_chest_store_rules") && Loc.Has(lang, "fgrp_plant_every_tree"),
                    lang + " is missing a token");
            c.Put("settings_checked", Keys.Length);
        }

        private static void Classed(TestPilot.Check c)
        {
            // counts the moved settings that pass, so the report shows how many of them are in
            // place.
            int there = 0;
            foreach (var key in Moved)
            {
                var section = SectionOf(key);
                bool realAddon = section != null && QolMode.Keeps(section, key)
                    && Entry(section, key)?.ConfigFile == QolMode.Real;
                // the setting is counted only when its section exists, QolMode keeps it and its
                // entry is in QolMode.Real.
                if (c.Expect(realAddon, key + " is not a real add-on setting")) there++;
            }
            c.Put("classed_in_addon", there + " of " + Moved.Length);
            // the rain one still acts: the wear patch is the rain one and is applied
            bool rain = Harmony.GetAllPatchedMethods().Any(m => m.DeclaringType == typeof(WearNTear)
                && m.Name == "UpdateWear" && Harmony.GetPatchInfo(m).Prefixes.Any(p => p.PatchMethod.DeclaringType.Name == "DecayPatches"));
            // rain is true only when some patched WearNTear.UpdateWear has a prefix whose
            // declaring type is named DecayPatches; the match is by type name.
            c.Expect(rain, "the rain wear patch is not applied");
        }

        // --- spawning, boxes and inventories ----------------------------------------------------

        private sealed class Setup
        {
            /// <summary>
            /// the chests by role; Boxes holds every spawned object, even one without a Container,
            /// so Clean removes them all.
            /// </summary>
            public Container Ore, Pantry, Plain;
            public readonly List<GameObject> Boxes = new List<GameObject>();
        }

        /// <summary>
        /// spawns a wooden chest, makes the local player its creator and writes the given name to
        /// its ZDO under NameKey; null means the spawn failed, and only then is nothing added to
        /// Boxes.
        /// </summary>
        private static Container Box(Setup s, Vector3 at, string given)
        {
            var go = PilotKit.Spawn("piece_chest_wood", at, 1);
            if (go == null) return null;
            var piece = go.GetComponent<Piece>();
            if (piece != null) piece.SetCreator(PilotKit.Me.GetPlayerID(), UserInfo.GetLocalUser().UserId);
            if (!string.IsNullOrEmpty(given)) go.GetComponent<ZNetView>().GetZDO().Set(NameKey, given);
            s.Boxes.Add(go);
            return go.GetComponent<Container>();
        }

        private static void Put(Container box, string prefab, int amount)
        {
            box.GetInventory().AddItem(prefab, amount, 1, 0, 0L, "", true, false);
        }

        /// <summary>
        /// three chests 3 units ahead, 3 units apart sideways; the totals are iron 10 + 7 = 17 and
        /// wood 5 + 20 = 25, which the crafting checks compare against.
        /// </summary>
        private static System.Collections.IEnumerator Build(Setup s)
        {
            s.Ore = Box(s, PilotKit.Ahead(3f, -3f), "Ore chest");
            s.Pantry = Box(s, PilotKit.Ahead(3f, 0f), "Pantry");
            s.Plain = Box(s, PilotKit.Ahead(3f, 3f), null);
            // the chests are filled only after this wait.
            yield return new WaitForSeconds(1.5f);
            Put(s.Ore, "Iron", 10);
            Put(s.Ore, "Wood", 5);
            Put(s.Pantry, "Iron", 7);
            Put(s.Plain, "Wood", 20);
        }

        private static void Clean(Setup s)
        {
            // clearing the list afterwards keeps a second Clean from removing the same objects
            // again.
            foreach (var go in s.Boxes) PilotKit.Remove(go);
            s.Boxes.Clear();
        }

        private static int Count(string prefab)
        {
            // CraftReserve counts by the shared item name, not the prefab name; the 25 unit radius
            // around the player covers all three chests.
            var shared = PilotKit.Make(prefab, 1).m_shared.m_name;
            return CraftReserve.Count(PilotKit.Me.transform.position, 25f, shared, -1);
        }

        private static string Shared(string prefab)
        {
            return PilotKit.Make(prefab, 1).m_shared.m_name;
        }

        private static void Set(string key, object value)
        {
            // every call here writes into the Containers section.
            PilotKit.Cfg(Containers, key, value);
        }

        // the settings handler applies next frame; give it more than that
        private static System.Collections.IEnumerator Settle()
        {
            yield return new WaitForSeconds(0.7f);
        }

        // --- crafting chests ---------------------------------------------------------------------

        private static System.Collections.IEnumerator CraftRules(TestPilot.Check c)
        {
            var s = new Setup();
            // saves the first four settings; in the finally block only the non-null ones are
            // written back.
            var was = Keys.Take(4).Select(k => PilotKit.CfgGet(Containers, k)).ToArray();
            try
            {
                yield return Build(s);
                c.Expect(s.Ore != null && s.Pantry != null && s.Plain != null, "the three chests did not spawn");
                c.Put("iron_off", Count("Iron"));
                c.Put("wood_off", Count("Wood"));
                // with the rules off every chest counts: iron 10 + 7 = 17 and wood 5 + 20 = 25.
                c.Expect(Count("Iron") == 17 && Count("Wood") == 25,
                    "with the rules off crafting should see 17 iron and 25 wood, saw " + Count("Iron") + " and " + Count("Wood"));

                Set("Crafting chest rules", true);
                // lowercase "ore chest" is expected to match the chest named "Ore chest", leaving
                // iron 7 from the pantry and wood 20 from the plain chest.
                Set("Crafting skips these chests", "ore chest");
                yield return Settle();
                c.Expect(Count("Iron") == 7 && Count("Wood") == 20,
                    "skipping the ore chest left " + Count("Iron") + " iron and " + Count("Wood") + " wood");

                Set("Crafting skips these chests", "Ore*");
                yield return Settle();
                // the glob must skip the same chest, so iron stays at 7.
                c.Expect(Count("Iron") == 7, "the glob Ore* did not skip the ore chest");

                Set("Crafting skips these chests", "");
                // the skip list is cleared first so the only-list is tested alone; the pantry has
                // 7 iron and no wood, so wood drops to 0.
                Set("Crafting only uses these chests", "pantry");
                yield return Settle();
                c.Expect(Count("Iron") == 7 && Count("Wood") == 0,
                    "only the pantry left " + Count("Iron") + " iron and " + Count("Wood") + " wood");

                // the pantry is now on both lists, and skipping must win, which leaves 0 iron.
                Set("Crafting skips these chests", "pantry");
                yield return Settle();
                c.Expect(Count("Iron") == 0, "a chest on both lists was not skipped");

                Set("Crafting skips these chests", "");
                Set("Crafting only uses these chests", "");
                // the negation hides only iron, and only in the ore chest: iron 7 from the pantry,
                // wood 5 + 20 = 25.
                Set("Crafting chest items", "Ore chest: !Iron");
                yield return Settle();
                c.Expect(Count("Iron") == 7 && Count("Wood") == 25,
                    "ore chest without iron left " + Count("Iron") + " iron and " + Count("Wood") + " wood");

                // taking is what makes the count mean something: only what can be taken is there
                int took = CraftReserve.Take(PilotKit.Me.transform.position, 25f, Shared("Iron"), 12);
                // asking for 12 iron can only reach the pantry's 7, so took must be 7 and the ore
                // chest must keep its 10; the pantry has no iron left after this.
                c.Put("took_12_iron", took);
                c.Expect(took == 7 && s.Ore.GetInventory().CountItems(Shared("Iron")) == 10,
                    "taking 12 iron took " + took + " and left " + s.Ore.GetInventory().CountItems(Shared("Iron")) + " in the ore chest");

                // a plain item list lets the ore chest give only iron: iron 10, since the pantry
                // was emptied by the take, and wood 20, since the ore chest's 5 wood is hidden.
                Set("Crafting chest items", "Ore chest: Iron");
                yield return Settle();
                c.Expect(Count("Wood") == 20 && Count("Iron") == 10,
                    "ore chest only iron left " + Count("Iron") + " iron and " + Count("Wood") + " wood");

                Set("Crafting chest rules", false);
                yield return Settle();
                // with the rules off every chest counts again, minus the 7 iron already taken:
                // iron 10, wood 25.
                c.Expect(Count("Iron") == 10 && Count("Wood") == 25, "switching the rules off did not give every chest back");
            }
            finally
            {
                Clean(s);
                // Keys[i] lines up with was[i] because both come from the first four keys.
                for (int i = 0; i < was.Length; i++) if (was[i] != null) Set(Keys[i], was[i]);
            }
        }

        // --- chests that take what falls, and what is in the pockets ------------------------------

        private static System.Collections.IEnumerator StoreRules(TestPilot.Check c)
        {
            var s = new Setup();
            // saves the three store settings, Keys[4] to Keys[6].
            var was = Keys.Skip(4).Take(3).Select(k => PilotKit.CfgGet(Containers, k)).ToArray();
            // declared outside the try so the finally block can remove the dropped wood.
            ItemDrop drop = null;
            try
            {
                yield return Build(s);
                var near = s.Ore.transform.position + Vector3.up * 0.5f;
                // five wood dropped half a unit above the ore chest, so the ore chest is the
                // nearest one.
                drop = ItemDrop.DropItem(PilotKit.Make("Wood", 1), 5, near, Quaternion.identity);
                yield return new WaitForSeconds(0.5f);
                var raw = GroundStore.ChestFor(drop, near, 10f, false);
                c.Put("ground_first", raw == null ? "none" : raw.name);
                // this is the baseline for the checks below.
                c.Expect(raw == s.Ore, "with the rules off the nearest chest takes the wood from the ground");

                Set("Chest store rules", true);
                Set("Chests take from the ground", "Ore chest: !Wood");
                yield return Settle();
                var after = GroundStore.ChestFor(drop, near, 10f, false);
                // after must also be non-null: another chest has to take the wood rather than
                // none.
                c.Expect(after != null && after != s.Ore, "the ore chest still takes wood from the ground");

                Set("Chests take from the ground", "Ore chest: Iron");
                yield return Settle();
                // an item list that names only iron also keeps wood out of the ore chest.
                c.Expect(GroundStore.ChestFor(drop, near, 10f, false) != s.Ore, "an ore chest that takes only iron took wood");

                var wood = PilotKit.Make("Wood", 1);
                var hammer = PilotKit.Make("Hammer", 1);
                // store rules are on but no pocket rule is set yet, so the plain chest must still
                // fit wood.
                c.Expect(StorageRoutes.Fits(s.Plain, wood), "an empty rule list changed what a chest fits");
                // semicolons separate chests; each chest name is followed by a colon and its
                // items.
                Set("Chests take from your pockets", "Pantry: Hammer; Ore chest: !Wood");
                yield return Settle();
                // a plain list lets the pantry fit only what it names.
                c.Expect(StorageRoutes.Fits(s.Pantry, hammer) && !StorageRoutes.Fits(s.Pantry, wood), "the pantry should fit only the hammer");
                // a negated list refuses only wood; everything else, such as the hammer, still
                // fits.
                c.Expect(!StorageRoutes.Fits(s.Ore, wood) && StorageRoutes.Fits(s.Ore, hammer), "the ore chest should refuse wood from pockets");
                c.Expect(StorageRoutes.Fits(s.Plain, wood), "a chest with no rule should take wood");

                Set("Chest store rules", false);
                yield return Settle();
                // switching the rules off must drop the pantry's list even though the setting text
                // is still there.
                c.Expect(StorageRoutes.Fits(s.Pantry, wood), "switching the rules off did not let the pantry take wood");
            }
            finally
            {
                if (drop != null) PilotKit.Remove(drop.gameObject);
                Clean(s);
                // Keys[4 + i] lines up with was[i] because both come from Skip(4).Take(3).
                for (int i = 0; i < was.Length; i++) if (was[i] != null) Set(Keys[4 + i], was[i]);
            }
        }

        // --- saplings -----------------------------------------------------------------------------

        private static List<GameObject> Cultivated()
        {
            // every step can be null, and any null gives an empty list, so callers never get null.
            return PilotKit.Prefab("Cultivator")?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces?.m_pieces
                ?? new List<GameObject>();
        }

        private static System.Collections.IEnumerator Trees(TestPilot.Check c)
        {
            var section = SectionOf("Plant every tree");
            // a missing value reads as off.
            bool on = Convert.ToBoolean(PilotKit.CfgGet(section, "Plant every tree") ?? false);
            c.Put("plant_every_tree_at_start", on);
            // the saplings that QolTrees.Made holds; the number must follow the setting as it was
            // at start.
            var ours = QolTrees.Made.Count;
            c.Put("new_saplings", ours);
            if (on)
            {
                // each added sapling must grow a tree and cost exactly one item, which must not be
                // Wood and must be found in ObjectDB.
                c.Expect(ours > 0, "the setting was on at start but no sapling was added");
                foreach (var piece in QolTrees.Made)
                {
                    var plant = piece.GetComponent<Plant>();
                    bool grows = c.Expect(plant != null && QolTrees.GrowsTree(plant), piece.name + " does not grow a tree");
                    if (!c.Expect(piece.m_resources != null && piece.m_resources.Length == 1
                        && piece.m_resources[0].m_resItem != null, piece.name + " has no seed cost")) continue;
                    c.Expect(piece.m_resources[0].m_resItem.name != "Wood"
                        && ObjectDB.instance.GetItemPrefab(piece.m_resources[0].m_resItem.name) != null,
                        piece.name + " costs something that is not a vanilla item");
                    // records which tree each sapling grows and what seed it costs.
                    if (grows) c.Put(piece.name, plant.m_grownPrefabs[0].name + " for " + piece.m_resources[0].m_resItem.name);
                }
                // added saplings are recognised by the QolSapling_ prefix on their names.
                c.Expect(Cultivated().Any(g => g != null && g.name.StartsWith("QolSapling_", StringComparison.Ordinal)),
                    "no new sapling is in the cultivator");
            }
            else c.Expect(ours == 0, "saplings were added although the setting was off");

            // the biome change is asked of any tree sapling, on a copy: vanilla limits them to one
            var vanilla = Cultivated().FirstOrDefault(g => g != null && g.GetComponent<Plant>() != null
                && QolTrees.GrowsTree(g.GetComponent<Plant>()));
            // without a tree sapling in the cultivator the biome checks cannot run, so the whole
            // check stops here.
            if (!c.Expect(vanilla != null, "there is no tree sapling in the cultivator")) yield break;
            var template = vanilla.GetComponent<Piece>();
            var templatePlant = vanilla.GetComponent<Plant>();
            // saves the template's biome limits, then forces Meadows on it so that copies spawned
            // from it start from one known biome.
            var pieceWas = template.m_onlyInBiome;
            var plantWas = templatePlant.m_biome;
            template.m_onlyInBiome = Heightmap.Biome.Meadows;
            templatePlant.m_biome = Heightmap.Biome.Meadows;
            GameObject offCopy = null, onCopy = null;
            // the setting's raw value, written back in the finally block if it had one.
            var was = PilotKit.CfgGet(section, "Plant every tree");
            try
            {
                PilotKit.Cfg(section, "Plant every tree", false);
                offCopy = PilotKit.Spawn(vanilla.name, PilotKit.Ahead(5f, 0f), 1);
                // waits one frame before reading the copy's biome.
                yield return null;
                c.Expect(offCopy.GetComponent<Plant>().m_biome == Heightmap.Biome.Meadows,
                    "a sapling grew outside Meadows with the setting off");

                PilotKit.Cfg(section, "Plant every tree", true);
                onCopy = PilotKit.Spawn(vanilla.name, PilotKit.Ahead(5f, 2f), 1);
                yield return null;
                var p = onCopy.GetComponent<Piece>();
                var plant = onCopy.GetComponent<Plant>();
                // with the setting on, the copy must be free of any biome: no limit on the piece
                // and All on the plant.
                c.Expect(p.m_onlyInBiome == Heightmap.Biome.None && plant.m_biome == Heightmap.Biome.All,
                    "the sapling is still tied to a biome with the setting on");
                c.Put("biome_with_setting_on", plant.m_biome);
            }
            finally
            {
                // the prefab itself was changed, so it has to be restored or later spawns would
                // copy Meadows.
                template.m_onlyInBiome = pieceWas;
                templatePlant.m_biome = plantWas;
                PilotKit.Remove(offCopy);
                PilotKit.Remove(onCopy);
                if (was != null) PilotKit.Cfg(section, "Plant every tree", was);
            }
        }

        // --- the vanilla chests and collectors ------------------------------------------------------

        private static void Pieces(TestPilot.Check c)
        {
            var ds = SectionOf("Item drawers");
            var ts = SectionOf("Tar collector");
            // a missing value reads as off.
            bool drawers = Convert.ToBoolean(PilotKit.CfgGet(ds, "Item drawers") ?? false);
            bool tar = Convert.ToBoolean(PilotKit.CfgGet(ts, "Tar collector") ?? false);
            var drawer = PilotKit.Prefab("MP_ItemDrawer");
            var tarC = PilotKit.Prefab("MP_TarCollector");
            var feather = PilotKit.Prefab("MP_FeatherCollector");
            c.Put("drawers_on_at_start", drawers);
            c.Put("tar_on_at_start", tar);
            c.Put("drawer_piece", drawer != null);
            c.Put("tar_piece", tarC != null);
            c.Put("feather_piece", feather != null);

            // each piece must be there exactly when its setting was on at start, and missing
            // exactly when it was off.
            c.Expect(drawers == (drawer != null), "the drawer piece is " + (drawer != null ? "there" : "missing")
                + " although the setting was " + (drawers ? "on" : "off"));
            c.Expect(tar == (tarC != null), "the tar collector piece does not follow its setting");
            if (drawer != null)
            {
                c.Expect(drawer.GetComponent<Piece>().m_enabled == drawers, "the drawer is not enabled");
                // the drawer must hold a Container that is 8 wide.
                c.Expect(drawer.GetComponent<Container>() != null && drawer.GetComponent<Container>().m_width == 8,
                    "the drawer is not a container of the right width");
                // records the cost as "amount name" pairs joined with commas.
                c.Put("drawer_cost", string.Join(", ", drawer.GetComponent<Piece>().m_resources.Select(r => r.m_amount + " " + r.m_resItem.name).ToArray()));
            }
            if (tarC != null)
            {
                c.Expect(tarC.GetComponent<Piece>().m_enabled, "the tar collector is not enabled");
                // the feather collector is only looked at when the tar piece exists, and a missing
                // feather prefab passes.
                bool fc = Convert.ToBoolean(PilotKit.CfgGet(SectionOf("Feather collector"), "Feather collector") ?? false);
                c.Expect(feather == null || feather.GetComponent<Piece>().m_enabled == fc,
                    "the feather collector does not follow its setting");
            }
            // no new item is added to the shared item list while a piece is off; only Backpack adds one
            int mpItems = ObjectDB.instance.m_items.Count(g => g != null && g.name.StartsWith("MP_", StringComparison.Ordinal));
            c.Put("MP_items_in_ObjectDB", mpItems);
            // only Backpack adds an MP_ item, so one is expected when it is on and none when it is
            // off.
            int expectedItems = Backpack.On ? 1 : 0;
            c.Expect(mpItems == expectedItems, mpItems + " new items were added, expected " + expectedItems);
        }

        // --- rain wear and floating ----------------------------------------------------------------

        private static System.Collections.IEnumerator Tweaks(TestPilot.Check c)
        {
            var world = SectionOf("Everything floats");
            var building = SectionOf("Buildings decay in the rain");
            // raw values, written back in the finally block only when they were not null.
            var floats = PilotKit.CfgGet(world, "Everything floats");
            var decay = PilotKit.CfgGet(building, "Buildings decay in the rain");
            // declared outside the try so the finally block can remove both drops.
            ItemDrop offDrop = null, onDrop = null;
            try
            {
                PilotKit.Cfg(world, "Everything floats", false);
                // the two drops land 2 units apart sideways, 6 and 8 units, so they stay separate.
                offDrop = ItemDrop.DropItem(PilotKit.Make("IronOre", 1), 1, PilotKit.Ahead(3f, 6f) + Vector3.up, Quaternion.identity);
                // waits 0.3 seconds before checking for a Floating component.
                yield return new WaitForSeconds(0.3f);
                bool floatsOff = offDrop != null && offDrop.GetComponent<Floating>() != null; // iron sinks, so only the setting floats it

                PilotKit.Cfg(world, "Everything floats", true);
                onDrop = ItemDrop.DropItem(PilotKit.Make("IronOre", 1), 1, PilotKit.Ahead(3f, 8f) + Vector3.up, Quaternion.identity);
                yield return new WaitForSeconds(0.3f);
                bool floatsOn = onDrop != null && onDrop.GetComponent<Floating>() != null;
                c.Put("ore_floats_off_on", floatsOff + "/" + floatsOn);
                // passes only when the ore does not float with the setting off and does float with
                // it on.
                c.Expect(!floatsOff && floatsOn, "Everything floats did not change an iron ore drop in the add-on");

                // the rain wear switch, read by the decay patch itself
                PilotKit.Cfg(building, "Buildings decay in the rain", false);
                // with rain decay off, the check must hold rain wear even when called with null
                // and zero arguments.
                c.Expect(Waterproofing.HoldRain(null, 0f, 0f), "rain still wears pieces with Buildings decay in the rain off");
                PilotKit.Cfg(building, "Buildings decay in the rain", true);
                c.Expect(!Waterproofing.HoldRain(null, 0f, 0f), "rain wear is held with Buildings decay in the rain on and no rain");
            }
            finally
            {
                if (floats != null) PilotKit.Cfg(world, "Everything floats", floats);
                if (decay != null) PilotKit.Cfg(building, "Buildings decay in the rain", decay);
                if (offDrop != null) PilotKit.Remove(offDrop.gameObject);
                if (onDrop != null) PilotKit.Remove(onDrop.gameObject);
            }
        }

        // --- cost of the chest scans -------------------------------------------------------------

        private static long Grew(Vector3 at, string iron, int rounds, out double ms, out int gen0)
        {
            // a full collection first, so the heap baseline holds no leftover garbage.
            System.GC.Collect();
            int g0 = System.GC.CollectionCount(0);
            long heap = System.GC.GetTotalMemory(false);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < rounds; i++) Nearby.ForCraftingItem(at, 25f, iron);
            sw.Stop();
            ms = sw.Elapsed.TotalMilliseconds;
            // the number of gen0 collections that ran during the loop.
            gen0 = System.GC.CollectionCount(0) - g0;
            // GetTotalMemory(false) forces no collection, so this is the growth over the loop; a
            // collection in between can make it smaller or negative.
            return System.GC.GetTotalMemory(false) - heap;
        }

        private static void Cost(TestPilot.Check c)
        {
            var at = PilotKit.Me.transform.position;
            var iron = Shared("Iron");
            // four calls before timing, so the one-time work of the first calls is left out.
            for (int i = 0; i < 4; i++) Nearby.ForCraftingItem(at, 25f, iron);
            double msOff; int g0Off;
            // the same 20000 calls with the rules off, as a baseline for time and growth.
            long heapOff = Grew(at, iron, 20000, out msOff, out g0Off);
            c.Put("rules_off_bytes_grown", heapOff);
            c.Put("rules_off_ms_total", PilotKit.F((float)msOff));

            Set("Crafting chest rules", true);
            // globs and lists with several entries, so every rule is on and every kind of match is
            // used.
            Set("Crafting skips these chests", "ore*, junk");
            Set("Crafting only uses these chests", "*chest*, pantry, piece_chest*");
            // the "*" entry applies its rule to every chest.
            Set("Crafting chest items", "Ore chest: !Iron, !Copper; Pantry: Food, Meads; *: !Coins");
            Set("Chest store rules", true);
            Set("Chests take from the ground", "Ore chest: !Wood; Pantry: Food");
            Set("Chests take from your pockets", "Ore chest: !Wood");
            try
            {
                var at2 = PilotKit.Me.transform.position;
                var iron2 = Shared("Iron");
                for (int i = 0; i < 4; i++) Nearby.ForCraftingItem(at2, 25f, iron2);
                const int rounds = 20000;
                double ms; int g0;
                long heap = Grew(at2, iron2, rounds, out ms, out g0);
                c.Put("calls", rounds);
                c.Put("ms_total", PilotKit.F((float)ms));
                c.Put("us_per_call", PilotKit.F((float)(ms * 1000.0 / rounds)));
                c.Put("gen0_collections_during", g0);
                c.Put("bytes_grown", heap);
                // 0.2 ms a call means 20000 calls must finish within 4000 ms in total.
                c.Expect(ms / rounds < 0.2, "a chest scan took " + (ms / rounds) + " ms");
                // only the growth beyond the rules-off baseline counts: 200000 bytes over 20000
                // calls averages 10 bytes a call.
                c.Expect(heap - heapOff < 200000, "the chest scan made " + (heap - heapOff) + " bytes of garbage over " + rounds + " calls beyond the " + heapOff + " with the rules off");
            }
            finally
            {
                // puts every rule back to off or empty; earlier values are not saved or restored.
                Set("Crafting chest rules", false);
                Set("Chest store rules", false);
                Set("Crafting skips these chests", "");
                Set("Crafting only uses these chests", "");
                Set("Crafting chest items", "");
                Set("Chests take from the ground", "");
                Set("Chests take from your pockets", "");
            }
        }

        // --- frame time with the rules on -----------------------------------------------------

        private static System.Collections.IEnumerator Frames(TestPilot t, TestPilot.Check c)
        {
            var s = new Setup();
            // the same three chests as the crafting checks.
            yield return Build(s);
            Set("Crafting chest rules", true);
            Set("Crafting skips these chests", "ore chest");
            Set("Crafting chest items", "Pantry: Iron");
            Set("Chest store rules", true);
            Set("Chests take from the ground", "Ore chest: !Wood");
            // waits a second for the settings to apply before measuring.
            yield return PilotKit.Seconds(1f);
            // measures for 30 seconds with the chests and rules in place.
            yield return PilotMore.Measure(t, c, 30f, null);
            c.Put("label", "chest rules on, three chests near");
            // the reset and the cleanup run only if the coroutine gets this far; no finally block
            // covers them.
            Set("Crafting chest rules", false);
            Set("Chest store rules", false);
            Set("Crafting skips these chests", "");
            Set("Crafting chest items", "");
            Set("Chests take from the ground", "");
            Clean(s);
        }
    }
}
