/*
 * Decides which settings keep the player's own value while connected to a server. ListFromServer
 * reads the server's list text, Parse resolves each entry against Safe through SafeByName, and
 * Refresh stores the result in Listed. Refresh parses again only when the text differs from
 * _parsedFrom. IsPersonal and Count read Listed, so they reflect the last Refresh, not the current
 * server text. Reset empties both, so the next Refresh parses again even when the text is
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace CysaRa
{
    /// Decides which CysaRa settings the server may let a player choose for themselves. The server
    /// sends its list with the config. While connected, the settings on that list keep the player's own
    /// values, and every other setting follows the server.
    ///
    /// A setting can be named by its full "Section/Name" key or by its name alone, and case does not
    /// matter: "Show the guide hint on join" is the same as "1 - Quality of Life/Show the guide hint on join".
    internal static class PersonalChoice
    {
        /// Written as "All", this lets a player choose every setting in Safe for themselves, except the
        /// ones in NotInAll. Those still follow the server unless they are named one by one.
        internal const string AllWord = "All";

        /// The settings a server may let players choose for themselves, keyed by section and name.
        internal static readonly HashSet<string> Safe = new HashSet<string>(StringComparer.Ordinal)
        {
            "1 - Quality of Life/Show the mead line",
            "1 - Quality of Life/Show the guide hint on join",
            "1 - Quality of Life/Show feature hints",
            "7 - Companions/Companion talk",
            "1 - Quality of Life/Companion map icons",
            "1 - Quality of Life/Portal picker on E",
            "1 - Quality of Life/Portal picker keeps your order",
            "1 - Quality of Life/Pick a portal on the map",
            "2 - Player/Show every skill from the start",
            "2 - Player/Auto eat",
            "2 - Player/Auto eat warning percent",
            "2 - Player/Auto eat percent",
            "2 - Player/Auto eat pauses near a workbench or on a boat",
            "1 - Quality of Life/Map cursor coordinates",
            "1 - Quality of Life/Minimap mouse wheel zoom",
            "1 - Quality of Life/Tiered portal glow",
            "1 - Quality of Life/Glow on game portals",
            "1 - Quality of Life/Tiered portal frames",
            "1 - Quality of Life/Radial menu page",
            "1 - Quality of Life/HUD buttons on the radial menu",
            "1 - Quality of Life/Hide fame bar",
            "2 - Player/See underwater while flying",
            "1 - Quality of Life/Show grow timers",
            "1 - Quality of Life/Hide dust clouds",
            "1 - Quality of Life/Holstered weapon positions",
            "1 - Quality of Life/Holster offset one-handed",
            "1 - Quality of Life/Holster offset two-handed",
            "1 - Quality of Life/Holster offset bow",
            "1 - Quality of Life/Holster offset shield",
            "1 - Quality of Life/Holster offset tool",
            "1 - Quality of Life/Holster offset atgeir",
            "10 - Sailing/Sailing zoom out",
            "10 - Sailing/First person on ships",
            "1 - Quality of Life/Crafting search",
            "1 - Quality of Life/Craft sort button",
            "1 - Quality of Life/Fermenter timer",
            "1 - Quality of Life/Fermenter timer style",
            "1 - Quality of Life/Hover stats",
            "1 - Quality of Life/Hover stats items",
            "1 - Quality of Life/Hover stats pickables",
            "1 - Quality of Life/Hover stats containers",
            "1 - Quality of Life/Hover stats top items",
            "1 - Quality of Life/Hover stats stations",
            "1 - Quality of Life/Hover stats creatures",
            "1 - Quality of Life/Hover stats build pieces",
            "1 - Quality of Life/Show taming progress",
            "1 - Quality of Life/Show breeding status",
            "1 - Quality of Life/Say what an update brought",
            "1 - Quality of Life/First person view",
            "1 - Quality of Life/Say which mod added a thing",
            "1 - Quality of Life/Compass",
            "1 - Quality of Life/Compass markers",
            "1 - Quality of Life/Deaths on the compass",
            "1 - Quality of Life/Compass marker range",
            "1 - Quality of Life/Compass position",
            "1 - Quality of Life/Compass scale",
            "1 - Quality of Life/Compass readout",
            "1 - Quality of Life/Compass coordinates",
            "1 - Quality of Life/Compass keeps north in the middle",
            "1 - Quality of Life/Teammate beacons",
            "1 - Quality of Life/Hunting glow",
            "1 - Quality of Life/Hunting glow strength",
            "1 - Quality of Life/Show ore support",
            "5 - Production/Show beehive pollination range",
            "5 - Production/Beehive space check",
            "5 - Production/Your stations by kind",
            "6 - World/Show where creatures spawn",
            "9 - Crafting and inventory/Quick-stack only with a bag or chest open",
            "9 - Crafting and inventory/Quick-stack takes the hotbar",
            "9 - Crafting and inventory/Restock ammo to",
            "9 - Crafting and inventory/Restock food and meads to",
            "9 - Crafting and inventory/Restock only favourites",
            "9 - Crafting and inventory/Sort by",
            "9 - Crafting and inventory/New items fill the bag from",
            "9 - Crafting and inventory/Storage buttons",
            "4 - Combat/Weapon readout",
            "4 - Combat/Weapon readout position",
            "4 - Combat/Ammo quiver bar",
            "4 - Combat/Weapon readout draw bar",
            "4 - Combat/Aim trajectory",
            "7 - Companions/Companion combat log",
            "3 - Building/Build camera wheel turns pieces",
            "1 - Quality of Life/Mark ore on your map",
            "1 - Quality of Life/Ore mark range",
            "1 - Quality of Life/Your own ore names",
            "1 - Quality of Life/Auto map pins",
            "1 - Quality of Life/Auto pin berry bushes",
            "1 - Quality of Life/Auto pin mushrooms",
            "1 - Quality of Life/Auto pin thistle",
            "1 - Quality of Life/Auto pin dungeons and caves",
            "1 - Quality of Life/Auto pin portals",
            "1 - Quality of Life/Auto pin ships you leave",
            "1 - Quality of Life/Auto pin wild beehives",
            "1 - Quality of Life/Auto pin other deposits",
            "1 - Quality of Life/Auto pin range",
            "1 - Quality of Life/Auto pin spacing",
            "1 - Quality of Life/Auto pins on the compass",
            "1 - Quality of Life/Extra map icons",
            "1 - Quality of Life/Map pin name switch",
            "1 - Quality of Life/Show area size while building",
            "1 - Quality of Life/Death counter",
            "1 - Quality of Life/Clock",
            "1 - Quality of Life/Night brightness",
            "1 - Quality of Life/Fog density",
            "1 - Quality of Life/Meadows brightness",
            "1 - Quality of Life/Black Forest brightness",
            "1 - Quality of Life/Swamp brightness",
            "1 - Quality of Life/Mountain brightness",
            "1 - Quality of Life/Plains brightness",
            "1 - Quality of Life/Mistlands brightness",
            "1 - Quality of Life/Ashlands brightness",
            "1 - Quality of Life/Deep North brightness",
            "1 - Quality of Life/Ocean brightness",
            "1 - Quality of Life/Hide the sky tree",
            "1 - Quality of Life/Show season on the HUD",
            "1 - Quality of Life/Season position",
            "1 - Quality of Life/Planting preview",
            "1 - Quality of Life/Planting guide",
            "1 - Quality of Life/Planting snap",
            "1 - Quality of Life/Planting nudge step",
            "10 - Sailing/Sea serpent alert",
            "10 - Sailing/See through sails",
            "1 - Quality of Life/Voice activation",
            "1 - Quality of Life/Voice activation level",
            "6 - World/Loot rarity glow",
            "1 - Quality of Life/Production timers",
            "1 - Quality of Life/Compact status effects",
            "1 - Quality of Life/Compact status effects as text",
            "1 - Quality of Life/Status icons follow the minimap",
            "1 - Quality of Life/Weather forecast",
            "1 - Quality of Life/Better chat window",
            "1 - Quality of Life/Coloured durability bars",
            "1 - Quality of Life/Coloured food bars",
            "1 - Quality of Life/Inventory opens instantly",
            "1 - Quality of Life/Biome notices",
            "1 - Quality of Life/Ammo count on the hotbar",
            "1 - Quality of Life/Item icons on hover",
            "1 - Quality of Life/Movable build panel",
            "1 - Quality of Life/Build panel rows",
            "1 - Quality of Life/Item and recipe browser",
            "1 - Quality of Life/Achievement goals",
            "1 - Quality of Life/Loading screen tips",
            "1 - Quality of Life/Grave puts your gear back on",
            "1 - Quality of Life/Buy several at traders",
            "4 - Combat/Damage numbers",
            "2 - Player/Hide your helmet",
            "2 - Player/Quiet ladders",
            "3 - Building/Rotation gizmo",
            "1 - Quality of Life/Skip the Valkyrie ride",
            "1 - Quality of Life/Tutorials you turned off count as read",
            "1 - Quality of Life/New unlock pop ups",
            "1 - Quality of Life/Map pin search",
            "1 - Quality of Life/Say what crafting took from chests",
            "7 - Companions/Companion follow distance",
            "7 - Companions/Companion work reach",
            "7 - Companions/Companion chest reach",
            "7 - Companions/Companion guard radius",
            "7 - Companions/Companion recall reach",
            "7 - Companions/Companion retreat at",
            "7 - Companions/Companion feeder reach",
            "7 - Companions/Companion fighters take on",
            "7 - Companions/Companion meals",
            "7 - Companions/Companions sleep at night",
            "7 - Companions/Your companions keep quiet",
            "7 - Companions/Companions wear only what you give",
            "7 - Companions/Companion nameplates",
            "7 - Companions/Tame nameplates",
            "7 - Companions/Your lead tames radius",
            "1 - Quality of Life/Show tame info",
            "1 - Quality of Life/Tame labels from afar",
            "1 - Quality of Life/Saddle seat height",
            "1 - Quality of Life/Tipsy blur",
            "1 - Quality of Life/Damage meter",
            "1 - Quality of Life/Red Hugin for CysaRa messages",
            "1 - Quality of Life/Oath microphone sensitivity",
            "10 - Sailing/Ship health bar",
        };

        /// Settings that "All" leaves out. A server has to name them one by one to let players choose them.
        internal static readonly HashSet<string> NotInAll = new HashSet<string>(StringComparer.Ordinal)
        {
            "1 - Quality of Life/Night brightness", "1 - Quality of Life/Fog density",
            "1 - Quality of Life/Meadows brightness", "1 - Quality of Life/Black Forest brightness", "1 - Quality of Life/Swamp brightness",
            "1 - Quality of Life/Mountain brightness", "1 - Quality of Life/Plains brightness", "1 - Quality of Life/Mistlands brightness",
            "1 - Quality of Life/Ashlands brightness", "1 - Quality of Life/Deep North brightness", "1 - Quality of Life/Ocean brightness",
            "1 - Quality of Life/Hunting glow", "1 - Quality of Life/Hunting glow strength",
            "1 - Quality of Life/Mark ore on your map", "1 - Quality of Life/Ore mark range",
            "1 - Quality of Life/Auto pin dungeons and caves",
            "6 - World/Loot rarity glow",
            "10 - Sailing/Sea serpent alert",
        };

        /// <summary>
        /// Maps the part of each Safe key after its first slash to the full key, ignoring case.
        /// Static fields start in the order they are written, so this must stay below Safe, or
        /// BuildNames would find Safe still null.
        /// </summary>
        private static readonly Dictionary<string, string> SafeByName = BuildNames();

        /// <summary>
        /// If two Safe keys ever share the same part after the slash, the indexer keeps only one of
        /// them. HashSet order is not fixed, so which one survives cannot be relied on.
        /// </summary>
        private static Dictionary<string, string> BuildNames()
        {
            Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in Safe)
            {
                // A key is stored under its part after the first slash, or whole when it has none.
                // For example, "2 - Player/Auto eat" is stored under "Auto eat".
                int slash = key.IndexOf('/');
                names[slash >= 0 ? key.Substring(slash + 1) : key] = key;
            }
            return names;
        }

        /// <summary>
        /// Null gives "". "1 - Quality of Life/Compass" gives "Compass", and "Compass" comes back
        /// as it is. Only the first slash counts.
        /// </summary>
        internal static string ShortName(string key)
        {
            int slash = (key ?? "").IndexOf('/');
            return slash < 0 ? key ?? "" : key.Substring(slash + 1);
        }

        /// Reads a list separated by commas or semicolons, such as
        /// "1 - Quality of Life/Show the guide hint on join, Compass". Each entry may be a full key or a
        /// setting name alone. Words that match no setting in Safe are handed back through unknown.
        internal static HashSet<string> Parse(string raw, List<string> unknown = null)
        {
            HashSet<string> parsed = new HashSet<string>(StringComparer.Ordinal);
            // The empty text that ListFromServer returns outside a remote session ends here, so no
            // setting becomes personal.
            if (string.IsNullOrWhiteSpace(raw)) return parsed;
            // RemoveEmptyEntries only drops truly empty pieces such as ",,". A piece like " "
            // survives the split and is skipped after trimming.
            foreach (string part in raw.Split(new char[] { ',', ';' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                // An entry is first looked up whole, which matches a name alone. If that fails, it
                // is looked up by its part after the first slash. So "Compass" and "1 - Quality of
                // Life/Compass" both give the canonical full key, and so does a full key with the
                // wrong section. Anything else goes to unknown, and only when a list was passed.
                string word = part.Trim();
                if (word.Length == 0) continue;
                // "All" can be mixed with names. Because parsed is a set, "All, Night brightness"
                // gives every Safe key outside NotInAll plus Night brightness, with no duplicates.
                if (string.Equals(word, AllWord, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string key in Safe)
                    {
                        if (!NotInAll.Contains(key)) parsed.Add(key);
                    }
                }
                else if (SafeByName.TryGetValue(word, out string full) ||
                    SafeByName.TryGetValue(ShortName(word), out full))
                    parsed.Add(full);
                else
                    unknown?.Add(word);
            }
            // The result holds only canonical keys from Safe, compared by ordinal. This is the
            // form IsPersonal expects.
            return parsed;
        }

        /// What the server is offering people to choose for themselves. This is empty when it offers
        /// nothing or when the session is not remote.
        internal static string ListFromServer()
        {
            // Gives "" when the session is not remote or the setting does not exist. Parse turns
            // that into an empty set.
            if (!ConfigSync.RemoteSession || Plugin.PlayersChooseTheirOwn == null) return "";
            return Plugin.PlayersChooseTheirOwn.Value ?? "";
        }

        /// Turns the server's list into settings. It parses again only when the list has changed. Names
        /// that match no setting are logged.
        internal static IReadOnlyCollection<string> Refresh()
        {
            string raw = ListFromServer();
            // _parsedFrom starts as null, so the first call parses even an empty text. The
            // comparison is ordinal, so any change, even in spaces or case, causes a reparse.
            if (string.Equals(raw, _parsedFrom, StringComparison.Ordinal)) return Listed;
            _parsedFrom = raw;
            // Listed is cleared and refilled in place. A collection that an earlier call returned
            // is the same object and changes along with it.
            Listed.Clear();
            List<string> unknown = new List<string>();
            Listed.UnionWith(Parse(raw, unknown));
            // The warning and the info line below run only on a reparse, so each changed list is
            // logged once, not on every call.
            if (unknown.Count > 0)
                Plugin.Log.LogWarning("Players choose for themselves names settings that are not a player's own to choose, so they still follow the server: "
                    + string.Join(", ", unknown.ToArray()) + ".");
            if (Listed.Count > 0)
                Plugin.Log.LogInfo("This server lets you choose " + Listed.Count
                    + " of your own settings for yourself, so your own values are used for them while you are connected.");
            return Listed;
        }

        /// <summary>
        /// Null gives false. The key must be the exact canonical "Section/Name" form, because
        /// Listed compares by ordinal and does not accept short names the way Parse does.
        /// </summary>
        internal static bool IsPersonal(string key)
        {
            return key != null && Listed.Contains(key);
        }

        internal static int Count { get { return Listed.Count; } }

        /// <summary>
        /// Setting _parsedFrom to null, not "", makes sure the next Refresh rebuilds Listed even
        /// when the server text is empty again.
        /// </summary>
        internal static void Reset()
        {
            _parsedFrom = null;
            Listed.Clear();
        }

        /// <summary>
        /// The raw text that Listed was last built from. Only Refresh and Reset change it.
        /// </summary>
        private static string _parsedFrom;
        private static readonly HashSet<string> Listed = new HashSet<string>(StringComparer.Ordinal);
    }
}
