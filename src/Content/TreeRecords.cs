/*
 * Turns character tree records into a hand-built JSON text and back, and folds one table of
 * records into another. ToJson writes each record with invariant-culture numbers and the id as a
 * quoted string. Parse reads that shape through TreeModel.ReadJson, clamps counts, clips strings
 * and ignores ids already present, so the first file loaded for an id wins. Merge and CopyProgress
 * then let a leftover file raise level, deeds, sources and bosses without touching nodes or respec
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CysaRa.Content
{
    /// <summary>Writing character trees to JSON, and reading them back.</summary>
    internal static class TreeRecords
    {
        /// <summary>
        /// Limit on loaded name and host length; longer text is cut, not rejected.
        /// </summary>
        internal const int MaxName = 40;
        /// <summary>
        /// Cap on the old_build entries kept per record; later ones are dropped.
        /// </summary>
        internal const int MaxIds = 600;
        /// <summary>
        /// Cap on the length of each loaded node, old-build entry and start key.
        /// </summary>
        internal const int MaxIdLength = 48;

        /// <summary>Copies what one record knows into the one you keep, whichever that is.</summary>
        internal static void CopyProgress(TreeRecord from, TreeRecord to)
        {
            // Copying a record onto itself would change nothing, so it returns early; a null on
            // either side is ignored the same way.
            if (from == null || to == null || ReferenceEquals(from, to))
            {
                return;
            }
            // Progress only grows: the larger value of either side is kept, so merging in an older
            // copy never lowers level or deeds.
            to.Level = Math.Max(to.Level, from.Level);
            to.Deeds = Math.Max(to.Deeds, from.Deeds);
            foreach (KeyValuePair<string, int> source in from.Sources)
            {
                int have;
                // Per key the larger count wins; keys only in the source are added, and keys only
                // in the target are left alone. Example: from {a:3, b:1} onto {a:5} gives {a:5,
                // b:1}.
                if (!to.Sources.TryGetValue(source.Key, out have) || have < source.Value)
                {
                    to.Sources[source.Key] = source.Value;
                }
            }
            // Bosses are a set, so this is a union.
            foreach (string boss in from.MidgardBosses)
            {
                to.MidgardBosses.Add(boss);
            }
        }

        /// <summary>Adds a leftover file to what is already loaded.</summary>
        internal static void Merge(Dictionary<long, TreeRecord> into, Dictionary<long, TreeRecord> other)
        {
            foreach (KeyValuePair<long, TreeRecord> pair in other)
            {
                TreeRecord keep;
                // A character missing from the loaded table gets a fresh record carrying only id,
                // name and host. The progress copy below fills the rest, so its nodes and respec
                // fields start empty.
                if (!into.TryGetValue(pair.Key, out keep))
                {
                    keep = new TreeRecord { Id = pair.Value.Id, Name = pair.Value.Name ?? "", Host = pair.Value.Host ?? "" };
                    into[pair.Key] = keep;
                }
                CopyProgress(pair.Value, keep);
            }
        }

        /// <summary>A copy of the page's build, and whether the page is settled.</summary>
        internal static List<string> PageBuild(TreeRecord page, out bool settled)
        {
            // Seeded alone marks the page settled; any nodes settle it too and return a copy, so
            // callers can edit the list without changing the record. Example: Seeded 1 with no
            // nodes gives null and settled true; a null page gives null and false.
            settled = page != null && page.Seeded != 0;
            if (page != null && page.Nodes.Count > 0)
            {
                settled = true;
                return new List<string>(page.Nodes);
            }
            return null;
        }

        /// <summary>The file, by hand.</summary>
        internal static string ToJson(IEnumerable<TreeRecord> records, int format)
        {
            StringBuilder text = new StringBuilder();
            // Numbers are written with the invariant culture so the output does not depend on the
            // machine's locale.
            text.Append("{\n  \"format\": ").Append(format.ToString(CultureInfo.InvariantCulture)).Append(",\n  \"characters\": [");
            bool firstC = true;
            foreach (TreeRecord record in records)
            {
                // The id goes out as a quoted string, and Long parses string values directly with
                // long.TryParse.
                text.Append(firstC ? "" : ",").Append("\n    {\"id\": \"").Append(record.Id.ToString(CultureInfo.InvariantCulture)).Append("\", \"name\": ").Append(TreeModel.Quote(record.Name));
                text.Append(", \"host\": ").Append(TreeModel.Quote(record.Host));
                text.Append(", \"level\": ").Append(record.Level.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"deeds\": ").Append(record.Deeds.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"resets\": ").Append(record.Resets.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"reset_at\": ").Append(record.ResetAt.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"migrated\": ").Append(record.Migrated.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"seeded\": ").Append(record.Seeded.ToString(CultureInfo.InvariantCulture));
                text.Append(", \"nodes\": [");
                for (int i = 0; i < record.Nodes.Count; i++)
                {
                    text.Append(i > 0 ? ", " : "").Append(TreeModel.Quote(record.Nodes[i]));
                }
                text.Append("], \"taken\": {");
                bool firstT = true;
                foreach (KeyValuePair<string, long> taken in record.TakenAt)
                {
                    text.Append(firstT ? "" : ", ").Append(TreeModel.Quote(taken.Key)).Append(": ").Append(taken.Value.ToString(CultureInfo.InvariantCulture));
                    firstT = false;
                }
                text.Append("}, \"sources\": {");
                bool firstS = true;
                foreach (KeyValuePair<string, int> source in record.Sources)
                {
                    text.Append(firstS ? "" : ", ").Append(TreeModel.Quote(source.Key)).Append(": ").Append(source.Value.ToString(CultureInfo.InvariantCulture));
                    firstS = false;
                }
                text.Append("}, \"bosses\": [");
                bool firstB = true;
                foreach (string boss in record.MidgardBosses)
                {
                    text.Append(firstB ? "" : ", ").Append(TreeModel.Quote(boss));
                    firstB = false;
                }
                text.Append("]");
                // The respec block is written only when one of its fields differs from its
                // default. Parse reads absent keys as 0 or empty, so leaving the block out loses
                // nothing.
                if (record.Start.Length > 0 || record.Moved != 0 || record.FreeResets != 0 || record.FreeMoves != 0 || record.OldBuild.Count > 0)
                {
                    text.Append(", \"start\": ").Append(TreeModel.Quote(record.Start));
                    text.Append(", \"moved\": ").Append(record.Moved.ToString(CultureInfo.InvariantCulture));
                    text.Append(", \"free_resets\": ").Append(record.FreeResets.ToString(CultureInfo.InvariantCulture));
                    text.Append(", \"free_moves\": ").Append(record.FreeMoves.ToString(CultureInfo.InvariantCulture));
                    text.Append(", \"old_build\": [");
                    for (int i = 0; i < record.OldBuild.Count; i++)
                    {
                        text.Append(i > 0 ? ", " : "").Append(TreeModel.Quote(record.OldBuild[i]));
                    }
                    text.Append("]");
                }
                text.Append("}");
                firstC = false;
            }
            // An empty sequence still yields a well-formed file with an empty characters array.
            text.Append("\n  ]\n}\n");
            return text.ToString();
        }

        /// <summary>
        /// Reads a number that may arrive as a double or as an integer string. A missing map or
        /// key, any other type, or an unparsable string all give 0. Doubles are cut toward zero, so
        /// 3.9 becomes 3 and -3.9 becomes -3.
        /// </summary>
        private static long Long(Dictionary<string, object> map, string key)
        {
            object raw;
            if (map == null || !map.TryGetValue(key, out raw))
            {
                return 0;
            }
            if (raw is double)
            {
                return (long)(double)raw;
            }
            string text = raw as string;
            long value;
            return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Null becomes empty, and longer text keeps its first max characters; for example, a
        /// 50-character name with max 40 keeps 40.
        /// </summary>
        private static string Clip(string text, int max)
        {
            return text == null ? "" : (text.Length > max ? text.Substring(0, max) : text);
        }

        /// <summary>A file someone left, put into a table — or skipped.</summary>
        internal static long Parse(string json, Dictionary<long, TreeRecord> into)
        {
            // Anything that is not an object with a characters array yields 0 and adds nothing.
            Dictionary<string, object> root = TreeModel.ReadJson(json) as Dictionary<string, object>;
            object raw;
            List<object> characters;
            if (root == null || !root.TryGetValue("characters", out raw) || (characters = raw as List<object>) == null)
            {
                return 0;
            }
            // The format number is only reported back to the caller; it does not change how
            // entries are read.
            long format = Long(root, "format");
            foreach (object item in characters)
            {
                Dictionary<string, object> character = item as Dictionary<string, object>;
                if (character == null)
                {
                    continue;
                }
                long id = Long(character, "id");
                // Id 0 means the id is missing or unreadable. An id already in the table keeps its
                // existing record, so Parse never overwrites.
                if (id == 0 || into.ContainsKey(id))
                {
                    continue;
                }
                // Counts are clamped on load: level to 0..10000, deeds 0..1000, resets 0..100000,
                // and free resets and moves 0..10. A missing or non-string name, host or start
                // becomes empty through Clip.
                TreeRecord record = new TreeRecord
                {
                    Id = id,
                    Name = Clip(character.TryGetValue("name", out raw) ? raw as string : "", MaxName),
                    Host = Clip(character.TryGetValue("host", out raw) ? raw as string : "", MaxName),
                    Level = (int)Math.Max(0L, Math.Min(10000L, Long(character, "level"))),
                    Deeds = (int)Math.Max(0L, Math.Min(1000L, Long(character, "deeds"))),
                    Resets = (int)Math.Max(0L, Math.Min(100000L, Long(character, "resets"))),
                    ResetAt = Long(character, "reset_at"),
                    Migrated = (int)Long(character, "migrated"),
                    Seeded = (int)Long(character, "seeded"),
                    Start = Clip(character.TryGetValue("start", out raw) ? raw as string : "", MaxIdLength),
                    Moved = (int)Long(character, "moved"),
                    FreeResets = (int)Math.Max(0L, Math.Min(10L, Long(character, "free_resets"))),
                    FreeMoves = (int)Math.Max(0L, Math.Min(10L, Long(character, "free_moves")))
                };
                if (character.TryGetValue("old_build", out raw))
                {
                    List<object> old = raw as List<object>;
                    if (old != null)
                    {
                        foreach (object entry in old)
                        {
                            string s = Clip(entry as string, MaxIdLength);
                            // Entries are clipped, empty ones and repeats are skipped, and the
                            // list stops growing at MaxIds, keeping file order.
                            if (s.Length > 0 && !record.OldBuild.Contains(s) && record.OldBuild.Count < MaxIds)
                            {
                                record.OldBuild.Add(s);
                            }
                        }
                    }
                }
                if (character.TryGetValue("nodes", out raw))
                {
                    List<object> nodes = raw as List<object>;
                    if (nodes != null)
                    {
                        foreach (object node in nodes)
                        {
                            string s = Clip(node as string, MaxIdLength);
                            // Same cleanup as old_build: entries are clipped, with no empties or
                            // repeats, and order is kept.
                            if (s.Length > 0 && !record.Nodes.Contains(s))
                            {
                                record.Nodes.Add(s);
                            }
                        }
                    }
                }
                if (character.TryGetValue("taken", out raw))
                {
                    Dictionary<string, object> taken = raw as Dictionary<string, object>;
                    if (taken != null)
                    {
                        foreach (KeyValuePair<string, object> pair in taken)
                        {
                            // Each timestamp goes through Long, so a non-numeric value is stored
                            // as 0 rather than skipped.
                            record.TakenAt[pair.Key] = Long(taken, pair.Key);
                        }
                    }
                }
                if (character.TryGetValue("sources", out raw))
                {
                    Dictionary<string, object> sources = raw as Dictionary<string, object>;
                    if (sources != null)
                    {
                        foreach (KeyValuePair<string, object> pair in sources)
                        {
                            // Source counts are clamped to 0..100000.
                            record.Sources[pair.Key] = (int)Math.Max(0L, Math.Min(100000L, Long(sources, pair.Key)));
                        }
                    }
                }
                if (character.TryGetValue("bosses", out raw))
                {
                    List<object> bosses = raw as List<object>;
                    if (bosses != null)
                    {
                        foreach (object boss in bosses)
                        {
                            string key = boss as string;
                            // Non-string or empty entries are dropped; the set removes repeats.
                            if (key != null && key.Length > 0)
                            {
                                record.MidgardBosses.Add(key);
                            }
                        }
                    }
                }
                into[id] = record;
            }
            // Returned so the caller can see which format the file declared; it is 0 when the key
            // is absent.
            return format;
        }
    }
}
