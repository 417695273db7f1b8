/*
 * Reads and writes the Great Tree's text forms. ReadJson turns JSON text into dictionaries, lists,
 * doubles, strings, bools and nulls (null for text that is not JSON), and Quote writes a string as
 * a JSON string. Build makes a TreeDef out of the definition's JSON. Encode and Decode turn a build
 * into a tree code and back: "GT1:" and the town ids split by commas. Decode refuses a code with
 * its reason, and counts the ids the tree does not know.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CysaRa.Content
{
    /// <summary>The tree's JSON and its codes.</summary>
    internal static class TreeModel
    {
        private const string CodeHead = "GT";
        private const int CodeVersion = 1;

        /// <summary>A string as JSON, quotes and escapes included; null is written as "".</summary>
        internal static string Quote(string text)
        {
            // Quote builds the text inside one pair of double quotes and escapes only what JSON
            // requires. A null text is read as empty, so Quote(null) gives two quote characters.
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                switch (c)
                {
                    case '"': quoted.Append("\\\""); break;
                    case '\\': quoted.Append("\\\\"); break;
                    case '\n': quoted.Append("\\n"); break;
                    case '\r': quoted.Append("\\r"); break;
                    case '\t': quoted.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            quoted.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            quoted.Append(c);
                        }
                        break;
                }
            }
            return quoted.Append('"').ToString();
        }

        /// <summary>
        /// The value the JSON text holds: objects as Dictionary&lt;string, object&gt;, arrays as
        /// List&lt;object&gt;, numbers as double. Text that is not JSON gives null.
        /// </summary>
        internal static object ReadJson(string json)
        {
            // Null or empty text returns null before any parsing starts.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                int at = 0;
                // Value reads exactly one value and leaves at just past it. Trailing whitespace is
                // skipped, and any other leftover text makes the whole input count as not JSON.
                // For example, "1 2" reads 1, stops at 2 and returns null.
                object value = Value(json, ref at);
                Space(json, ref at);
                return at == json.Length ? value : null;
            }
            catch (FormatException)
            {
                // Space, Next, Value and Text report every malformed input as a FormatException.
                // This catch turns each of those into the same null result.
                return null;
            }
        }

        private static void Space(string json, ref int at)
        {
            // This uses char.IsWhiteSpace, so any Unicode whitespace counts as space between
            // tokens, not only blank, tab, CR and LF.
            while (at < json.Length && char.IsWhiteSpace(json[at]))
            {
                at++;
            }
        }

        private static char Next(string json, ref int at)
        {
            // Next peeks without consuming: at is left on the returned character. Every caller
            // relies on this throw at end of text, so none of them indexes past the end.
            Space(json, ref at);
            if (at >= json.Length)
            {
                throw new FormatException("The text ends too soon.");
            }
            return json[at];
        }

        private static object Value(string json, ref int at)
        {
            // The first non-space character chooses the kind of value. { starts an object, [ an
            // array and " a string. Otherwise the text must begin with one of Words or be a
            // number.
            char c = Next(json, ref at);
            if (c == '{')
            {
                // Keys are compared ordinally. A key that appears twice keeps its last value,
                // because map[key] overwrites.
                Dictionary<string, object> map = new Dictionary<string, object>(StringComparer.Ordinal);
                at++;
                if (Next(json, ref at) == '}')
                {
                    at++;
                    return map;
                }
                while (true)
                {
                    if (Next(json, ref at) != '"')
                    {
                        throw new FormatException("A key must be a string.");
                    }
                    string key = Text(json, ref at);
                    if (Next(json, ref at) != ':')
                    {
                        throw new FormatException("A key must be followed by a colon.");
                    }
                    at++;
                    map[key] = Value(json, ref at);
                    char after = Next(json, ref at);
                    // The separator is consumed before it is checked, so on } at is already past
                    // the object when it returns. After a comma the loop demands another key, so a
                    // trailing comma as in {"a":1,} is refused.
                    at++;
                    if (after == '}')
                    {
                        return map;
                    }
                    if (after != ',')
                    {
                        throw new FormatException("Expected a comma or }.");
                    }
                }
            }
            if (c == '[')
            {
                List<object> list = new List<object>();
                at++;
                // An empty array is handled here. After a comma another value is required, so [1,]
                // fails when Value meets ].
                if (Next(json, ref at) == ']')
                {
                    at++;
                    return list;
                }
                while (true)
                {
                    list.Add(Value(json, ref at));
                    char after = Next(json, ref at);
                    at++;
                    if (after == ']')
                    {
                        return list;
                    }
                    if (after != ',')
                    {
                        throw new FormatException("Expected a comma or ].");
                    }
                }
            }
            if (c == '"')
            {
                return Text(json, ref at);
            }
            // Keywords match by prefix only. In "trueish", "true" is read and at stops at "ish",
            // which ReadJson or the enclosing object or array then rejects.
            foreach (KeyValuePair<string, object> word in Words)
            {
                if (string.CompareOrdinal(json, at, word.Key, 0, word.Key.Length) == 0)
                {
                    at += word.Key.Length;
                    return word.Value;
                }
            }
            int start = at;
            // The longest run of number characters is taken and double.TryParse decides whether it
            // is valid. "-1.5e3" gives -1500, while a run such as "1-2" fails to parse and throws.
            while (at < json.Length && "+-0123456789.eE".IndexOf(json[at]) >= 0)
            {
                at++;
            }
            double number;
            if (at == start || !double.TryParse(json.Substring(start, at - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Not a JSON value.");
            }
            return number;
        }

        /// <summary>
        /// "null" maps to a null object, so ReadJson("null") returns null, exactly as it does for
        /// text that is not JSON.
        /// </summary>
        private static readonly KeyValuePair<string, object>[] Words =
        {
            new KeyValuePair<string, object>("true", true),
            new KeyValuePair<string, object>("false", false),
            new KeyValuePair<string, object>("null", null)
        };

        /// <summary>The string starting at the quote under at; at ends past the closing quote.</summary>
        private static string Text(string json, ref int at)
        {
            StringBuilder text = new StringBuilder();
            // at starts on the opening quote, which is skipped here. The loop consumes one
            // character per pass, and two for an escape.
            at++;
            while (true)
            {
                if (at >= json.Length)
                {
                    throw new FormatException("A string is not closed.");
                }
                char c = json[at++];
                if (c == '"')
                {
                    return text.ToString();
                }
                // Every character other than a quote or backslash is copied as it is, control
                // characters included.
                if (c != '\\')
                {
                    text.Append(c);
                    continue;
                }
                if (at >= json.Length)
                {
                    throw new FormatException("A string is not closed.");
                }
                char escaped = json[at++];
                switch (escaped)
                {
                    case 'n': text.Append('\n'); break;
                    case 'r': text.Append('\r'); break;
                    case 't': text.Append('\t'); break;
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'u':
                        int code;
                        if (at + 4 > json.Length || !int.TryParse(json.Substring(at, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            throw new FormatException("A bad \\u escape.");
                        }
                        text.Append((char)code);
                        at += 4;
                        break;
                    // Any other escaped character stands for itself. This covers \" \\ and \/, and
                    // also turns an unknown escape such as \q into q.
                    default: text.Append(escaped); break;
                }
            }
        }

        /// <summary>The tree's code for a build.</summary>
        internal static string Encode(IEnumerable<string> ids)
        {
            // Ids are joined in the order given, with no check for repeats or commas. ["a","b"]
            // gives "GT1:a,b", and no ids gives "GT1:", which Decode refuses because it names no
            // town.
            return CodeHead + CodeVersion.ToString(CultureInfo.InvariantCulture) + ":" + string.Join(",", new List<string>(ids).ToArray());
        }

        /// <summary>
        /// The towns a code names, in its order and without repeats. False, with the reason, for
        /// an empty code, text that is no tree code, a code of another version, or a code that
        /// names no town of this tree; unknown counts the ids this tree does not have.
        /// </summary>
        internal static bool Decode(TreeDef def, string code, out List<string> plan, out int unknown, out string reason)
        {
            // All three outputs are set before any return. A caller therefore always sees a list,
            // a count and a reason, with reason left empty on success.
            plan = new List<string>();
            unknown = 0;
            reason = "";
            string text = (code ?? "").Trim();
            if (text.Length == 0)
            {
                reason = Loc.T("tree_code_empty");
                return false;
            }
            // The text between "GT" and the first colon must parse with NumberStyles.None, meaning
            // digits only, with no sign or spaces. "GT1:a" has version 1. "GTx:a", "GT:a" and
            // "X1:a" all get tree_code_not, and StartsWith is checked before the substring is
            // taken.
            int colon = text.IndexOf(':');
            int version;
            if (colon < 0 || !text.StartsWith(CodeHead, StringComparison.Ordinal) ||
                !int.TryParse(text.Substring(CodeHead.Length, colon - CodeHead.Length), NumberStyles.None, CultureInfo.InvariantCulture, out version))
            {
                reason = Loc.T("tree_code_not");
                return false;
            }
            if (version != CodeVersion)
            {
                reason = Loc.T("tree_code_version", version.ToString(CultureInfo.InvariantCulture));
                return false;
            }
            // Everything after the first colon is split at commas and each part is trimmed. Empty
            // parts and ids already in plan are skipped. Unknown ids never enter plan, so a
            // repeated unknown id is counted each time. "GT1: a, b,a,,zz,zz", with a and b known
            // and zz unknown, gives plan [a, b] and unknown 2.
            foreach (string part in text.Substring(colon + 1).Split(','))
            {
                string id = part.Trim();
                if (id.Length == 0 || plan.Contains(id))
                {
                    continue;
                }
                if (def.Of(id) == null)
                {
                    unknown++;
                }
                else
                {
                    plan.Add(id);
                }
            }
            // A code naming only unknown or empty ids is refused, but unknown still holds its
            // count for the caller.
            if (plan.Count == 0)
            {
                reason = Loc.T("tree_code_none");
                return false;
            }
            return true;
        }

        /// <summary>The tree the definition's JSON describes, or <c>null</c> for text that is not one.</summary>
        internal static TreeDef Build(string json)
        {
            // The root must be a JSON object. An array, a bare value or text that is not JSON all
            // return null.
            Dictionary<string, object> root = ReadJson(json) as Dictionary<string, object>;
            if (root == null)
            {
                return null;
            }
            // A field that is missing, or has the wrong JSON type, takes the default shown.
            // Numbers arrive as doubles, and the cast to int truncates toward zero, so a level_top
            // of 59.9 becomes 59.
            TreeDef def = new TreeDef
            {
                Root = Str(root, "root"),
                CurveBase = (float)Num(root, "curve_base", 10),
                CurveSteep = (float)Num(root, "curve_steep", 1.25),
                LevelTop = (int)Num(root, "level_top", 60),
                PerLevel = (int)Num(root, "per_level", 1),
                PerBoss = (int)Num(root, "per_boss", 3),
                PerMidgardBoss = (int)Num(root, "per_midgard_boss", 2),
                Free = (int)Num(root, "free", 0),
                Ceilings = Ints(root, "ceilings", 1000),
                Floors = Ints(root, "floors", 0),
                ResetPrice = (int)Num(root, "reset_price", 0),
                MovePrice = (int)Num(root, "move_price", 0),
                BackPrice = (int)Num(root, "back_price", 0),
                ResetMinutes = (int)Num(root, "reset_minutes", 0),
                FreeResets = (int)Num(root, "free_resets", 0),
                FreeMoves = (int)Num(root, "free_moves", 0)
            };
            def.Bosses.AddRange(Strs(root, "bosses"));
            foreach (KeyValuePair<string, object> size in Map(root, "sizes"))
            {
                // A size that is not a number is kept as 0 rather than skipped.
                def.Sizes[size.Key] = size.Value is double ? (float)(double)size.Value : 0f;
            }
            foreach (KeyValuePair<string, object> feature in Map(root, "features"))
            {
                def.Features[feature.Key] = feature.Value as string ?? "";
            }
            // Items drops entries of the list that are not objects, so a stray value in regions is
            // ignored.
            foreach (Dictionary<string, object> item in Items(root, "regions"))
            {
                def.Regions.Add(new TreeRegionDef
                {
                    Id = Str(item, "id"), Name = Str(item, "name"), Gloss = Str(item, "gloss"), Blurb = Str(item, "blurb"),
                    Colour = Str(item, "colour"), Rune = Str(item, "rune"), Start = Str(item, "start")
                });
            }
            foreach (Dictionary<string, object> item in Items(root, "starts"))
            {
                TreeStartDef start = new TreeStartDef
                {
                    Id = Str(item, "id"), Region = Str(item, "region"), Kind = Str(item, "kind", "start"),
                    X = (float)Num(item, "x", 0), Y = (float)Num(item, "y", 0)
                };
                // Starts are keyed by id, so a later start with the same id replaces the earlier
                // one. Clusters below behave the same way, while nodes and edges are appended as
                // lists and keep duplicates.
                def.Starts[start.Id] = start;
            }
            foreach (Dictionary<string, object> item in Items(root, "clusters"))
            {
                TreeClusterDef cluster = new TreeClusterDef
                {
                    Id = Str(item, "id"), Name = Str(item, "name"), Gloss = Str(item, "gloss"), Icon = Str(item, "icon")
                };
                def.Clusters[cluster.Id] = cluster;
            }
            // The tree counts as a map only when every town has both coordinates.
            def.IsMap = true;
            foreach (Dictionary<string, object> item in Items(root, "nodes"))
            {
                // With no nodes at all IsMap stays true. Only the presence of the keys is tested,
                // so an x or y that is not a number still counts and Num reads it as 0.
                def.IsMap &= item.ContainsKey("x") && item.ContainsKey("y");
                TreeNodeDef node = new TreeNodeDef
                {
                    Id = Str(item, "id"), Name = Str(item, "name"), Gloss = Str(item, "gloss"), Kind = Str(item, "kind", "small"),
                    Region = Str(item, "region"), Cluster = Str(item, "cluster"), MapX = (float)Num(item, "x", 0),
                    MapY = (float)Num(item, "y", 0), Cost = (int)Num(item, "cost", 1), Needs = Str(item, "needs"),
                    Bosses = (int)Num(item, "bosses", 0)
                };
                // Only string entries of stats, drawbacks and links are kept.
                node.Stats.AddRange(Strs(item, "stats"));
                node.Drawbacks.AddRange(Strs(item, "drawbacks"));
                node.Links.AddRange(Strs(item, "links"));
                def.Nodes.Add(node);
            }
            // Arc depends only on the presence of both cx and cy, whatever their type. A centre
            // that is not numeric still makes an arc about 0,0.
            foreach (Dictionary<string, object> item in Items(root, "edges"))
            {
                // An edge with a centre bows round it.
                def.Edges.Add(new TreeEdgeDef
                {
                    A = Str(item, "a"), B = Str(item, "b"), Arc = item.ContainsKey("cx") && item.ContainsKey("cy"),
                    Cx = (float)Num(item, "cx", 0), Cy = (float)Num(item, "cy", 0)
                });
            }
            return def;
        }

        private static string Str(Dictionary<string, object> map, string key, string fallback = "")
        {
            object raw;
            // The fallback covers a missing key, a JSON null and any value that is not a string.
            return map.TryGetValue(key, out raw) && raw is string ? (string)raw : fallback;
        }

        private static double Num(Dictionary<string, object> map, string key, double fallback)
        {
            object raw;
            // ReadJson stores every number as a double, so this type test accepts any JSON number.
            // A quoted number such as "10" still takes the fallback.
            return map.TryGetValue(key, out raw) && raw is double ? (double)raw : fallback;
        }

        private static Dictionary<string, object> Map(Dictionary<string, object> map, string key)
        {
            object raw;
            // A fresh empty dictionary stands in for a missing or wrong-typed value, so callers
            // can iterate without a null check.
            return map.TryGetValue(key, out raw) && raw is Dictionary<string, object> ? (Dictionary<string, object>)raw : new Dictionary<string, object>();
        }

        private static List<Dictionary<string, object>> Items(Dictionary<string, object> map, string key)
        {
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
            object raw;
            if (map.TryGetValue(key, out raw) && raw is List<object>)
            {
                foreach (object item in (List<object>)raw)
                {
                    if (item is Dictionary<string, object>)
                    {
                        items.Add((Dictionary<string, object>)item);
                    }
                }
            }
            return items;
        }

        private static List<string> Strs(Dictionary<string, object> map, string key)
        {
            // The result is always a new list, empty when the key is missing or not an array.
            List<string> strings = new List<string>();
            object raw;
            if (map.TryGetValue(key, out raw) && raw is List<object>)
            {
                foreach (object item in (List<object>)raw)
                {
                    if (item is string)
                    {
                        strings.Add((string)item);
                    }
                }
            }
            return strings;
        }

        private static int[] Ints(Dictionary<string, object> map, string key, int fallback)
        {
            List<int> ints = new List<int>();
            object raw;
            if (map.TryGetValue(key, out raw) && raw is List<object>)
            {
                foreach (object item in (List<object>)raw)
                {
                    if (item is double)
                    {
                        // Each number is truncated to an int, and entries that are not numbers are
                        // dropped.
                        ints.Add((int)(double)item);
                    }
                }
            }
            // The table is never empty. A missing or empty list, or one with no numbers, gives the
            // single fallback, such as {1000} for ceilings. This matters because
            // TreeRules.ByBosses indexes table.Length - 1 and clamps the boss count to it.
            return ints.Count > 0 ? ints.ToArray() : new[] { fallback };
        }
    }
}
