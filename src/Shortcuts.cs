/*
 * Checks whether a configured keyboard shortcut is pressed or held, requiring its listed modifiers
 * to be down and every other Shift, Ctrl or Alt key to be up, so that Ctrl+S does not also fire on
 * Ctrl+Shift+S. Down and Held both check the main key first, then ask Keys.Blocked and
 * ModifiersMatch. The modifier list is read from the shortcut's private key array when that field
 * can be reached, and from its public Modifiers otherwise. TestDown and TestHeld let code fake a
 * key without real input.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CysaRa
{
    internal static class Shortcuts
    {
        private static readonly KeyCode[] ModifierKeys =
        {
            KeyCode.LeftShift, KeyCode.RightShift,
            KeyCode.LeftControl, KeyCode.RightControl,
            KeyCode.LeftAlt, KeyCode.RightAlt
        };

        /// <summary>
        /// Null when the private field is missing or has another type, which sends ModifiersMatch
        /// to the public Modifiers path.
        /// </summary>
        private static readonly AccessTools.StructFieldRef<KeyboardShortcut, KeyCode[]> AllKeys = MakeAllKeys();
        /// <summary>
        /// A main key equal to this counts as held on every call until it is set back to None.
        /// </summary>
        internal static KeyCode TestHeld = KeyCode.None;
        /// <summary>
        /// Used once: the first Down call whose main key matches clears it, so later calls go back
        /// to real input.
        /// </summary>
        internal static KeyCode TestDown = KeyCode.None;

        private static AccessTools.StructFieldRef<KeyboardShortcut, KeyCode[]> MakeAllKeys()
        {
            try
            {
                // The field type is checked first, so an accessor is only built for a KeyCode
                // array.
                return AccessTools.Field(typeof(KeyboardShortcut), "_allKeys")?.FieldType == typeof(KeyCode[])
                    ? AccessTools.StructFieldRefAccess<KeyboardShortcut, KeyCode[]>("_allKeys")
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static bool Down(KeyboardShortcut shortcut)
        {
            KeyCode key = shortcut.MainKey;
            if (key != KeyCode.None && key == TestDown) { TestDown = KeyCode.None; return true; }
            return key != KeyCode.None && Input.GetKeyDown(key) && !Keys.Blocked(key) && ModifiersMatch(shortcut);
        }

        internal static bool Held(KeyboardShortcut shortcut)
        {
            KeyCode key = shortcut.MainKey;
            if (key != KeyCode.None && key == TestHeld) return true;
            return key != KeyCode.None && Input.GetKey(key) && !Keys.Blocked(key) && ModifiersMatch(shortcut);
        }

        /// <summary>
        /// Pass one requires every listed modifier to be held and notes which of the three groups
        /// were asked for. Pass two rejects any other modifier that is down. A group that was asked
        /// for allows both its keys, so a shortcut listing LeftControl also accepts RightControl
        /// once LeftControl is down.
        /// </summary>
        private static bool ModifiersMatch(KeyboardShortcut shortcut)
        {
            KeyCode key = shortcut.MainKey;
            bool shiftWanted = false, ctrlWanted = false, altWanted = false;

            KeyCode[] all = AllKeys != null ? AllKeys(ref shortcut) : null;
            if (all != null)
            {
                // Entry 0 is skipped, so only the later entries are treated as required modifiers.
                for (int i = 1; i < all.Length; i++)
                {
                    KeyCode modifier = all[i];
                    if (!Input.GetKey(modifier))
                        return false;
                    shiftWanted |= modifier == KeyCode.LeftShift || modifier == KeyCode.RightShift;
                    ctrlWanted |= modifier == KeyCode.LeftControl || modifier == KeyCode.RightControl;
                    altWanted |= modifier == KeyCode.LeftAlt || modifier == KeyCode.RightAlt;
                }
            }
            else
            {
                foreach (KeyCode modifier in shortcut.Modifiers)
                {
                    if (!Input.GetKey(modifier))
                        return false;
                    shiftWanted |= modifier == KeyCode.LeftShift || modifier == KeyCode.RightShift;
                    ctrlWanted |= modifier == KeyCode.LeftControl || modifier == KeyCode.RightControl;
                    altWanted |= modifier == KeyCode.LeftAlt || modifier == KeyCode.RightAlt;
                }
            }

            foreach (KeyCode modifier in ModifierKeys)
            {
                // A shortcut whose main key is itself a modifier, such as LeftShift, is not
                // rejected for holding that key.
                if (modifier == key)
                    continue;
                bool shift = modifier == KeyCode.LeftShift || modifier == KeyCode.RightShift;
                bool ctrl = modifier == KeyCode.LeftControl || modifier == KeyCode.RightControl;
                // Any key in the list that is neither Shift nor Ctrl is an Alt key, so this allows
                // Alt only when Alt was asked for.
                if ((shift && shiftWanted) || (ctrl && ctrlWanted) || (!shift && !ctrl && altWanted))
                    continue;
                if (Input.GetKey(modifier))
                    return false;
            }
            return true;
        }
    }
}
