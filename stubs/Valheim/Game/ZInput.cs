// Stand-in for the game's ZInput: the game's input layer over keys, mouse and joystick. The
// stand-in has no joystick, so its sticks rest at zero.
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    public static float GetMouseScrollWheel() { return Input.mouseScrollDelta.y; }

    public static float GetJoyLeftStickX(bool smooth = true) { return 0f; }

    public static float GetJoyLeftStickY(bool smooth = true) { return 0f; }

    public static float GetJoyRightStickX(bool smooth = true) { return 0f; }

    public static float GetJoyRightStickY(bool smooth = true) { return 0f; }

    // The pad is never the input in use here.
    public static bool IsGamepadActive() { return false; }

    // The game's buttons by name, on the keys they have by default; the pad's buttons never press.
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode> { { "Attack", KeyCode.Mouse0 } };

    public static bool GetButton(string name) { KeyCode key; return Buttons.TryGetValue(name, out key) && Input.GetKey(key); }

    public static bool GetButtonDown(string name) { KeyCode key; return Buttons.TryGetValue(name, out key) && Input.GetKeyDown(key); }
}
