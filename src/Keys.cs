/*
 * Keys and game buttons as the add-on's tools read them: a key typed into the console or the chat
 * is text, not a tool's key, so it does not count while the player is typing. Mouse
 * and pad buttons still count.
 */
using UnityEngine;

namespace CysaRa
{
    internal static class Keys
    {
        /// True while a key goes into text rather than to the game.
        internal static bool Blocked(KeyCode key)
        {
            return key < KeyCode.Mouse0 && Ui.Typing();
        }

        internal static bool Down(KeyCode key)
        {
            return Input.GetKeyDown(key) && !Blocked(key);
        }

        internal static bool Held(KeyCode key)
        {
            return Input.GetKey(key) && !Blocked(key);
        }

        /// A game button by its name, such as Attack, held.
        internal static bool Button(string name)
        {
            return ZInput.GetButton(name) && !Ui.Typing();
        }

        internal static bool ButtonDown(string name)
        {
            return ZInput.GetButtonDown(name) && !Ui.Typing();
        }
    }
}
