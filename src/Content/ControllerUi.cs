/*
 * Controller input as the add-on's screens read it: whether the pad is the input in use, and the
 * cancel and shoulder presses, with Escape counting as cancel on the keyboard.
 */
using UnityEngine;

namespace CysaRa.Content
{
    internal static class ControllerUi
    {
        /// <summary>True while the player plays with a pad.</summary>
        internal static bool Active()
        {
            return ZInput.IsGamepadActive();
        }

        internal static bool CancelPressed()
        {
            return Keys.Down(KeyCode.Escape) || (Active() && Keys.ButtonDown("JoyButtonB"));
        }

        internal static bool LeftShoulderPressed()
        {
            return Active() && Keys.ButtonDown("JoyLBumper");
        }

        internal static bool RightShoulderPressed()
        {
            return Active() && Keys.ButtonDown("JoyRBumper");
        }
    }
}
