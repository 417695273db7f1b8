// Stand-in for the game's Hoverable: a thing that tells the HUD what to show while the player looks
// at it.
public interface Hoverable
{
    string GetHoverText();
}
