/*
 * Decides which chests crafting may draw from, which chests crafting may take a given item from,
 * and which items a chest refuses when storing from the ground or the player's pockets. Each
 * public entry point first calls Sync, which rereads the raw settings and the language at most
 * once per frame, reparses changed ones into patterns and tables, and moves a version number on.
 * Of then resolves each chest through a per-chest cache that is refreshed when that version moves
 * or a few seconds pass. Filtered lists come from a small ring of reused lists. Any exception
 * switches every rule off for the rest of the session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using CysaRa.Content;

namespace CysaRa
{
    // Rules for which chests crafting may use and what each chest accepts. A chest is matched by three
    // names: the name the player gave it, its prefab name, and the localized name of the piece it was
    // built as. Patterns may use * as a wildcard.
    //
    // Item rules list allowed and refused items per chest. An item is blocked if an allow list exists and
    // does not want it, or if a deny list wants it, so a refusal wins over an allowance.
    internal static class QolChestRules
    {
        /// <summary>
        /// Crafting switch; Apply and ForItem do nothing unless it is on.
        /// </summary>
        internal static Synced<bool> Enabled;
        /// <summary>
        /// Skips and Only are pattern lists read by Patterns; Items, Ground and Pockets are clause
        /// tables read by Table.
        /// </summary>
        internal static Synced<string> Skips;
        internal static Synced<string> Only;
        internal static Synced<string> Items;
        /// <summary>
        /// Store switch; only Refuses reads it.
        /// </summary>
        internal static Synced<bool> StoreEnabled;
        internal static Synced<string> Ground;
        internal static Synced<string> Pockets;

        // A chest's names are read again after this many seconds.
        private const float Recheck = 3f;
        /// <summary>
        /// Cap on cached chests in Known; reaching it makes Of call Forget before adding another.
        /// </summary>
        private const int MostChests = 4096;
        /// <summary>
        /// Number of reusable lists Borrow cycles through.
        /// </summary>
        private const int Ring = 8;
        /// <summary>
        /// Key of the ZDO string that holds the player's own name for a chest.
        /// </summary>
        private const string ChestNameKey = "MP_ChestName";

        /// <summary>
        /// Index in Pool of the list Borrow hands out next.
        /// </summary>
        private static int _next;
        /// <summary>
        /// Moved on by Sync whenever any rule or the language changes; a chest cached under an
        /// older value is resolved again.
        /// </summary>
        private static int _version;
        private static string _language;
        /// <summary>
        /// Raw setting text last parsed, compared ordinally in Sync to notice edits.
        /// </summary>
        private static string _skipsRaw;
        private static string _onlyRaw;
        private static string _itemsRaw;
        private static string _groundRaw;
        private static string _pocketsRaw;

        // Set after the first error, which is logged once; from then on every chest is used as in vanilla.
        private static bool _failed;

        /// <summary>
        /// Eight empty lists, each starting with room for 64 chests.
        /// </summary>
        private static List<Container>[] MakePool()
        {
            var pool = new List<Container>[Ring];
            for (int i = 0; i < Ring; i++) pool[i] = new List<Container>(64);
            return pool;
        }

        /// <summary>
        /// False while the setting is not yet bound, so the rules stay off rather than throwing.
        /// </summary>
        private static bool CraftOn => Enabled != null && Enabled.Value;
        private static bool StoreOn => StoreEnabled != null && StoreEnabled.Value;

        /// <summary>
        /// A missing setting or a null value both read as an empty string, which parses to no
        /// rules.
        /// </summary>
        private static string Text(Synced<string> setting)
        {
            return setting == null ? "" : setting.Value ?? "";
        }

        // A changed setting or language changes what known chests resolve to, so the version moves on
        // and every chest is resolved again.
        private static void Sync()
        {
            // Sync is called on every query, but the work is done once per frame; _frame starts at
            // -1, so the first call always runs.
            int frame = UnityEngine.Time.frameCount;
            if (frame == _frame) return;
            _frame = frame;

            string language = Loc.Current();
            string skipsRaw = Text(Skips);
            string onlyRaw = Text(Only);
            string itemsRaw = Text(Items);
            string groundRaw = Text(Ground);
            string pocketsRaw = Text(Pockets);

            // A language change alone sets changed, so every table below is rebuilt and its
            // Entry.Seen answers are thrown away along with the old entries.
            bool changed = !string.Equals(language, _language, StringComparison.Ordinal);
            // Because each test starts with changed, an edit to one setting also reparses every
            // setting after it in this order, though never the ones before it.
            if (changed || !string.Equals(skipsRaw, _skipsRaw, StringComparison.Ordinal))
            { _skipsRaw = skipsRaw; _skip = Patterns(skipsRaw); changed = true; }
            if (changed || !string.Equals(onlyRaw, _onlyRaw, StringComparison.Ordinal))
            { _onlyRaw = onlyRaw; _only = Patterns(onlyRaw); changed = true; }
            if (changed || !string.Equals(itemsRaw, _itemsRaw, StringComparison.Ordinal))
            { _itemsRaw = itemsRaw; _craftItems = Table(itemsRaw, "Crafting chest items"); changed = true; }
            if (changed || !string.Equals(groundRaw, _groundRaw, StringComparison.Ordinal))
            { _groundRaw = groundRaw; _groundItems = Table(groundRaw, "Chests take from the ground"); changed = true; }
            if (changed || !string.Equals(pocketsRaw, _pocketsRaw, StringComparison.Ordinal))
            { _pocketsRaw = pocketsRaw; _pocketItems = Table(pocketsRaw, "Chests take from your pockets"); changed = true; }

            // The language is stored only here; when nothing changed it already equals the stored
            // one.
            if (!changed) return;
            _language = language;
            _version++;
        }

        /// <summary>
        /// Splits on commas, semicolons and newlines, then trims and lowercases; "Ore chest,
        /// *Barrel*" becomes ["ore chest", "*barrel*"]. Empty input gives an empty array.
        /// </summary>
        private static string[] Patterns(string raw)
        {
            var list = new List<string>();
            foreach (string part in raw.Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string p = part.Trim().ToLowerInvariant();
                if (p.Length > 0) list.Add(p);
            }
            return list.ToArray();
        }

        // "Ore chest: Iron, Copper; Metal chest: !Tin". Chest patterns before the colon are separated by
        // "|", and an item starting with "!" or "-" is refused.
        private static Entry[] Table(string raw, string setting)
        {
            var entries = new List<Entry>();
            // Clauses are split on semicolons and newlines only, since commas separate the items
            // inside a clause.
            foreach (string clause in raw.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = clause.IndexOf(':');
                // No colon, or a colon as the first character, leaves no chest part; the clause is
                // warned about unless it is blank, and skipped.
                if (colon <= 0)
                {
                    if (clause.Trim().Length > 0)
                        Plugin.Log.LogWarning(setting + ": couldn't read \"" + clause.Trim() +
                            "\". Write it like Ore chest: !Iron, !Copper.");
                    continue;
                }

                // "|" becomes a comma so Patterns splits the chest names; "Ore chest|Metal*: Iron,
                // !Tin" gives chests ["ore chest", "metal*"], allow ["iron"] and deny ["tin"].
                string[] chests = Patterns(clause.Substring(0, colon).Replace('|', ','));
                var allow = new List<string>();
                var deny = new List<string>();
                foreach (string word in clause.Substring(colon + 1).Split(','))
                {
                    string w = word.Trim();
                    bool refuse = false;
                    // Any run of leading "!" and "-" marks are stripped, so "!-Tin" is refused as
                    // "tin", and a lone "!" leaves nothing and is dropped.
                    while (w.Length > 0 && (w[0] == '!' || w[0] == '-'))
                    { refuse = true; w = w.Substring(1).Trim(); }
                    if (w.Length == 0) continue;
                    (refuse ? deny : allow).Add(w.ToLowerInvariant());
                }

                // A clause with no chest pattern or no item is dropped without a warning.
                if (chests.Length == 0 || (allow.Count == 0 && deny.Count == 0)) continue;
                entries.Add(new Entry { Chests = chests, Allow = allow.ToArray(), Deny = deny.ToArray() });
            }
            // The shared empty array lets callers skip all work with a Length check.
            return entries.Count == 0 ? NoEntries : entries.ToArray();
        }

        // * is any run of characters. Nothing else is special.
        private static bool Glob(string pattern, string text)
        {
            // Matches greedily and, on a mismatch, goes back to just after the last "*" and lets
            // that star swallow one more character. For "a*c" against "abc": "a" matches, "*"
            // marks text position 1, "c" fails against "b", the star takes "b", then "c" matches
            // and the pattern is used up, so the result is true. Comparison is ordinal, but both
            // sides arrive lowercased, so matching ignores case.
            int p = 0;
            int t = 0;
            int star = -1;
            int mark = 0;
            while (t < text.Length)
            {
                if (p < pattern.Length && pattern[p] == '*') { star = p++; mark = t; }
                else if (p < pattern.Length && pattern[p] == text[t]) { p++; t++; }
                else if (star >= 0) { p = star + 1; t = ++mark; }
                else return false;
            }
            while (p < pattern.Length && pattern[p] == '*') p++;
            return p == pattern.Length;
        }

        /// <summary>
        /// True when any pattern matches any of the chest's names; null names, which stand for an
        /// absent player name or piece name, are skipped.
        /// </summary>
        private static bool Matches(string[] patterns, string[] names)
        {
            foreach (string pattern in patterns)
                foreach (string name in names)
                    if (name != null && Glob(pattern, name)) return true;
            return false;
        }

        // The player's name for the chest, its prefab name and the name of the piece it was built as,
        // written into the caller's array.
        private static void Names(Container chest, string[] into)
        {
            // Stays null when the chest has no valid network view, so it then has no player name.
            string named = null;
            ZNetView view = Nearby.ViewOf(chest);
            if (view != null && view.IsValid()) named = view.GetZDO().GetString(ChestNameKey, "");

            // The Piece and prefab name are looked up on the view's object when there is one,
            // since that object and the Container's own object may differ.
            UnityEngine.GameObject root = view != null ? view.gameObject : chest.gameObject;
            Piece piece = root.GetComponent<Piece>() ?? chest.GetComponentInParent<Piece>();
            string asBuilt = null;
            // Falls back to the raw piece token when localization does not exist yet, so patterns
            // written in the player's language cannot match until it does.
            if (piece != null && !string.IsNullOrEmpty(piece.m_name))
                asBuilt = Localization.instance != null ? Localization.instance.Localize(piece.m_name) : piece.m_name;

            // Blank names become null so Matches skips them; the prefab name in slot 1 is always
            // set.
            into[0] = string.IsNullOrWhiteSpace(named) ? null : named.Trim().ToLowerInvariant();
            into[1] = Utils.GetPrefabName(root).ToLowerInvariant();
            into[2] = string.IsNullOrWhiteSpace(asBuilt) ? null : asBuilt.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Counts the matches first, then fills an array of exactly that size, keeping table order;
        /// a chest no clause names gets the shared empty array.
        /// </summary>
        private static Entry[] Pick(Entry[] table, string[] names)
        {
            if (table.Length == 0) return NoEntries;
            int n = 0;
            foreach (Entry entry in table) if (Matches(entry.Chests, names)) n++;
            if (n == 0) return NoEntries;
            var picked = new Entry[n];
            int i = 0;
            foreach (Entry entry in table) if (Matches(entry.Chests, names)) picked[i++] = entry;
            return picked;
        }

        private static Who Of(Container chest)
        {
            // Unscaled time keeps the recheck interval real seconds whatever the game's time
            // scale.
            float now = UnityEngine.Time.unscaledTime;
            Who who;
            if (!Known.TryGetValue(chest, out who))
            {
                if (Known.Count >= MostChests) Forget();
                who = new Who();
                Known[chest] = who;
            }
            // A cached chest is reused until the version moves or its recheck time passes; a new
            // Who has version -1, which never equals _version, so it is always resolved on first
            // use.
            if (who.Version == _version && now < who.Until) return who;

            Names(chest, who.Names);
            who.Version = _version;
            who.Until = now + Recheck;
            // Skipped when the chest matches any skip pattern, or when an only list exists and the
            // chest matches none of it; a chest in both lists is skipped.
            who.Skip = (_skip.Length != 0 && Matches(_skip, who.Names))
                || (_only.Length != 0 && !Matches(_only, who.Names));
            who.Craft = Pick(_craftItems, who.Names);
            who.OnGround = Pick(_groundItems, who.Names);
            who.InPockets = Pick(_pocketItems, who.Names);
            return who;
        }

        // Destroyed chests are dropped before the cap is worth worrying about. The cap is for the rest.
        private static void Forget()
        {
            // Unity's == treats destroyed chests as null, so their entries are collected first and
            // removed after the loop, because a dictionary cannot be changed while it is
            // enumerated.
            var gone = new List<Container>();
            foreach (KeyValuePair<Container, Who> known in Known)
                if (known.Key == null) gone.Add(known.Key);
            foreach (Container chest in gone) Known.Remove(chest);
            // If live chests alone still fill the cap, the whole cache is dropped and rebuilt on
            // demand.
            if (Known.Count >= MostChests) Known.Clear();
        }

        // A list taken from a ring of eight and reused rather than allocated, so one call's result
        // survives the next few calls.
        private static List<Container> Borrow()
        {
            // The eighth call after this one gets and clears this same list, so a result must not
            // be kept across more than seven further calls to Apply or ForItem.
            List<Container> list = Pool[_next];
            _next = (_next + 1) % Ring;
            list.Clear();
            return list;
        }

        // The answer for each item name is remembered once the game's item database and localization exist.
        private sealed class Entry
        {
            internal string[] Chests;
            internal string[] Allow;
            internal string[] Deny;
            internal readonly Dictionary<string, bool> Seen = new Dictionary<string, bool>(StringComparer.Ordinal);

            /// <summary>
            /// An item is blocked when an allow list exists and does not want it, or a deny list
            /// wants it; with allow ["iron"] and deny ["tin"], "tin" is blocked by both tests and
            /// "copper" by the first.
            /// </summary>
            internal bool Blocks(string sharedName)
            {
                bool blocked;
                if (Seen.TryGetValue(sharedName, out blocked)) return blocked;

                blocked = (Allow.Length != 0 && !StorageRoutes.ListWants(Allow, sharedName))
                    || (Deny.Length != 0 && StorageRoutes.ListWants(Deny, sharedName));
                // Answers computed before the item database or localization exist are not stored,
                // so they are computed again later.
                if (ObjectDB.instance != null && Localization.instance != null) Seen[sharedName] = blocked;
                return blocked;
            }
        }

        private sealed class Who
        {
            /// <summary>
            /// Unscaled time after which the chest's names are read again.
            /// </summary>
            internal float Until;
            internal bool Skip;
            internal bool Left;
            /// <summary>
            /// Filled in place by Names: the player's name, the prefab name and the built piece
            /// name.
            /// </summary>
            internal string[] Names = new string[3];
            internal int Version = -1;
            internal Entry[] Craft = NoEntries;
            internal Entry[] OnGround = NoEntries;
            internal Entry[] InPockets = NoEntries;
        }

        private static readonly Entry[] NoEntries = new Entry[0];
        private static readonly string[] NoText = new string[0];

        private static readonly Dictionary<Container, Who> Known = new Dictionary<Container, Who>();
        private static readonly List<Container>[] Pool = MakePool();
        private static int _frame = -1;
        private static string[] _skip = NoText;
        private static string[] _only = NoText;
        private static Entry[] _craftItems = NoEntries;
        private static Entry[] _groundItems = NoEntries;
        private static Entry[] _pocketItems = NoEntries;

        // The chests crafting may use, without the skipped ones.
        internal static List<Container> Apply(List<Container> chests)
        {
            // Null input, an earlier failure or crafting rules switched off all hand back the
            // caller's own list unchanged.
            if (chests == null || _failed || !CraftOn) return chests;
            try
            {
                Sync();
                // With neither skip nor only patterns the caller's list is returned as is, null
                // entries included; otherwise null chests are dropped.
                if (_skip.Length == 0 && _only.Length == 0) return chests;

                List<Container> kept = Borrow();
                for (int i = 0; i < chests.Count; i++)
                {
                    Container chest = chests[i];
                    if (chest != null && !Of(chest).Skip) kept.Add(chest);
                }
                return kept;
            }
            catch (Exception error)
            {
                // Set before logging so every later call returns its input unfiltered and the
                // error is logged only once.
                _failed = true;
                Plugin.Log.LogError("The crafting chest rules tripped up, so crafting uses every chest again. " +
                    "This is only logged once. " + error);
                return chests;
            }
        }

        // The chests crafting may take this item from.
        internal static List<Container> ForItem(List<Container> chests, string sharedName)
        {
            if (chests == null || _failed || !CraftOn || string.IsNullOrEmpty(sharedName)) return chests;
            try
            {
                Sync();
                // The result is a borrowed list, valid only until Borrow comes back around to it.
                if (_craftItems.Length == 0) return chests;

                List<Container> kept = Borrow();
                for (int i = 0; i < chests.Count; i++)
                {
                    Container chest = chests[i];
                    if (chest == null) continue;
                    Entry[] entries = Of(chest).Craft;
                    bool refused = false;
                    // A chest is refused when any clause matching it blocks the item; the loop
                    // stops at the first block.
                    for (int e = 0; e < entries.Length && !refused; e++) refused = entries[e].Blocks(sharedName);
                    if (!refused) kept.Add(chest);
                }
                return kept;
            }
            catch (Exception error)
            {
                _failed = true;
                Plugin.Log.LogError("The crafting chest item rules tripped up, so crafting takes from every " +
                    "chest again. This is only logged once. " + error);
                return chests;
            }
        }

        // Whether this chest refuses an item picked up from the ground or stored from the player's inventory.
        internal static bool Refuses(Container chest, ItemDrop.ItemData item, bool ground)
        {
            // Anything missing, an earlier failure or store rules switched off all mean the chest
            // takes the item.
            if (chest == null || item == null || item.m_shared == null || _failed || !StoreOn) return false;
            try
            {
                Sync();
                // The ground flag picks both the global table tested here and the chest's own
                // clauses below.
                if ((ground ? _groundItems : _pocketItems).Length == 0) return false;
                Entry[] entries = ground ? Of(chest).OnGround : Of(chest).InPockets;
                for (int i = 0; i < entries.Length; i++)
                    if (entries[i].Blocks(item.m_shared.m_name)) return true;
                return false;
            }
            catch (Exception error)
            {
                _failed = true;
                Plugin.Log.LogError("The chest store rules tripped up, so chests take everything again. " +
                    "This is only logged once. " + error);
                // A failure lets chests take everything, matching the logged message.
                return false;
            }
        }

        /// <summary>
        /// Names of the seven settings, in the same order as the fields declared at the top; three
        /// of them also appear in Table's warnings.
        /// </summary>
        internal static string[] Settings => new[]
        {
            "Crafting chest rules", "Crafting skips these chests", "Crafting only uses these chests",
            "Crafting chest items", "Chest store rules", "Chests take from the ground",
            "Chests take from your pockets",
        };
    }
}
