// Stand-in for the game's Chat: the chat window, a Terminal; it has the focus only while
// someone types in it, which never happens in the stand-in.
public class Chat : Terminal
{
    public static Chat instance;

    private bool m_hasFocus;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool HasFocus() { return m_hasFocus; }
}
