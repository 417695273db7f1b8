/*
 * Living water belongs to the full mod; the add-on holds only the switch ReplayAltars reads,
 * which stays off here.
 */
namespace CysaRa.Content
{
    internal static class LivingWater
    {
        internal static bool On;
    }
}
