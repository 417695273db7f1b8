/*
 * Parses a small indentation-based YAML subset into a tree of Node objects, each holding a map, a
 * list or a scalar value plus its source line. Parse first turns the text into Row records,
 * dropping comments and blank lines. Block then walks those rows recursively through one shared
 * index passed by ref: each call consumes the rows at its own indent and recurses when a deeper
 * row follows. Malformed rows become messages in the caller's problems list, which may be null.
 * Callers read settings through Node's lookups, which fall back when a key is missing or
 * unparsable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CysaRa.Content
{
    internal static class QolAdminYaml
    {
        // A small YAML subset: nested mappings by indentation, block lists,
        // scalars, # comments. Anchors, aliases and the flow syntax are not
        // supported.
        internal static Node Parse(string text, List<string> problems)
        {
            var rows = new List<Row>();
            // Null text is read as empty, and carriage returns are removed so CRLF and LF files
            // split the same way.
            string[] raw = (text ?? "").Replace("\r", "").Split('\n');
            for (int i = 0; i < raw.Length; i++)
            {
                string source = raw[i];
                // A comment is "#" at the start of the trimmed text or after
                // a space - text values may hold bare "#" characters.
                int hash = source.IndexOf(" #", StringComparison.Ordinal);
                if (source.TrimStart().StartsWith("#", StringComparison.Ordinal)) continue;
                // Cuts at the first space-hash pair, so "cost: 5 # note" becomes "cost: 5" while
                // "a#b" keeps its hash.
                if (hash >= 0) source = source.Substring(0, hash);
                string body = source.Trim();
                if (body.Length == 0) continue;
                int indent = 0;
                while (indent < source.Length && source[indent] == ' ') indent++;
                rows.Add(new Row { Indent = indent, Text = body, Line = i + 1 });
            }

            int at = 0;
            Node root = new Node { Map = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase) };
            // The root indent is the smallest one, so a uniformly indented document still parses
            // and a first row set deeper than the rest is reported rather than ending the root;
            // with no rows the result is an empty map.
            int least = int.MaxValue;
            foreach (Row row in rows) least = Math.Min(least, row.Indent);
            if (rows.Count > 0) root = Block(rows, ref at, least, problems);
            // Rows a root list stops before are reported, not dropped without a word.
            for (; at < rows.Count; at++) problems?.Add("line " + rows[at].Line + ": the spacing is wrong here");
            return root;
        }

        // Either a mapping or a list, decided by the first row at this indent.
        private static Node Block(List<Row> rows, ref int at, int indent, List<string> problems)
        {
            Node node = new Node { Line = rows[at].Line };
            if (rows[at].Text.StartsWith("- ", StringComparison.Ordinal) || rows[at].Text == "-")
            {
                node.List = new List<Node>();
                while (at < rows.Count && rows[at].Indent == indent
                    && (rows[at].Text.StartsWith("- ", StringComparison.Ordinal) || rows[at].Text == "-"))
                {
                    Row row = rows[at];
                    // A bare "-" has length 1 and so gives an empty inline part.
                    string inline = row.Text.Length > 1 ? row.Text.Substring(2).Trim() : "";
                    if (inline.Length == 0)
                    {
                        at++;
                        // A bare dash takes the deeper block below it as its item, or else becomes
                        // an empty scalar.
                        node.List.Add(at < rows.Count && rows[at].Indent > indent
                            ? Block(rows, ref at, rows[at].Indent, problems)
                            : new Node { Value = "", Line = row.Line });
                    }
                    // Only a colon followed by a space or ending the item starts a mapping, so
                    // "- 10:30" stays a scalar.
                    else if (inline.IndexOf(": ", StringComparison.Ordinal) < 0 && !inline.EndsWith(":", StringComparison.Ordinal))
                    {
                        node.List.Add(new Node { Value = Clean(inline), Line = row.Line });
                        at++;
                    }
                    else
                    {
                        // "- Name: X" then the continuation lines sit deeper.
                        rows[at] = new Row { Indent = indent + 2, Text = inline, Line = row.Line };
                        node.List.Add(Block(rows, ref at, indent + 2, problems));
                    }
                }
                return node;
            }

            node.Map = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            while (at < rows.Count && rows[at].Indent >= indent)
            {
                Row row = rows[at];
                // A deeper row left over here, such as one indented under a key that already had
                // a scalar value, is reported, and only that one row is skipped.
                if (row.Indent > indent) { problems?.Add("line " + row.Line + ": the spacing is wrong here"); at++; continue; }
                int colon = row.Text.IndexOf(':');
                // A row with no colon, or one starting with a colon, is reported and skipped.
                if (colon <= 0) { problems?.Add("line " + row.Line + ": " + row.Text); at++; continue; }
                string key = Clean(row.Text.Substring(0, colon));
                // The split is at the first colon, so "url: a:b" gives the key "url" and the value
                // "a:b".
                string rest = row.Text.Substring(colon + 1).Trim();
                at++;
                Node value;
                if (rest.Length == 0 && at < rows.Count && rows[at].Indent > indent)
                    value = Block(rows, ref at, rows[at].Indent, problems);
                else
                    value = new Node { Value = Clean(rest), Line = row.Line };
                // Keys compare case-insensitively, and a repeated key overwrites the earlier one.
                node.Map[key] = value;
            }
            return node;
        }

        private static string Clean(string value)
        {
            string text = value.Trim();
            // Strips one matching pair of outer quotes; escapes inside are kept as written.
            if (text.Length >= 2 && ((text[0] == '"' && text[text.Length - 1] == '"')
                || (text[0] == '\'' && text[text.Length - 1] == '\''))) text = text.Substring(1, text.Length - 2);
            return text;
        }

        internal sealed class Node
        {
            public Dictionary<string, Node> Map;
            public List<Node> List;
            public string Value;
            public int Line;

            internal Node Get(string key)
            {
                Node found;
                // A list or scalar node has no Map, so lookups on it return null.
                return Map != null && Map.TryGetValue(key, out found) ? found : null;
            }

            internal float Number(string key, float fallback)
            {
                Node node = Get(key);
                float parsed;
                // Invariant culture makes "1.5" parse in every locale; "1,5" fails and returns the
                // fallback.
                return node != null && node.Value != null
                    && float.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)
                        ? parsed : fallback;
            }

            // true/false, yes/no, on/off and 1/0.
            internal bool Flag(string key, bool fallback)
            {
                Node node = Get(key);
                if (node == null || node.Value == null) return fallback;
                // Matching ignores case, so "Yes" is true, and any unlisted word such as "maybe"
                // gives the fallback.
                switch (node.Value.ToLowerInvariant())
                {
                    case "true": case "yes": case "on": case "1": return true;
                    case "false": case "no": case "off": case "0": return false;
                    default: return fallback;
                }
            }

            /// <summary>
            /// Returns null both for a missing key and for a key whose value is a nested map or
            /// list.
            /// </summary>
            internal string Text(string key) { Node node = Get(key); return node == null ? null : node.Value; }
        }

        private struct Row { public int Indent; public string Text; public int Line; }
    }
}
