// Stand-in for BepInEx.Configuration: a key with the modifier keys that must be held with it. The
// .cfg file writes it as the key names joined by " + ", the main key first ("K + LeftAlt").
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        /// <summary>No key: it never fires.</summary>
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        /// <summary>The shift, control and alt keys; one that is not part of the shortcut must be up.</summary>
        private static readonly KeyCode[] ModifierBlockKeys =
        {
            KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt
        };

        /// <summary>The main key first, then the modifiers; null for Empty.</summary>
        private readonly KeyCode[] _allKeys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) : this(new[] { mainKey }.Concat(modifiers ?? new KeyCode[0]).ToArray())
        {
            if (mainKey == KeyCode.None && _allKeys.Length > 1)
                throw new ArgumentException("Can't set modifiers without a main key");
        }

        private KeyboardShortcut(KeyCode[] keys)
        {
            if (keys.Length == 0)
            {
                _allKeys = null;
                return;
            }
            KeyCode main = keys[0];
            _allKeys = new[] { main }.Concat(keys.Skip(1).Where(k => k != KeyCode.None && k != main).Distinct().OrderBy(k => (int)k)).ToArray();
        }

        public KeyCode MainKey
        {
            get { return _allKeys != null && _allKeys.Length > 0 ? _allKeys[0] : KeyCode.None; }
        }

        public IEnumerable<KeyCode> Modifiers
        {
            get { return _allKeys != null ? _allKeys.Skip(1) : Enumerable.Empty<KeyCode>(); }
        }

        public string Serialize()
        {
            return _allKeys == null ? "" : string.Join(" + ", _allKeys.Select(k => k.ToString()).ToArray());
        }

        /// <summary>Reads "K + LeftAlt" text. Text that names no key gives Empty, with an error logged.</summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            try
            {
                KeyCode[] keys = str.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => (KeyCode)Enum.Parse(typeof(KeyCode), x))
                    .ToArray();
                return new KeyboardShortcut(keys);
            }
            catch (SystemException e)
            {
                Logger.Own.LogError("Failed to read keybind from settings: " + e.Message);
                return Empty;
            }
        }

        /// <summary>True on the frame the main key goes down while the modifiers are held.</summary>
        public bool IsDown()
        {
            KeyCode main = MainKey;
            return main != KeyCode.None && Input.GetKeyDown(main) && ModifiersHeld();
        }

        /// <summary>True while the main key and the modifiers are held.</summary>
        public bool IsPressed()
        {
            KeyCode main = MainKey;
            return main != KeyCode.None && Input.GetKey(main) && ModifiersHeld();
        }

        /// <summary>True on the frame the main key comes up while the modifiers are held.</summary>
        public bool IsUp()
        {
            KeyCode main = MainKey;
            return main != KeyCode.None && Input.GetKeyUp(main) && ModifiersHeld();
        }

        private bool ModifiersHeld()
        {
            KeyCode[] keys = _allKeys;
            if (!keys.Skip(1).All(Input.GetKey)) return false;
            return ModifierBlockKeys.All(k => keys.Contains(k) || !Input.GetKey(k));
        }

        public override string ToString()
        {
            if (MainKey == KeyCode.None) return "Not set";
            return string.Join(" + ", _allKeys.Reverse().Select(k => k.ToString()).ToArray());
        }

        public bool Equals(KeyboardShortcut other)
        {
            return MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && Equals(other);
        }

        public override int GetHashCode()
        {
            int hash = (int)MainKey;
            foreach (KeyCode k in Modifiers) hash = hash * 31 + (int)k;
            return hash;
        }
    }
}
