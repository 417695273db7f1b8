/*
 * The kinds of short particle body PowerVfx plays: the moments of a player's state, then one accent
 * for each element a worn legendary can have.
 */
namespace CysaRa.Content
{
    internal enum VfxKind
    {
        Faint,
        Chilled,
        Swelter,
        Sear,
        Drowsy,
        Regen,
        Fear,
        Dizzy,
        AccentFire,
        AccentFrost,
        AccentLightning,
        AccentPoison,
        AccentSpirit
    }
}
