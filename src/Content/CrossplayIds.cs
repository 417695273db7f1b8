/*
 * Turns a joiner's platform id and PlayFab id into the text forms used for printing and for
 * matching hand-written lists. TryParse and the private Split break an id into platform and user,
 * expanding a short tag through the ShortForms table. Shown goes the other way: it prints the
 * short tag and, on consoles, the number multiplied by Scramble. Forms gathers every printing
 * without duplicates, Listed compares them case-insensitively with each list entry, and Describe
 * builds one readable line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CysaRa.Content
{
    /// <summary>
    /// The two forms a crossplay player's id comes in, and the printing that goes with them:
    /// a long platform name ("Steam_123") or its one-letter tag ("V_123"). An id with no
    /// platform is taken to be Steam.
    /// </summary>
    internal static class CrossplayIds
    {
        internal const string Steam = "Steam";
        internal const string PlayFabPrefix = "PlayFab_";

        /// <summary>Multiplier that scrambles a console account id for display.</summary>
        internal const ulong Scramble = 11400714819323198485UL;

        /// <summary>Splits "Platform_user" at the first underscore; a short platform tag is expanded to its long name.</summary>
        internal static bool TryParse(string text, out string platform, out string user)
        {
            platform = null; user = null;
            if (string.IsNullOrEmpty(text)) return false;
            var at = text.IndexOf('_');
            // Example: "V_123" splits at index 1 into the tag "V", expanded to "Steam", and the
            // user "123". "_123" and "Steam_" fail because the underscore is first or last. Only
            // the first underscore splits, so "Xbox_a_b" gives the user "a_b".
            if (at <= 0 || at == text.Length - 1) return false;
            var head = text.Substring(0, at);
            var longName = LongName(head);
            // An unknown head is kept as written, so "Foo_5" keeps the platform "Foo".
            platform = longName ?? head;
            user = text.Substring(at + 1); return true;
        }

        /// <summary>
        /// Returns empty rather than half an id when the platform is missing or the user is null.
        /// </summary>
        internal static string Full(string platform, string user) =>
            string.IsNullOrEmpty(platform) || user == null ? "" : platform + "_" + user;

        internal static bool OnConsole(string platform) =>
            platform == "Nintendo" || platform == "PlayStation" || platform == "Xbox" || platform == "GameCenter";

        /// <summary>The short printing of an id: its platform tag and the number, scrambled on consoles.</summary>
        internal static string Shown(string platform, string user)
        {
            // A non-numeric user cannot be scrambled, so the full id comes back instead of a short
            // one.
            if (!ulong.TryParse(user, NumberStyles.Integer, CultureInfo.InvariantCulture, out var raw))
                return Full(platform, user);
            var head = ShortName(platform) ?? platform;
            // Example: Steam_123 prints as V_123 with its number unchanged, while a PlayStation id
            // prints with the tag S and the product of its number and Scramble.
            var value = OnConsole(platform) ? raw * Scramble : raw;
            // A zero value, or a platform with neither a tag nor a name, prints as empty, and Add
            // then skips it.
            return value == 0 || string.IsNullOrEmpty(head) ? "" : head + "_" + value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Every printing of one id that is worth matching against: the full id, on Steam
        /// its user half alone, the short printing, and the PlayFab id with and without its prefix.</summary>
        internal static List<string> Forms(string host, string playfab)
        {
            var forms = new List<string>();
            var id = (host ?? "").Trim();
            if (id.Length > 0)
            {
                // An id without a usable platform prefix is read as Steam, with the whole string
                // as the user.
                Split(id, out var platform, out var user);
                Add(forms, Full(platform, user));
                // Example: "Steam_76" yields "Steam_76", "76" and "V_76".
                if (platform == Steam) Add(forms, user);
                Add(forms, Shown(platform, user));
            }
            var pf = (playfab ?? "").Trim();
            // A PlayFab id "ab" adds both "ab" and "PlayFab_ab".
            if (pf.Length > 0) { Add(forms, pf); Add(forms, PlayFabPrefix + pf); }
            return forms;
        }

        /// <summary>Whether a stored, hand-written list names this joiner under any form.</summary>
        internal static bool Listed(IEnumerable<string> list, string host, string playfab)
        {
            if (list == null) return false;
            var forms = Forms(host, playfab);
            // With no forms, for instance when both ids are blank, nothing can match.
            if (forms.Count == 0) return false;
            foreach (var entry in list)
            {
                var name = (entry ?? "").Trim();
                // Blank and null entries are skipped, so they never match anything.
                if (name.Length == 0) continue;
                foreach (var form in forms)
                    if (string.Equals(name, form, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>A readable description of a joiner's ids.</summary>
        internal static string Describe(string host, string playfab)
        {
            var id = (host ?? "").Trim();
            var shown = "";
            if (id.Length > 0)
            {
                Split(id, out var platform, out var user);
                // Consoles show the short scrambled form, and the full id is used if that form
                // comes out empty.
                shown = OnConsole(platform) ? Shown(platform, user) : Full(platform, user);
                if (shown.Length == 0) shown = Full(platform, user);
            }
            var pf = (playfab ?? "").Trim();
            if (pf.Length == 0) return shown;
            // Example: host "Steam_7" and PlayFab "p" give "Steam_7 PlayFab_p"; with no host the
            // result is just "PlayFab_p".
            return shown.Length == 0 ? PlayFabPrefix + pf : shown + " " + PlayFabPrefix + pf;
        }

        internal static string PlatformOf(string host)
        {
            var id = (host ?? "").Trim();
            if (id.Length == 0) return "";
            // A bare id with no prefix returns "Steam", because Split defaults to it.
            Split(id, out var platform, out _);
            return platform ?? "";
        }

        private static void Split(string id, out string platform, out string user)
        {
            // Never fails: anything TryParse rejects becomes a Steam id with the whole text as the
            // user.
            if (!TryParse(id, out platform, out user)) { platform = Steam; user = id; }
        }

        private static void Add(List<string> forms, string form)
        {
            // Keeps empties and duplicates out of the list. Contains is case-sensitive, so two
            // forms that differ only in case are both kept.
            if (string.IsNullOrEmpty(form) || forms.Contains(form)) return;
            forms.Add(form);
        }

        private static string LongName(string head)
        {
            // Maps a short tag to its long name by the second column; an unknown tag gives null.
            foreach (var row in ShortForms)
                if (row[1] == head) return row[0];
            return null;
        }

        private static string ShortName(string platform)
        {
            // Maps a long name to its short tag by the first column; an unknown platform gives
            // null.
            foreach (var row in ShortForms)
                if (row[0] == platform) return row[1];
            return null;
        }

        /// <summary>Long name first, then its short tag.</summary>
        private static readonly string[][] ShortForms =
        {
            new[] { "PlayStation", "S" },
            new[] { "Xbox", "X" },
            new[] { "Nintendo", "N" },
            new[] { "GameCenter", "A" },
            new[] { "Steam", "V" },
        };
    }
}
