// Stand-in for the game's Console: the F5 console, a Terminal that prints what commands say.
// Its window is never shown by the stand-in; lines come from standard input instead.
public class Console : Terminal
{
    public static Console instance;

    private bool m_visible;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() { return instance != null && instance.m_visible; }

    public void Print(string text) { AddString(text); }
}
