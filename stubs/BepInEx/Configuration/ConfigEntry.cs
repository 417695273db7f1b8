// Stand-in for BepInEx.Configuration: a bound setting of type T. Its value keeps to the setting's
// limits, and a change that really changes it is told to the listeners.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>Raised when this setting's value changes.</summary>
        public event EventHandler SettingChanged;

        private T _typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _typedValue = ClampValue(defaultValue);
        }

        public T Value
        {
            get { return _typedValue; }
            set
            {
                value = ClampValue(value);
                if (Equals(_typedValue, value)) return;
                _typedValue = value;
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        internal override void RaiseOwnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            SettingChanged?.Invoke(sender, args);
        }
    }
}
