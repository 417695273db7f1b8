// Stand-in for the game's MessageHud: shows messages to the player, in the top-left list or the
// middle of the screen. The stand-in has no screen, so a message is printed to standard output.
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    private void Awake() { instance = this; }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFront = false)
    {
        if (string.IsNullOrEmpty(text)) return;
        string shown = Localization.instance != null ? Localization.instance.Localize(text) : text;
        if (amount > 0) shown += " x" + amount;
        System.Console.WriteLine("[" + type + "] " + shown);
    }
}
