/*
 * How strongly a group of skills acts, as a multiplier on the skill's factor. The add-on binds no
 * skill tuning (that belongs to the full mod), so every group acts at its own strength, 1.
 */
namespace CysaRa.Content
{
    /// <summary>Scales what a group of skills does.</summary>
    internal static class SkillTuning
    {
        /// <summary>The body's skills: hardiness, vigil and vitality.</summary>
        internal const string Vitality = "vitality";

        internal static float Of(string group)
        {
            return 1f;
        }
    }
}
