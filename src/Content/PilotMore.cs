/*
 * Checks mod content in a running world. SpawnOne validates one prefab by name, covering item
 * data, icon, translated name, tooltip, rarity and piece data, then spawns a copy, reads it back
 * and removes it. CreatureAttacks builds a one-time cache of the items that non-player humanoids
 * carry, and SpawnOne uses it to excuse those items from the icon check. The world suite counts
 * location types and instances through PlacedCounts, with OurLocation as the filter, then captures
 * console output through Cmd. Measure wraps the pilot's frame-time measurement for other suites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

// Pilot tests, more: build the pieces, spawn the creatures and bosses, drop
// the items, and look at the locations the mod placed in the world.
namespace CysaRa.Content
{
    internal static class PilotMore
    {
        /// <summary>
        /// Every item a creature holds, from the default set, the weapon and
        /// shield lists and the random sets, taken off the prefabs. Snapshot
        /// once, not per frame.
        /// </summary>
        private static HashSet<string> _attacks;

        /// <summary>
        /// Needs ZNetScene.instance on the first call. The set is built on that call and returned
        /// unchanged afterwards, so prefabs added later are never included, and names match
        /// ordinally, so case matters.
        /// </summary>
        internal static HashSet<string> CreatureAttacks()
        {
            if (_attacks != null)
            {
                return _attacks;
            }
            _attacks = new HashSet<string>(StringComparer.Ordinal);
            foreach (var pr in ZNetScene.instance.m_prefabs)
            {
                var h = pr != null ? pr.GetComponent<Humanoid>() : null;
                // A player is not an attack. Its defaults carry the whole beginner kit.
                if (h == null || h is Player)
                {
                    continue;
                }
                // The three item arrays are walked alike; any of them may be null, and null slots
                // inside them are skipped.
                foreach (var arr in new[] { h.m_defaultItems, h.m_randomWeapon, h.m_randomShield })
                {
                    if (arr == null) continue;
                    foreach (var g in arr)
                    {
                        if (g != null)
                        {
                            _attacks.Add(g.name);
                        }
                    }
                }
                if (h.m_randomSets != null)
                {
                    foreach (var set in h.m_randomSets)
                    {
                        // A random set whose item array is null contributes nothing instead of
                        // throwing.
                        foreach (var g in set.m_items ?? Array.Empty<GameObject>())
                        {
                            if (g != null)
                            {
                                _attacks.Add(g.name);
                            }
                        }
                    }
                }
            }
            return _attacks;
        }

        /// <summary>
        /// Run a console command and grab what it printed: clear the terminal's
        /// own chat buffer, run the command, and read back what the buffer
        /// then holds.
        /// </summary>
        internal static string Cmd(string text)
        {
            var t = global::Console.instance;
            if (t == null)
            {
                return "(no console)";
            }
            // m_chatBuffer is read by reflection from the console instance. The same list object
            // is kept, so after the command it holds only the lines printed since the clear; the
            // clear also drops its earlier lines.
            var buf = HarmonyLib.Traverse.Create(t).Field("m_chatBuffer").GetValue<List<string>>();
            buf?.Clear();
            t.TryRunCommand(text, false, true);
            // A missing buffer yields an empty string, which callers treat as no output.
            return buf == null ? "" : PilotKit.Plain(string.Join("\n", buf.ToArray()));
        }

        /// <summary>
        /// Records the mod and skips if the name is not a network prefab. It then checks item and
        /// piece data and skips location prefabs before anything is spawned. Otherwise it
        /// instantiates the prefab at the given position, inspects the copy and removes it. The
        /// kind argument only matters when it is "piece".
        /// </summary>
        private static IEnumerator SpawnOne(TestPilot.Check c, string name, string kind, string mod,
            Vector3 at)
        {
            c.Put("mod", mod);
            var pr = ZNetScene.instance.GetPrefab(name);
            if (pr == null)
            {
                var item = ObjectDB.instance.GetItemPrefab(name);
                // The skip reason notes whether ObjectDB still knows the name as an item, which
                // separates an item missing from the scene list from an unknown name.
                c.Skip("not a network prefab" + (item != null ? " (in ObjectDB)" : ""));
                yield break;
            }
            var drop = pr.GetComponent<ItemDrop>();
            if (drop != null)
            {
                var sh = drop.m_itemData.m_shared;
                c.Expect(sh != null, "no shared data");
                c.Expect(ObjectDB.instance.GetItemPrefab(name) != null, "not in ObjectDB");
                // Armour, materials and food carry the icon. A creature's own
                // weapon is never shown, so it needs none.
                var isAttack = CreatureAttacks().Contains(name);
                c.Put("creature_attack", isAttack);
                if (!isAttack)
                {
                    c.Expect(sh.m_icons != null && sh.m_icons.Length > 0 && sh.m_icons[0] != null, "no icon");
                }
                c.Put("display", PilotKit.Plain(sh.m_name));
                // A display name that still starts with "$" or "[" after PilotKit.Plain counts as
                // an untranslated token.
                c.Expect(!PilotKit.Plain(sh.m_name).StartsWith("$", StringComparison.Ordinal)
                         && !PilotKit.Plain(sh.m_name).StartsWith("[", StringComparison.Ordinal),
                    "name not translated: " + sh.m_name);
                var inst = PilotKit.Make(name, 1);
                var tt = PilotKit.Tooltip(inst);
                c.Put("tooltip_len", tt.Length);
                // A rarity is only given to an item that can carry one and
                // is not a supporter legendary.
                if (LootRarity.CanCarry(inst) && !SupporterLegendaries.Is(inst))
                {
                    // Tier 4 is given and the tooltip is built again, so tooltip building runs
                    // with a rarity as well; that second length is not recorded.
                    LootRarity.Give(inst, 4);
                    PilotKit.Tooltip(inst);
                }
            }
            var pieceOnPrefab = pr.GetComponent<Piece>();
            if (kind == "piece")
            {
                c.Expect(pieceOnPrefab != null, "a piece without a Piece component");
                if (pieceOnPrefab != null)
                {
                    c.Put("piece_name", PilotKit.Plain(pieceOnPrefab.m_name));
                    c.Expect(pieceOnPrefab.m_icon != null, "piece has no icon");
                }
            }
            if (pr.GetComponent<Location>() != null)
            {
                // Locations are in the world, not a hand: the world suite
                // checks the instances.
                c.Skip("location prefab, checked in the world suite");
                yield break;
            }
            var character = pr.GetComponent<Character>() != null;
            var made = UnityEngine.Object.Instantiate(pr, at, Quaternion.identity);
            // Characters get 15 frames before the copy is read back, anything else 4.
            yield return PilotKit.Frames(character ? 15 : 4);
            // A Unity object destroyed during those frames compares equal to null, so this catches
            // a prefab that removed itself; that is noted, not failed.
            if (made == null)
            {
                c.Note("removed itself right after spawning");
                yield break;
            }
            var zn = made.GetComponent<ZNetView>();
            if (zn != null && !zn.IsValid())
            {
                c.Note("ZNetView already gone after spawn (a self removing effect)");
            }
            if (character)
            {
                var ch = made.GetComponent<Character>();
                c.Put("health", ch.GetMaxHealth());
                c.Put("boss", ch.IsBoss());
                c.Expect(ch.GetMaxHealth() > 0, "max health 0");
                c.Put("has_ai", made.GetComponent<BaseAI>() != null);
            }
            var spawnedItem = made.GetComponent<ItemDrop>();
            if (spawnedItem != null)
            {
                c.Expect(spawnedItem.m_itemData != null && spawnedItem.m_itemData.m_shared != null,
                    "spawned item has no data");
            }
            // The copy is removed here, and one more frame is given for the removal.
            PilotKit.Remove(made);
            yield return null;
        }

        // ----------- locations and the world -----------

        /// <summary>
        /// Count the world's location instances, total and placed, the
        /// location types that are ours, and our instances grouped by prefab
        /// name. Read only.
        /// </summary>
        internal static Dictionary<string, int> PlacedCounts(out int ourTypes, out int total, out int placed,
            Func<string, bool> ours)
        {
            var c = new Dictionary<string, int>(StringComparer.Ordinal);
            ourTypes = 0;
            total = 0;
            placed = 0;
            // Types come from the registered list, enabled or not. The loop below counts every
            // instance but groups only ours. For example, three instances of MP_Tower, two of them
            // placed, add 3 to total and 2 to placed, and store MP_Tower as 3.
            foreach (var l in ZoneSystem.instance.m_locations)
            {
                if (l != null && ours(l.m_prefabName))
                {
                    ourTypes++;
                }
            }
            foreach (var inst in ZoneSystem.instance.m_locationInstances.Values)
            {
                total++;
                if (inst.m_placed)
                {
                    placed++;
                }
                // An instance without a location is named "?", which OurLocation rejects.
                var n = inst.m_location?.m_prefabName ?? "?";
                if (ours(n))
                {
                    // TryGetValue leaves k at 0 for a new name, so the first hit stores 1.
                    c.TryGetValue(n, out var k);
                    c[n] = k + 1;
                }
            }
            return c;
        }

        /// <summary>
        /// Case-insensitive: MP_Camp and StoneVillage pass, Runestone fails, and null is never
        /// ours.
        /// </summary>
        internal static bool OurLocation(string n)
        {
            return n != null &&
                   (n.StartsWith("MP_", StringComparison.OrdinalIgnoreCase)
                    || n.IndexOf("midgard", StringComparison.OrdinalIgnoreCase) >= 0
                    || n.IndexOf("Village", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Runs the location counts, then the two console commands, then PilotLegend.WorldExtras,
        /// in that order.
        /// </summary>
        private static IEnumerator World(TestPilot t)
        {
            yield return t.Run("world", "CysaRa locations in the world", c =>
            {
                var grp = PlacedCounts(out var ours, out var total, out var placed,
                    OurLocation);
                c.Put("location_types_ours", ours);
                c.Put("location_instances_total", total);
                c.Put("location_instances_placed", placed);
                c.Put("ours_total", grp.Values.Sum());
                // Each prefab gets a key of n_ plus its name, recorded largest count first.
                foreach (var kv in grp.OrderByDescending(k => k.Value))
                {
                    c.Put("n_" + kv.Key, kv.Value);
                }
                // The prefab names that really are registered, for the record.
                var reg = ZoneSystem.instance.m_locations
                    .Where(l => l != null && OurLocation(l.m_prefabName))
                    .Select(l => l.m_prefabName + (l.m_enable ? "" : "(off)"))
                    .ToList();
                c.Put("registered", TestPilot.Short(string.Join(",", reg.ToArray()), 1500));
                // Only the all-instance total is asserted; a world with none of our instances
                // still passes.
                c.Expect(total > 0, "the world has no location instances at all");
                // The instance count for one named vendor location is recorded for reference, not
                // asserted.
                c.Put("vendor_haldor", ZoneSystem.instance.m_locationInstances.Values
                    .Count(l => l.m_location?.m_prefabName == "Vendor_BlackForest"));
            });

            yield return t.Run("world", "cysara places command", c =>
            {
                var r = Cmd("cysara places");
                c.Put("output", TestPilot.Short(r, 2500));
                c.Expect(r.Trim().Length > 0, "cysara places printed nothing");
            });

            yield return t.Run("world", "villages command", c =>
            {
                // The bare villages command runs only when villages list printed nothing or only
                // whitespace.
                var r = Cmd("villages list");
                if (r.Trim().Length == 0)
                {
                    r = Cmd("villages");
                }
                c.Put("output", TestPilot.Short(r, 2500));
                c.Expect(r.Trim().Length > 0, "villages printed nothing");
            });

            yield return PilotLegend.WorldExtras(t);
        }

        // ----------- measurement over time -----------

        /// <summary>
        /// Watch frame time for a while and put what the measurement gives on
        /// the check, and hand it to the caller if asked.
        /// </summary>
        internal static IEnumerator Measure(TestPilot t, TestPilot.Check c, float seconds,
            Action<Dictionary<string, string>> keep = null)
        {
            // The wait uses real time, so Time.timeScale does not stretch it. Every key
            // StopMeasure returns goes onto the check, and then the whole dictionary goes to keep,
            // if one was given.
            t.StartMeasure();
            yield return new WaitForSecondsRealtime(seconds);
            var r = t.StopMeasure();
            foreach (var kv in r)
            {
                c.Put(kv.Key, kv.Value);
            }
            keep?.Invoke(r);
        }
    }
}
