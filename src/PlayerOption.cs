/*
 * Wraps a config entry together with the game's default, a value that may have come from the
 * server, and personal and held flags set through IPlayerOption. Value chooses among them, and the
 * Serialize methods turn each choice into TOML text.
 */
using System;
using BepInEx.Configuration;

namespace CysaRa
{
    /// A player setting that follows the server's value while the server decides it. Otherwise it uses
    /// the player's own value. While the option is held outside a remote session, it uses the game's
    /// own value instead.
    public sealed class PlayerOption<T> : ConfigSync.IPlayerOption
    {
        private readonly ConfigEntry<T> _entry;
        private readonly T _vanilla;
        private T _serverValue;
        private bool _hasServerValue;
        private bool _personal;
        private bool _held;

        public T Value
        {
            get
            {
                // Following the server wins first, and falls back to the game's default until a
                // server value arrives. Next, a held option outside a remote session gives the
                // default. Only then is the player's own entry used.
                if (ConfigSync.OptionsFollowServer && !_personal)
                    return _hasServerValue ? _serverValue : _vanilla;
                if (_held && !ConfigSync.RemoteSession) return _vanilla;
                return _entry.Value;
            }
            // The setter always writes the player's own entry. While the option follows the
            // server, the getter keeps returning the server's value.
            set { _entry.Value = value; }
        }

        public T LocalValue { get { return _entry.Value; } }

        public bool FollowsServer { get { return ConfigSync.OptionsFollowServer && !_personal; } }

        internal bool Aside
        {
            // Builds the same "Section/Key" form that PersonalChoice keys use.
            get { return StepAside.IsAside(_entry.Definition.Section + "/" + _entry.Definition.Key); }
        }

        public ConfigEntry<T> Entry { get { return _entry; } }

        string ConfigSync.IPlayerOption.Key
        {
            get { return _entry.Definition.Section + "/" + _entry.Definition.Key; }
        }

        internal PlayerOption(ConfigEntry<T> entry, T vanilla)
        {
            _entry = entry;
            _vanilla = vanilla;
        }

        string ConfigSync.IPlayerOption.SerializeLocal()
        {
            return TomlTypeConverter.ConvertToString(_entry.Value, typeof(T));
        }

        string ConfigSync.IPlayerOption.SerializeShared()
        {
            // A held option shares the game's default rather than the player's own value.
            return TomlTypeConverter.ConvertToString(_held ? _vanilla : _entry.Value, typeof(T));
        }

        bool ConfigSync.IPlayerOption.Held { get { return _held; } }

        object ConfigSync.IPlayerOption.InForce { get { return Value; } }

        void ConfigSync.IPlayerOption.SetHeld(bool on)
        {
            _held = on;
        }

        string ConfigSync.IPlayerOption.SerializeEffective()
        {
            return TomlTypeConverter.ConvertToString(Value, typeof(T));
        }

        string ConfigSync.IPlayerOption.SerializeVanilla()
        {
            return TomlTypeConverter.ConvertToString(_vanilla, typeof(T));
        }

        void ConfigSync.IPlayerOption.ApplyServerValue(string raw)
        {
            try
            {
                // If the conversion throws, the previous server value and _hasServerValue stay as
                // they were.
                _serverValue = (T)TomlTypeConverter.ConvertToValue(raw, typeof(T));
                _hasServerValue = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not read server value '" + raw + "' for "
                    + ((ConfigSync.IPlayerOption)this).Key + ": " + e.Message);
            }
        }

        void ConfigSync.IPlayerOption.SetPersonal(bool on)
        {
            _personal = on;
        }

        void ConfigSync.IPlayerOption.ClearServerValue()
        {
            _hasServerValue = false;
            // After this, an option that follows the server reads the game's default again.
            _serverValue = default(T);
        }
    }
}
