// Stand-in for BepInEx.Configuration: the section and key that name one setting.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Nothing is checked here, while BepInEx throws for a null section or key, surrounding
        /// spaces, or characters like =, [ and ].
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Section?.GetHashCode() ?? 0) * 397) ^ (Key?.GetHashCode() ?? 0);
            }
        }

        public static bool operator ==(ConfigDefinition left, ConfigDefinition right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ConfigDefinition left, ConfigDefinition right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }
    }
}
