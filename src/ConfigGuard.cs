/*
 * Reads the settings file as text, apart from BepInEx, to see what it really holds: its sections,
 * keys and values, whether it is an export from the launcher, and key binds typed as a symbol that
 * BepInEx cannot read. Remember keeps a copy of the file as the add-on last wrote it, so settings
 * another program took out of the file can be put back with the values they had.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;

namespace CysaRa
{
    internal static class ConfigGuard
    {
        /// The first line of a settings file exported from the launcher.
        internal const string ExportMark = "## Exported from the CysaRa launcher";

        /// The key names of symbols people type for a key, as BepInEx reads them.
        private static readonly Dictionary<string, string> SymbolNames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "/", "Slash" }, { "\\", "Backslash" }, { ";", "Semicolon" }, { ":", "Colon" },
            { "'", "Quote" }, { "\"", "DoubleQuote" }, { ",", "Comma" }, { ".", "Period" },
            { "[", "LeftBracket" }, { "]", "RightBracket" }, { "-", "Minus" }, { "=", "Equals" },
            { "+", "Plus" }, { "`", "BackQuote" }, { "*", "Asterisk" }, { "!", "Exclaim" },
            { "#", "Hash" }, { "$", "Dollar" }, { "&", "Ampersand" }, { "(", "LeftParen" },
            { ")", "RightParen" }, { "<", "Less" }, { ">", "Greater" }, { "?", "Question" },
            { "@", "At" }, { "^", "Caret" }, { "_", "Underscore" },
        };

        private static string KeptPath(string path)
        {
            return path + ".kept";
        }

        internal static string[] Lines(string path)
        {
            try { return File.Exists(path) ? File.ReadAllLines(path) : new string[0]; }
            catch (Exception) { return new string[0]; }
        }

        /// Section, then key, then the value as written, trimmed.
        internal static Dictionary<string, Dictionary<string, string>> Parse(string[] lines)
        {
            var file = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
            Dictionary<string, string> section = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!file.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.Ordinal);
                        file[name] = section;
                    }
                    continue;
                }
                int equals = line.IndexOf('=');
                if (section == null || equals <= 0) continue;
                section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return file;
        }

        internal static Dictionary<string, Dictionary<string, string>> ReadFile(string path)
        {
            return Parse(Lines(path));
        }

        /// Every "Section/Key" the file lists.
        internal static HashSet<string> KeysIn(Dictionary<string, Dictionary<string, string>> file)
        {
            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var section in file)
                foreach (string key in section.Value.Keys) keys.Add(section.Key + "/" + key);
            return keys;
        }

        internal static HashSet<string> KeysIn(string path)
        {
            return KeysIn(ReadFile(path));
        }

        internal static bool IsExport(string[] lines)
        {
            return lines.Length > 0 && lines[0].Trim() == ExportMark;
        }

        internal static bool IsExport(string path)
        {
            return IsExport(Lines(path));
        }

        /// How many of these "Section/Key" names the file leaves out.
        internal static int Missing(Dictionary<string, Dictionary<string, string>> file, IEnumerable<string> keys)
        {
            HashSet<string> listed = KeysIn(file);
            return keys.Count(k => !listed.Contains(k));
        }

        /// Rewrites key binds typed as a symbol, like ; or /, as the key's name. Gives how many
        /// binds changed, and their sections and keys in words.
        internal static int FixKeys(string path, out string fixedSections)
        {
            fixedSections = "";
            string[] lines = Lines(path);
            var fixedOnes = new List<string>();
            string section = "";
            bool shortcut = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // BepInEx writes the type of each setting in a comment just above it.
                if (line.StartsWith("# Setting type:", StringComparison.Ordinal))
                {
                    shortcut = line.EndsWith("KeyboardShortcut", StringComparison.Ordinal);
                    continue;
                }
                if (line.StartsWith("#", StringComparison.Ordinal) || line.Length == 0) continue;
                int equals = line.IndexOf('=');
                if (!shortcut || equals <= 0) continue;
                shortcut = false;
                string key = line.Substring(0, equals).Trim();
                string named = KeyNames(line.Substring(equals + 1).Trim());
                if (named == null) continue;
                lines[i] = key + " = " + named;
                fixedOnes.Add(section + "/" + key);
            }
            if (fixedOnes.Count == 0) return 0;
            File.WriteAllLines(path, lines);
            fixedSections = string.Join(", ", fixedOnes.ToArray());
            return fixedOnes.Count;
        }

        /// The bind with each symbol written as its key's name, or null when it has none to fix.
        private static string KeyNames(string value)
        {
            if (value.Length == 0) return null;
            // A bind is its keys joined by " + ", so a lone + is a key of its own.
            string[] parts = value == "+" ? new[] { "+" } : value.Split(new[] { " + " }, StringSplitOptions.None);
            bool changed = false;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (SymbolNames.TryGetValue(part, out string name))
                {
                    parts[i] = name;
                    changed = true;
                }
                else if (part.Length == 1 && char.IsDigit(part[0]))
                {
                    parts[i] = "Alpha" + part;
                    changed = true;
                }
                else if (part.Length == 1 && char.IsLower(part[0]))
                {
                    parts[i] = part.ToUpperInvariant();
                    changed = true;
                }
                else parts[i] = part;
            }
            return changed ? string.Join(" + ", parts) : null;
        }

        /// Keeps a copy of the file as it is now, the values a lost setting comes back with.
        internal static void Remember(string path)
        {
            try
            {
                if (File.Exists(path)) File.Copy(path, KeptPath(path), true);
            }
            catch (Exception e) { Plugin.Log.LogDebug("Could not keep a copy of the settings: " + e.Message); }
        }

        /// The values of the copy Remember kept last time.
        internal static Dictionary<string, Dictionary<string, string>> KeptValues(string path)
        {
            return ReadFile(KeptPath(path));
        }

        /// Settings the file lost since the add-on last wrote it get the values they had then.
        internal static List<ConfigEntryBase> RestoreMissing(ConfigFile config,
            Dictionary<string, Dictionary<string, string>> onDisk, Dictionary<string, Dictionary<string, string>> kept)
        {
            var restored = new List<ConfigEntryBase>();
            foreach (ConfigDefinition definition in config.Keys.ToList())
            {
                if (onDisk.TryGetValue(definition.Section, out var section) && section.ContainsKey(definition.Key)) continue;
                if (!kept.TryGetValue(definition.Section, out var keptSection)
                    || !keptSection.TryGetValue(definition.Key, out string value)) continue;
                ConfigEntryBase entry = config[definition];
                try { entry.SetSerializedValue(value); }
                catch (Exception) { continue; }
                restored.Add(entry);
            }
            return restored;
        }
    }
}
