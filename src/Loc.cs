/*
 * The add-on's own texts in each language. Init reads the embedded translation files, named
 * CysaRa.Translations.<Language>.<name>.json, each a flat JSON object of key and text; AddRuntime
 * adds texts from code. T gives a text in the game's language, falling back to English and then to
 * the key. Token gives the game a $key token for a text, so names on items and pieces follow the
 * game's language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace CysaRa
{
    internal static class Loc
    {
        private const string Prefix = "CysaRa.Translations.";
        private const string English = "English";

        /// The languages AddRuntime fills, in the order of its arguments after English.
        private static readonly string[] RuntimeLanguages = { "Russian", "Spanish", "Portuguese_Brazilian", "Italian" };

        /// Language, then key, then text.
        private static readonly Dictionary<string, Dictionary<string, string>> Words =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        internal static void Init()
        {
            Assembly assembly = typeof(Loc).Assembly;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(Prefix, StringComparison.Ordinal) || !name.EndsWith(".json", StringComparison.Ordinal)) continue;
                string rest = name.Substring(Prefix.Length);
                int dot = rest.IndexOf('.');
                if (dot <= 0) continue;
                string language = rest.Substring(0, dot);
                try
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        foreach (KeyValuePair<string, string> pair in ReadJson(reader.ReadToEnd()))
                            Add(language, pair.Key, pair.Value);
                    }
                }
                catch (Exception e) { Plugin.Log.LogWarning("Could not read the texts in " + name + ": " + e.Message); }
            }
        }

        /// A text for every language at once: the key, then English, Russian, Spanish, Portuguese
        /// and Italian.
        internal static void AddRuntime(string key, string english, string russian, string spanish, string portuguese, string italian)
        {
            Add(English, key, english);
            string[] texts = { russian, spanish, portuguese, italian };
            for (int i = 0; i < RuntimeLanguages.Length; i++) Add(RuntimeLanguages[i], key, texts[i]);
        }

        private static void Add(string language, string key, string text)
        {
            if (string.IsNullOrEmpty(key) || text == null) return;
            if (!Words.TryGetValue(language, out var words))
            {
                words = new Dictionary<string, string>(StringComparer.Ordinal);
                Words[language] = words;
            }
            words[key] = text;
        }

        internal static bool Has(string language, string key)
        {
            return language != null && key != null && Words.TryGetValue(language, out var words) && words.ContainsKey(key);
        }

        /// The game's language, English before the game has one.
        internal static string Current()
        {
            string language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null;
            return string.IsNullOrEmpty(language) ? English : language;
        }

        private static string Text(string key)
        {
            if (key == null) return "";
            if (Words.TryGetValue(Current(), out var words) && words.TryGetValue(key, out string text)) return text;
            if (Words.TryGetValue(English, out words) && words.TryGetValue(key, out text)) return text;
            return key;
        }

        /// The text for a key in the game's language, with {0}, {1}... filled from args.
        internal static string T(string key, params object[] args)
        {
            string text = Text(key);
            if (args == null || args.Length == 0) return text;
            try { return string.Format(CultureInfo.CurrentCulture, text, args); }
            catch (FormatException) { return text; }
        }

        /// The game's $token for a key, with the text in the game's language behind it.
        internal static string Token(string key)
        {
            if (Localization.instance != null) Localization.instance.AddWord(key, Text(key));
            return "$" + key;
        }

        /// Reads a flat JSON object whose values are all strings.
        private static IEnumerable<KeyValuePair<string, string>> ReadJson(string json)
        {
            int at = json.IndexOf('{');
            if (at < 0) yield break;
            at++;
            while (true)
            {
                at = Skip(json, at);
                if (at >= json.Length || json[at] == '}') yield break;
                if (json[at] == ',') { at++; continue; }
                string key = ReadString(json, ref at);
                at = Skip(json, at);
                if (at >= json.Length || json[at] != ':') throw new FormatException("a colon is missing after \"" + key + "\"");
                at = Skip(json, at + 1);
                yield return new KeyValuePair<string, string>(key, ReadString(json, ref at));
            }
        }

        private static int Skip(string json, int at)
        {
            while (at < json.Length && char.IsWhiteSpace(json[at])) at++;
            return at;
        }

        private static string ReadString(string json, ref int at)
        {
            if (at >= json.Length || json[at] != '"') throw new FormatException("a text was expected at " + at);
            var text = new StringBuilder();
            at++;
            while (at < json.Length && json[at] != '"')
            {
                char c = json[at++];
                if (c != '\\' || at >= json.Length) { text.Append(c); continue; }
                char escaped = json[at++];
                switch (escaped)
                {
                    case 'n': text.Append('\n'); break;
                    case 't': text.Append('\t'); break;
                    case 'r': text.Append('\r'); break;
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'u':
                        text.Append((char)int.Parse(json.Substring(at, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        at += 4;
                        break;
                    default: text.Append(escaped); break;
                }
            }
            at++;
            return text.ToString();
        }
    }
}
