// Stand-in for the game's FejdStartup: the title screen. The game program goes straight into a
// world, so it exists only while a title screen is made.
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    private void Awake() { instance = this; }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
