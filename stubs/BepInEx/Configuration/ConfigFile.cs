// Stand-in for BepInEx.Configuration: a plug-in's .cfg file. Bind adds a setting and takes its value
// from the file, Reload reads the file again, Save writes every setting (and every line the file
// held for a setting nobody bound) back, sorted by section and key. With SaveOnConfigSet on, each
// change of a value saves the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly object _ioLock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly BepInPlugin _owner;
        /// <summary>Set while Reload applies the file, so that the changes it makes save once at its end.</summary>
        private bool _reloading;
        private bool _reloadChanged;

        public string ConfigFilePath { get; }

        /// <summary>When on, a changed value saves the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values read from the file for settings that are not bound (yet).</summary>
        protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        /// <summary>Raised for every setting whose value changes.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// <summary>Raised after Reload has read the file.</summary>
        public event EventHandler ConfigReloaded;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
                Reload();
            else if (saveOnInit)
                Save();
        }

        public ICollection<ConfigDefinition> Keys
        {
            get { lock (_ioLock) return _entries.Keys.ToList(); }
        }

        public int Count
        {
            get { lock (_ioLock) return _entries.Count; }
        }

        public ConfigEntryBase this[ConfigDefinition key]
        {
            get { lock (_ioLock) return _entries[key]; }
        }

        public ConfigEntryBase this[string section, string key]
        {
            get { return this[new ConfigDefinition(section, key)]; }
        }

        public bool ContainsKey(ConfigDefinition key)
        {
            lock (_ioLock) return _entries.ContainsKey(key);
        }

        /// <summary>Takes a setting out of the file; the next Save leaves it out.</summary>
        public bool Remove(ConfigDefinition key)
        {
            lock (_ioLock) return _entries.Remove(key);
        }

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            lock (_ioLock)
            {
                ConfigEntryBase found;
                if (_entries.TryGetValue(configDefinition, out found))
                {
                    entry = (ConfigEntry<T>)found;
                    return true;
                }
                entry = null;
                return false;
            }
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            return TryGetEntry(new ConfigDefinition(section, key), out entry);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        /// <summary>
        /// Adds the setting, or gives back the one already bound under that name. A value the file
        /// holds for it replaces the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system. Supported types: " + string.Join(", ", TomlTypeConverter.GetSupportedTypes().Select(x => x.Name).ToArray()));
            lock (_ioLock)
            {
                ConfigEntryBase existing;
                if (_entries.TryGetValue(configDefinition, out existing))
                {
                    if (!(existing is ConfigEntry<T>))
                        throw new ArgumentException("The setting " + configDefinition + " is already bound as " + existing.SettingType.Name);
                    return (ConfigEntry<T>)existing;
                }
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                _entries[configDefinition] = entry;
                string fromFile;
                if (OrphanedEntries.TryGetValue(configDefinition, out fromFile))
                {
                    OrphanedEntries.Remove(configDefinition);
                    entry.SetSerializedValue(fromFile);
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        /// <summary>
        /// Reads the file again and sets every bound setting from it. Lines for settings not bound are
        /// kept for a later Bind and for Save.
        /// </summary>
        public void Reload()
        {
            lock (_ioLock)
            {
                string[] lines = File.ReadAllLines(ConfigFilePath);
                OrphanedEntries.Clear();
                _reloading = true;
                _reloadChanged = false;
                try
                {
                    string section = "";
                    foreach (string raw in lines)
                    {
                        string line = raw.Trim();
                        if (line.StartsWith("#")) continue;
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            section = line.Substring(1, line.Length - 2);
                            continue;
                        }
                        string[] split = line.Split(new[] { '=' }, 2);
                        if (split.Length != 2) continue;
                        var definition = new ConfigDefinition(section, split[0].Trim());
                        string value = split[1].Trim();
                        ConfigEntryBase entry;
                        if (_entries.TryGetValue(definition, out entry))
                            entry.SetSerializedValue(value);
                        else
                            OrphanedEntries[definition] = value;
                    }
                }
                finally
                {
                    _reloading = false;
                }
                if (_reloadChanged && SaveOnConfigSet) Save();
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the file: each section, sorted, then its settings sorted by key, each with its
        /// description, type, default and allowed values above "Key = value".
        /// </summary>
        public void Save()
        {
            lock (_ioLock)
            {
                string folder = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);

                var all = _entries.Select(x => new { x.Key, Entry = x.Value, Value = x.Value.GetSerializedValue() })
                    .Concat(OrphanedEntries.Select(x => new { x.Key, Entry = (ConfigEntryBase)null, x.Value }))
                    .ToList();
                using (var writer = new StreamWriter(File.Create(ConfigFilePath), new UTF8Encoding(false)))
                {
                    if (_owner != null)
                    {
                        writer.WriteLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
                        writer.WriteLine("## Plugin GUID: " + _owner.GUID);
                        writer.WriteLine();
                    }
                    foreach (var section in all.GroupBy(x => x.Key.Section).OrderBy(x => x.Key, StringComparer.Ordinal))
                    {
                        writer.WriteLine("[" + section.Key + "]");
                        foreach (var item in section.OrderBy(x => x.Key.Key, StringComparer.Ordinal))
                        {
                            writer.WriteLine();
                            item.Entry?.WriteDescription(writer);
                            writer.WriteLine(item.Key.Key + " = " + item.Value);
                        }
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>Saves when due, then tells the entry's listeners, then the file's, that a setting changed.</summary>
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (_reloading)
                _reloadChanged = true;
            else if (SaveOnConfigSet)
                Save();
            var args = new SettingChangedEventArgs(changedEntry);
            try
            {
                changedEntry.RaiseOwnSettingChanged(sender, args);
            }
            catch (Exception e)
            {
                Logger.Own.LogError(e);
            }
            var handlers = SettingChanged;
            if (handlers != null)
            {
                foreach (EventHandler<SettingChangedEventArgs> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(sender, args);
                    }
                    catch (Exception e)
                    {
                        Logger.Own.LogError(e);
                    }
                }
            }
        }
    }
}
