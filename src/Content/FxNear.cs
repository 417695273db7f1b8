/*
 * What LegendFx.Show does with an effect that would appear right in front of the camera: keep it
 * where it was asked for, or push it out along the camera's line so it does not fill the view.
 */
namespace CysaRa.Content
{
    internal enum FxNear
    {
        Keep,
        Push
    }
}
