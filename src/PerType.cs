/*
 * Reads per-item timing lists such as "Carrot=0.8, Turnip=+600" into Shift values keyed by
 * squashed names. Cached keeps one Table per setting name and rebuilds it whenever that setting's
 * text changes. It then answers from the table's per-prefab cache, or tries the caller's alias
 * names in order. Seconds and Factor apply the shift that was found to a base time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CysaRa
{
    /// How much longer or shorter something takes. A shift is a factor plus a number of seconds added.
    /// Carrot=0.8 makes carrots take 80% as long. Carrot=+600 makes them take ten minutes longer.
    ///
    /// Names are compared after case is ignored and everything other than letters and digits is removed.
    internal readonly struct Shift
    {
        /// <summary>
        /// A scale of 1 and nothing added leave every time as it is. This is returned for empty
        /// lists and for unmatched names.
        /// </summary>
        internal static readonly Shift None = new Shift(1f, 0f);

        internal readonly float Scale;
        internal readonly float Add;

        internal Shift(float scale, float add)
        {
            Scale = scale;
            Add = add;
        }

        internal bool Plain { get { return Mathf.Approximately(Scale, 1f) && Mathf.Approximately(Add, 0f); } }

        /// The seconds an item takes. global is how much its kind already changed them.
        internal float Seconds(float baseSeconds, float global = 1f)
        {
            // With base 1000 and global 1, a scale of 0.8 gives 800 and +600 gives 1600. The
            // result never drops below 1 second: 50 s at scale 0.01 gives 0.5, which becomes 1.
            return Mathf.Max(1f, baseSeconds * global * Scale + Add);
        }

        /// The same change, given as a multiplier of the base seconds.
        internal float Factor(float baseSeconds, float global = 1f)
        {
            // A base of zero or less would divide by zero. So the factor is then just global times
            // Scale, and Add and the one-second floor are left out.
            if (baseSeconds <= 0f) return global * Scale;
            // A base of 1000 with +600 gives 1600 / 1000 = 1.6.
            return Seconds(baseSeconds, global) / baseSeconds;
        }
    }

    internal static class PerType
    {
        /// <summary>
        /// Raw is the text the table was built from. Cache holds answers per prefab name and is
        /// dropped together with the table when the text changes.
        /// </summary>
        private sealed class Table
        {
            public string Raw;
            public Dictionary<string, Shift> Values;
            public Dictionary<string, Shift> Cache;
        }

        private static readonly Regex NotLetters = new Regex("[^\\p{L}\\p{Nd}]");
        private static readonly Dictionary<string, Table> Tables =
            new Dictionary<string, Table>(StringComparer.Ordinal);

        /// The most seconds one entry may add.
        internal const float MostAdded = 1000000f;

        internal static bool IsEmpty(Synced<string> setting)
        {
            return setting == null || string.IsNullOrWhiteSpace(setting.Value);
        }

        /// Each list is parsed once for each value it takes, and the answer is remembered per prefab.
        /// Only the prefab name of gameObject is compared.
        internal static Shift Cached<T>(Synced<string> setting, string settingName, GameObject gameObject,
            T source, Func<GameObject, T, string, string[]> aliases)
        {
            // An empty setting never creates or touches a table.
            if (IsEmpty(setting)) return Shift.None;
            Table table = TableFor(setting.Value, settingName);
            string prefab = PrefabName(gameObject);
            // The cache key is the prefab name alone. A second call with the same prefab but a
            // different source gets the first answer back.
            if (table.Cache.TryGetValue(prefab, out Shift cached)) return cached;
            Shift found = Lookup(table, aliases(gameObject, source, prefab));
            // Not remembered before the game's localization is up, because names read then are still
            // untranslated tokens.
            if (Localization.instance != null) table.Cache[prefab] = found;
            return found;
        }

        private static Table TableFor(string raw, string settingName)
        {
            // A table is rebuilt on any change of text. The old cache goes with it, so stale
            // per-prefab answers cannot survive an edit.
            if (!Tables.TryGetValue(settingName, out Table table) || table.Raw != raw)
            {
                table = new Table { Raw = raw, Values = Parse(raw, settingName),
                    Cache = new Dictionary<string, Shift>(StringComparer.Ordinal) };
                Tables[settingName] = table;
            }
            return table;
        }

        private static Shift Lookup(Table table, string[] names)
        {
            foreach (string name in names)
            {
                string key = Squash(name);
                // The first alias that matches wins. Names that squash to nothing are skipped,
                // since Parse never stores an empty key.
                if (key.Length > 0 && table.Values.TryGetValue(key, out Shift value)) return value;
            }
            return Shift.None;
        }

        /// One amount after the equals sign. "0.8" or "0.8x" multiplies, and "+600" or "+600s" adds
        /// seconds. Decimals are written with a dot.
        internal static bool TryAmount(string text, out Shift shift)
        {
            shift = Shift.None;
            string value = (text ?? "").Trim();
            // A leading "+" means added seconds, with any trailing s or S removed. Otherwise any
            // trailing x or X is removed. For example, "+600s" becomes "600" and "0.8x" becomes
            // "0.8".
            bool adds = value.StartsWith("+", StringComparison.Ordinal);
            if (adds)
                value = value.Substring(1).Trim().TrimEnd('s', 'S');
            else
                value = value.TrimEnd('x', 'X');
            // A second sign is rejected, so "++5" and "-0.5" fail, as do negative, NaN and
            // infinite numbers. NumberStyles.Float also accepts an exponent, as in "1e3".
            if (value.Length == 0 || value.StartsWith("+", StringComparison.Ordinal)
                || value.StartsWith("-", StringComparison.Ordinal)
                || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)
                || float.IsNaN(number) || float.IsInfinity(number) || number < 0f)
                return false;
            // Added seconds are capped at MostAdded, and factors are clamped to 0.01..100. So "0"
            // becomes 0.01 and "250" becomes 100.
            shift = adds ? new Shift(1f, Mathf.Min(number, MostAdded))
                : new Shift(Mathf.Clamp(number, 0.01f, 100f), 0f);
            return true;
        }

        private static Dictionary<string, Shift> Parse(string raw, string settingName)
        {
            Dictionary<string, Shift> values = new Dictionary<string, Shift>(StringComparer.Ordinal);
            // Commas, semicolons and newlines all split entries. Blank pieces from ",," or empty
            // lines are skipped after trimming.
            foreach (string part in raw.Split(new char[] { ',', ';', '\n' }))
            {
                string entry = part.Trim();
                if (entry.Length == 0) continue;
                // The first '=' or ':' separates name from amount, so "Carrot:+600" is accepted. A
                // result of zero or less means there is no separator or no name before it.
                int split = entry.IndexOfAny(new char[] { '=', ':' });
                if (split <= 0 || !TryAmount(entry.Substring(split + 1), out Shift shift))
                    Plugin.Log.LogWarning(settingName + ": couldn't read \"" + entry
                        + "\". Write it like Carrot=0.5 to multiply or Carrot=+600 to add seconds, with a dot for decimals.");
                else
                {
                    // The name is squashed, so "Turnip_Seeds" is stored as "turnipseeds". A later
                    // entry that squashes to the same key replaces an earlier one.
                    string key = Squash(entry.Substring(0, split));
                    if (key.Length > 0) values[key] = shift;
                    else Plugin.Log.LogWarning(settingName + ": couldn't read \"" + entry
                        + "\". Put a name before the =, like Carrot=0.5.");
                }
            }
            return values;
        }

        internal static string Squash(string text)
        {
            // "(Clone)" is removed before other characters are dropped, and only in that exact
            // case. "Carrot(Clone)" gives "carrot".
            return NotLetters.Replace((text ?? "").Replace("(Clone)", ""), "").ToLowerInvariant();
        }

        /// <summary>
        /// The word is removed from the already squashed text, so it must be given squashed itself.
        /// Without("Seed Carrot", "seed") gives "carrot", but "Seed" would remove nothing.
        /// </summary>
        internal static string Without(string text, string word)
        {
            return Squash(text).Replace(word, "");
        }

        /// <summary>
        /// Gives "" for an empty token. The token itself comes back when localization is not up yet
        /// or Localize throws.
        /// </summary>
        internal static string Localized(string token)
        {
            if (string.IsNullOrEmpty(token)) return "";
            try { return Localization.instance != null ? Localization.instance.Localize(token) : token; }
            catch (Exception) { return token; }
        }

        internal static string PrefabName(GameObject gameObject)
        {
            // A null object gives "", which Cached then uses as an ordinary cache key.
            if (gameObject == null) return "";
            return Utils.GetPrefabName(gameObject);
        }
    }
}
