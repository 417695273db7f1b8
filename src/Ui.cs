/*
 * Whether the game's windows have the player's attention: typing into the console or the chat, or
 * the inventory being open. Watch works it out once a
 * frame, on the add-on's tick, and Busy answers from that.
 */
using UnityEngine;

namespace CysaRa
{
    internal static class Ui
    {
        private static int _frame = -1;
        private static bool _busy;

        /// True while keys go into text.
        internal static bool Typing()
        {
            return Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus());
        }

        internal static void Watch()
        {
            _frame = Time.frameCount;
            _busy = Typing() || InventoryGui.IsVisible();
        }

        /// True while the inventory or a text field has the player's attention.
        internal static bool Busy()
        {
            if (_frame != Time.frameCount) Watch();
            return _busy;
        }
    }
}
