/*
 * A server setting: the entry in the settings file, the value the game itself uses, and the value
 * the server last sent. Value is the server's while connected to a remote server, and the player's
 * own entry otherwise. ConfigSync registers every one and hands it the server's values.
 */
using System;
using BepInEx.Configuration;

namespace CysaRa
{
    /// A setting the server decides in multiplayer. Alone, or on the server itself, it is the value in
    /// the settings file. On a remote server it is the server's value, and the game's own value until
    /// the server's has arrived.
    public sealed class Synced<T> : ConfigSync.ISynced
    {
        private readonly ConfigEntry<T> _entry;
        private readonly T _vanilla;
        private T _serverValue;
        private bool _hasServerValue;

        internal Synced(ConfigEntry<T> entry, T vanilla)
        {
            _entry = entry;
            _vanilla = vanilla;
        }

        public T Value
        {
            get
            {
                if (!ConfigSync.RemoteSession) return _entry.Value;
                return _hasServerValue ? _serverValue : _vanilla;
            }
            // Always the player's own entry: on a remote server the server's value stays in force.
            set { _entry.Value = value; }
        }

        /// The value in this player's own settings file, whoever decides the one in force.
        public T LocalValue { get { return _entry.Value; } }

        public ConfigEntry<T> Entry { get { return _entry; } }

        /// True while the setting stands aside for another mod that does the same job.
        internal bool IsSteppedAside
        {
            get { return StepAside.IsAside(_entry.Definition.Section + "/" + _entry.Definition.Key); }
        }

        ConfigEntryBase ConfigSync.ISynced.Entry { get { return _entry; } }

        string ConfigSync.ISynced.Key
        {
            get { return _entry.Definition.Section + "/" + _entry.Definition.Key; }
        }

        string ConfigSync.ISynced.SerializeLocal()
        {
            return TomlTypeConverter.ConvertToString(_entry.Value, typeof(T));
        }

        string ConfigSync.ISynced.SerializeEffective()
        {
            return TomlTypeConverter.ConvertToString(Value, typeof(T));
        }

        void ConfigSync.ISynced.SetToVanilla()
        {
            _entry.Value = _vanilla;
        }

        void ConfigSync.ISynced.ApplyServerValue(string raw)
        {
            try
            {
                // A value that does not convert leaves the previous server value in force.
                _serverValue = (T)TomlTypeConverter.ConvertToValue(raw, typeof(T));
                _hasServerValue = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not read server value '" + raw + "' for "
                    + ((ConfigSync.ISynced)this).Key + ": " + e.Message);
            }
        }

        void ConfigSync.ISynced.ClearServerValue()
        {
            _hasServerValue = false;
            _serverValue = default(T);
        }
    }
}
