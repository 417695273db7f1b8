/*
 * The names and descriptions of settings in the languages beside English, by language code and
 * setting key. Add takes a language by its game name (Russian) or by its code (ru).
 */
using System;
using System.Collections.Generic;

namespace CysaRa
{
    internal static class SettingWords
    {
        /// The game's language names and the codes the words are kept under.
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "English", "en" }, { "Russian", "ru" }, { "Spanish", "es" },
            { "Portuguese_Brazilian", "pt" }, { "Italian", "it" },
        };

        /// Language code, then setting key, then its name in that language.
        private static readonly Dictionary<string, Dictionary<string, string>> Names =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        /// Language code, then setting key, then its description in that language.
        private static readonly Dictionary<string, Dictionary<string, string>> MoreDescriptions =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        /// The code of a language given by its game name; a code comes back as it is.
        internal static string CodeOf(string language)
        {
            return language != null && Codes.TryGetValue(language, out string code) ? code : language ?? "";
        }

        internal static void Add(string language, string key, string name, string description)
        {
            string code = CodeOf(language);
            Put(Names, code, key, name);
            Put(MoreDescriptions, code, key, description);
        }

        private static void Put(Dictionary<string, Dictionary<string, string>> table, string code, string key, string text)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(text)) return;
            if (!table.TryGetValue(code, out var words))
            {
                words = new Dictionary<string, string>(StringComparer.Ordinal);
                table[code] = words;
            }
            words[key] = text;
        }

        /// A setting's name in a language; the key itself when that language has none.
        internal static string NameIn(string language, string key)
        {
            return Names.TryGetValue(CodeOf(language), out var words) && words.TryGetValue(key, out string name) ? name : key;
        }
    }
}
