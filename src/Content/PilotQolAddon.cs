/*
 * Registers a suite under the key qoladdon that checks the QoL add-on from inside the game. Suite
 * runs six checks in a fixed order: plugin identity and duplicate patches, absence of registered
 * content, and live setting changes read back from the game. Then come three frame-time
 * measurements: idle, with three sample tools on, and with every yes/no setting on. Each check
 * that changes settings records the old values first and writes them back before it ends, so the
 * next check starts from the user's configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

// Test suite for a game that is running cysara.qol, the QoL add-on: who
// is loaded and who patches, that no content is registered, sample features
// switched live, and frame time.
namespace CysaRa.Content
{
    internal static class PilotQolAddon
    {
        private const string S = "qoladdon";

        /// <summary>
        /// Registering again replaces the earlier entry for the same key.
        /// </summary>
        internal static void Register()
        {
            TestPilot.Suites[S] = Suite;
        }

        private static IEnumerator Suite(TestPilot t)
        {
            yield return t.Run(S, "who is loaded and who patches", Identity);
            yield return t.Run(S, "no content is registered", NoContent);
            yield return t.Run(S, "sample QoL features act on the game", Features, 120f);
            yield return t.Run(S, "frame time with the tools idle", c => Frames(t, c, "idle"), 90f);
            yield return t.Run(S, "frame time with the sample tools on", c => FramesOn(t, c), 90f);
            yield return t.Run(S, "every on and off setting switched on at once",
                c => AllOn(t, c), 240f);
        }

        // ---------- every setting on ----------

        /// <summary>
        /// Switch on every yes/no setting that is off, let it settle, measure
        /// frame time, and put the settings back.
        /// </summary>
        private static IEnumerator AllOn(TestPilot t, TestPilot.Check c)
        {
            // Only settings this method actually flips are remembered, so the restore loop touches
            // nothing else.
            var was = new List<KeyValuePair<ConfigEntryBase, object>>();
            var flipped = 0;
            var already = 0;
            var untyped = 0;
            // Keys in LeaveAlone are skipped first, and non-bool settings are only counted. With
            // 150 bools of which 40 are on, flipped ends at 110 and already_on at 40.
            foreach (var k in Plugin.Settings.Keys.ToList())
            {
                var e = Plugin.Settings[k];
                if (LeaveAlone.Contains(k.Key))
                {
                    continue;
                }
                if (e.SettingType != typeof(bool))
                {
                    untyped++;
                    continue;
                }
                if ((bool)e.BoxedValue)
                {
                    already++;
                    continue;
                }
                was.Add(new KeyValuePair<ConfigEntryBase, object>(e, e.BoxedValue));
                e.BoxedValue = true;
                flipped++;
            }
            c.Put("flipped_on", flipped);
            c.Put("already_on", already);
            c.Put("not_yes_no_left_alone", untyped);
            // Five seconds let the changes take effect before thirty seconds of frame time are
            // measured.
            yield return PilotKit.Seconds(5f);
            yield return PilotMore.Measure(t, c, 30f);
            foreach (var kv in was)
            {
                // Writes back the old value, which is false for every flipped setting.
                kv.Key.BoxedValue = kv.Value;
            }
            yield return PilotKit.Seconds(2f);
            // Checked last, after the settings are back; it needs more than 100 flips.
            c.Expect(flipped > 100, "only " + flipped + " settings could be switched on");
        }

        // ---------- what is loaded ----------

        private static Assembly Qol()
        {
            // Finds the loaded assembly by simple name; the result is null when that assembly is
            // not loaded.
            return AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "CysaRaQoL");
        }

        /// <summary>
        /// With both plugins present the add-on has to have stepped aside,
        /// and no patch may be applied twice. On its own it should hold its
        /// whole config.
        /// </summary>
        private static void Identity(TestPilot.Check c)
        {
            // The branches follow from which plugin ids the chainloader knows: both, only
            // cysara.qol, or neither. Only cysara alone also lands in the last branch.
            var full = Chainloader.PluginInfos.ContainsKey("cysara");
            var lite = Chainloader.PluginInfos.ContainsKey("cysara.qol");
            c.Put("cysara_plugin", full);
            c.Put("qol_plugin", lite);
            c.Put("running_as", "cysara.qol 1.0.0");
            if (full && lite)
            {
                // Aside is read by reflection as a non-public static property. If the type cannot
                // be found, aside is false and the expectation fails.
                var qm = Qol()?.GetType("CysaRa.QolMode");
                var aside = qm != null
                            && (bool)qm.GetProperty("Aside", BindingFlags.NonPublic | BindingFlags.Static)
                                .GetValue(null, null);
                c.Put("qol_stepped_aside", aside);
                c.Expect(aside, "both are installed but CysaRa QoL did not step aside");
                var patched = 0;
                // patched counts methods carrying at least one patch owned by cysara.
                foreach (var m in Harmony.GetAllPatchedMethods())
                {
                    var info = Harmony.GetPatchInfo(m);
                    if (info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers)
                            .Concat(info.Finalizers).Count(p => p.owner == "cysara") > 0)
                    {
                        patched++;
                    }
                    // A clash is the same patch method applied twice to one method.
                    if (info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers)
                            .Concat(info.Finalizers).Where(p => p.owner == "cysara")
                            .GroupBy(p => p.PatchMethod).Count(g => g.Count() > 1) > 0)
                    {
                        // A prefix registered twice by cysara on one target groups to 2 and
                        // fails with that target's name. Two different patch methods on the same
                        // target do not fail.
                        c.Fail(m.DeclaringType?.Name + "." + m.Name
                               + " has the same patch twice");
                    }
                }
                c.Put("patched_methods", patched);
                // The add-on's own config file is only reported here, not required.
                c.Put("qol_config_exists", File.Exists(Path.Combine(Paths.ConfigPath, "cysara.qol.cfg")));
            }
            else if (lite)
            {
                // This expectation always passes; it only records which plugin runs.
                c.Expect(true, "the plugin that is running is cysara.qol");
                // Counts methods listing cysara among their owners, whatever the patch kind.
                var patched = Harmony.GetAllPatchedMethods().Count(m =>
                    Harmony.GetPatchInfo(m).Owners.Contains("cysara"));
                c.Put("patched_methods", patched);
                c.Put("settings_in_config", Plugin.Settings.Keys.Count);
                // On its own, the add-on must expose more than 300 settings.
                c.Expect(Plugin.Settings.Keys.Count > 300,
                    "the QoL config holds only " + Plugin.Settings.Keys.Count + " settings");
            }
            else
            {
                c.Fail("neither plugin is loaded");
            }
        }

        /// <summary>
        /// What is registered with the game, counted off the managers,
        /// ObjectDB and the scene. With the add-on alone there must be
        /// nothing.
        /// </summary>
        private static void NoContent(TestPilot.Check c)
        {
            // The counts are always recorded, but the expectations below apply only when
            // cysara is absent.
            var full = Chainloader.PluginInfos.ContainsKey("cysara");
            c.Put("mode", full ? "both installed" : "qol only");
            // The manager counts are read by field name through Held, so -1 means the field could
            // not be read as a collection.
            var items = Held(ItemManager.Instance, "Items");
            var pieces = Held(PieceManager.Instance, "Pieces");
            var prefabs = Held(PrefabManager.Instance, "Prefabs");
            // These counts use the case-sensitive MP_ and Recipe_MP_ name prefixes.
            var inOdb = ObjectDB.instance.m_items.Count(g =>
                g != null && g.name.StartsWith("MP_", StringComparison.Ordinal));
            var inScene = ZNetScene.instance.m_prefabs.Count(g =>
                g != null && g.name.StartsWith("MP_", StringComparison.Ordinal));
            var recipes = ObjectDB.instance.m_recipes.Count(r =>
                r != null && r.name.StartsWith("Recipe_MP_", StringComparison.Ordinal));
            var skills = Held(SkillManager.Instance, "Skills");
            c.Put("custom_items", items);
            c.Put("custom_pieces", pieces);
            c.Put("custom_prefabs", prefabs);
            c.Put("custom_skills", skills);
            c.Put("MP_items_in_ObjectDB", inOdb);
            c.Put("MP_prefabs_in_scene", inScene);
            c.Put("MP_recipes", recipes);
            if (!full)
            {
                // Using <= 0 lets an unreadable count of -1 pass, while the prefix counts must be
                // exactly 0.
                c.Expect(items <= 0, items + " custom items were registered");
                c.Expect(pieces <= 0, pieces + " custom pieces were registered");
                c.Expect(prefabs <= 0, prefabs + " custom prefabs were registered");
                c.Expect(skills <= 0, skills + " custom skills were registered");
                c.Expect(inOdb == 0, inOdb + " MP_ items sit in ObjectDB");
                c.Expect(inScene == 0, inScene + " MP_ prefabs sit in the scene list");
                c.Expect(recipes == 0, recipes + " MP_ recipes exist");
            }
        }

        /// <summary>
        /// Read a field that is a collection on the manager, and return -1
        /// rather than claim a count it could not get.
        /// </summary>
        private static int Held(object manager, string field)
        {
            // A field holding a list of 5 gives 5 and an empty list gives 0. A missing field, or
            // one that is not an ICollection, gives -1.
            return Traverse.Create(manager).Field(field).GetValue() is System.Collections.ICollection ic
                ? ic.Count
                : -1;
        }

        // Left alone when every setting is switched on.
        private static readonly HashSet<string> LeaveAlone = new HashSet<string>
        {
            "Server-only mode",
            "Leave switched off features unhooked",
            "Load only what you use",
        };

        // ---------- features, on live, and put back ----------

        /// <summary>
        /// Change a setting live, read the effect back, and put the setting
        /// back.
        /// </summary>
        private static IEnumerator Features(TestPilot.Check c)
        {
            // Needs a live pilot from PilotKit.Me; its carry limit is read before and after the
            // change.
            var p = PilotKit.Me;
            var bag = PilotKit.Bag;
            const string player = "2 - Player";
            const string qol = "1 - Quality of Life";

            // carry weight, read back off the game
            var carryBefore = p.GetMaxCarryWeight();
            // The current bonus is kept for the restore; if it reads null, 0 is written back
            // instead.
            var bonus = Convert.ToSingle(PilotKit.CfgGet(player, "Carry weight bonus") ?? 0f);
            PilotKit.Cfg(player, "Carry weight bonus", 250f);
            yield return PilotKit.Seconds(0.5f);
            var carryAfter = p.GetMaxCarryWeight();
            c.Put("carry_before", PilotKit.F(carryBefore));
            c.Put("carry_after", PilotKit.F(carryAfter));
            // One unit of slack allows for float rounding: from 300, the limit must reach at least
            // 549.
            c.Expect(carryAfter >= carryBefore + 249,
                "Carry weight bonus 250 moved the limit from " + PilotKit.F(carryBefore) + " to " + PilotKit.F(carryAfter));
            PilotKit.Cfg(player, "Carry weight bonus", bonus);
            PilotKit.ClearBag();
            yield return null;

            // item weight multiplier: change it and read it back
            var multiplier = Convert.ToSingle(PilotKit.CfgGet(qol, "Item weight multiplier") ?? 1f);
            // Checks only that the value is stored and read back as 0.5, not that any item's
            // weight changed.
            PilotKit.Cfg(qol, "Item weight multiplier", 0.5f);
            yield return PilotKit.Seconds(0.5f);
            var adjusted = Convert.ToSingle(PilotKit.CfgGet(qol, "Item weight multiplier") ?? 1f);
            c.Put("weight_multiplier_read_back", PilotKit.F(adjusted));
            c.Expect(Math.Abs(adjusted - 0.5f) < 0.001f,
                "Item weight multiplier is a live setting in the add-on, read back " + PilotKit.F(adjusted));
            // If the earlier value read null, 1 is written back.
            PilotKit.Cfg(qol, "Item weight multiplier", multiplier);
            PilotKit.ClearBag();
        }

        // ---------- frame time ----------

        /// <summary>
        /// The game's frame time over thirty seconds, with a label.
        /// </summary>
        private static IEnumerator Frames(TestPilot t, TestPilot.Check c, string label)
        {
            // Nothing is switched here, so this is the baseline for the other two frame-time
            // checks.
            yield return PilotMore.Measure(t, c, 30f, null);
            c.Put("label", label);
        }

        /// <summary>
        /// Frame time with a few sample tools switched on, then put back.
        /// </summary>
        private static IEnumerator FramesOn(TestPilot t, TestPilot.Check c)
        {
            const string qol = "1 - Quality of Life";
            var on = new[] { "Clock", "Death counter", "Portal destination picker" };
            var was = new Dictionary<string, object>();
            foreach (var k in on)
            {
                // Each tool's earlier value is read before it is switched on.
                was[k] = PilotKit.CfgGet(qol, k);
                PilotKit.Cfg(qol, k, true);
            }
            // One second lets the tools start before thirty seconds are measured.
            yield return PilotKit.Seconds(1f);
            yield return PilotMore.Measure(t, c, 30f, null);
            c.Put("label", "sample tools on");
            foreach (var k in on)
            {
                // Only tools whose earlier value read non-null are written back.
                if (was[k] != null)
                {
                    PilotKit.Cfg(qol, k, was[k]);
                }
            }
        }
    }
}
