/*
 * Game rules for heat, vigour and sleep as pure functions and constants, used by the HUD and by
 * SurvivalPeril for their thresholds. Heat moves toward a target set by a warmth level. Target
 * turns the level into a heat value, HotLevel supplies the level from the land, and Rate and Step
 * move heat toward it in a way that does not depend on frame rate. Sleep drains by day length,
 * caps vigour, and weight drains vigour. Save and Load turn the three gauges into one
 * invariant-culture line, split by '|', and back.
 */
using System.Globalization;
using UnityEngine;

namespace CysaRa.Content;

/// <summary>
///     The maths of Rest and Fortitude, kept away from the game types so it can be reasoned
///     over - and changed - without the world.
/// </summary>
internal static class SurvivalMath
{
    /// <summary>The resting heat, in the middle of the gauge.</summary>
    internal const float Comfort = 50f;

    /// <summary>How far each level of warmth (or chill) moves the target heat from comfort.</summary>
    internal const float PerLevel = 22f;

    /// <summary>At and below this heat the body suffers from the cold.</summary>
    internal const float ChilledAt = 20f;

    /// <summary>At and above this heat the body suffers from the heat.</summary>
    internal const float SwelterAt = 70f;

    /// <summary>At and above this heat the body fails outright.</summary>
    internal const float SearAt = 88f;

    /// <summary>At and below this vigour you are worn.</summary>
    internal const float WornAt = 25f;

    /// <summary>At and below this vigour you are spent.</summary>
    internal const float SpentAt = 8f;

    /// <summary>Below this sleep your senses are dull.</summary>
    internal const float DrowsyAt = 20f;

    /// <summary>The base rate heat moves away from comfort, per second.</summary>
    internal const float Drift = 0.02f;

    /// <summary>How fast a bare fire brings heat back to comfort, per second.</summary>
    internal const float FireDrift = 0.06f;

    /// <summary>Days of continued wakefulness before sleep is exhausted on its own.</summary>
    internal const float SleepDays = 2.5f;

    /// <summary>What sleep is lifted by to give the cap on vigour, and the least that cap can be.</summary>
    internal const float SleepCapLift = 40f;

    /// <summary>
    ///     The heat the body settles to, from a fitting's level.
    ///     <para>
    ///         By a fire a cold level settles a little above comfort instead.
    ///     </para>
    /// </summary>
    internal static float Target(int level, bool byFire)
    {
        // Levels are clamped to -2 to 2, so targets run from 6 to 94; level 1 gives 72.
        int clamped = Mathf.Clamp(level, -2, 2);
        float raw = Comfort + PerLevel * clamped;
        // By a fire every cold level gives the same 58, however cold; warm levels are unchanged.
        if (byFire && clamped < 0)
        {
            return 58f;
        }

        return raw;
    }

    /// <summary>
    ///     The heat the place itself gives, before any kit: the plains by day, the ash lands
    ///     by day and night, a meadow in full summer at noon.  Winter takes the edge off.
    /// </summary>
    internal static int HotLevel(Heightmap.Biome biome, bool day, bool noon, int season)
    {
        // Plains give 1 by day and 0 by night, 2 at noon in season 1, and 0 in season 3. Ash lands
        // give 2 by day and 1 by night, one less in season 3. Meadows give 1 only at noon in
        // season 1. Everything else gives 0.
        int level = 0;
        if (biome == Heightmap.Biome.Plains)
        {
            level = day ? 1 : 0;
            if (season == 1 && noon)
            {
                level = 2;
            }

            if (season == 3)
            {
                level = 0;
            }
        }
        else if (biome == Heightmap.Biome.AshLands)
        {
            level = day ? 2 : 1;
            if (season == 3)
            {
                level -= 1;
            }
        }
        else if (biome == Heightmap.Biome.Meadows && season == 1 && noon)
        {
            level = 1;
        }

        // The clamp means this never yields a cold level.
        return Mathf.Clamp(level, 0, 2);
    }

    /// <summary>
    ///     Heat moving towards a target at a rate that keeps its shape whatever the frame
    ///     rate, clamped to the gauge.
    /// </summary>
    internal static float Step(float heat, float target, float rate, float seconds)
    {
        // blend = 1 - e^(-rate*seconds). At rate 0.02 over one second, blend is about 0.0198, so
        // heat 50 toward 72 becomes about 50.44. Two half-second steps land on the same value,
        // because the exponents add. Negative rate or seconds give no change.
        float blend = 1f - Mathf.Exp(-Mathf.Max(0f, rate) * Mathf.Max(0f, seconds));
        return Mathf.Clamp(heat + (target - heat) * blend, 0f, 100f);
    }

    /// <summary>
    ///     The per-second rate heat moves towards its target, before the frame rate is
    ///     applied: a fixed pace back to comfort, quicker by a fire, and otherwise the drift
    ///     scaled by strength, hardiness, insulation, wet and season.
    /// </summary>
    internal static float Rate(float heat, float target, bool byFire, float strength, float hardy, float insulated, bool wet, int season)
    {
        // When heat is moving back toward comfort, a fixed pace applies, ignoring strength and
        // gear. Heat 70 heading to 50 uses 0.03, or FireDrift by a fire.
        bool colder = target < heat;
        if (colder ? heat > Comfort : heat < Comfort)
        {
            if (byFire)
            {
                return FireDrift;
            }

            return 0.03f;
        }

        // Otherwise heat is moving away from comfort, or starting at it. Strength 1 and hardy 0.5
        // give 0.02*0.8 = 0.016. Cooling with full insulation, wet, in season 3 then gives
        // 0.016*0.6*1.5*1.25 = 0.018.
        float rate = Drift * Mathf.Max(0f, strength) * (1f - 0.4f * Mathf.Clamp01(hardy));
        if (colder)
        {
            rate *= 1f - 0.4f * Mathf.Clamp01(insulated);
            if (wet)
            {
                rate *= 1.5f;
            }

            if (season == 3)
            {
                rate *= 1.25f;
            }
        }
        else if (season == 1)
        {
            rate *= 1.25f;
        }

        return rate;
    }

    /// <summary>
    ///     How much sleep is lost each in-game second awake, for fatigue felt in the given
    ///     share of a whole day.
    /// </summary>
    internal static float SleepDrain(float dayLength, float strength, float vigil)
    {
        // A day length of 1 or less falls back to 1800 seconds. A full bar then lasts SleepDays
        // days: 100/(2.5*1800), about 0.022 per second. Full vigil cuts that to 60%.
        float day = dayLength > 1f ? dayLength : 1800f;
        float rate = 100f / (SleepDays * day);
        return rate * Mathf.Max(0f, strength) * (1f - 0.4f * Mathf.Clamp01(vigil));
    }

    /// <summary>
    ///     The cap sleep puts on how much vigour you can have.
    /// </summary>
    internal static float VigourCap(bool sleepOn, float sleep)
    {
        if (!sleepOn)
        {
            return 100f;
        }

        // Sleep 30 caps vigour at 70; sleep 0 still allows 40; sleep 60 or more allows the full
        // 100.
        return Mathf.Clamp(sleep + SleepCapLift, SleepCapLift, 100f);
    }

    /// <summary>
    ///     How much vigour a second of carrying more than Valheim's safe share takes - only
    ///     above sixty percent, and up to three in a minute when loaded to the top.
    /// </summary>
    internal static float WeightDrain(float carried, float max)
    {
        if (max <= 0f)
        {
            // A zero or negative maximum drains nothing, which also avoids dividing by zero.
            return 0f;
        }

        // Carrying 80% of max gives over = 0.5, so 0.025 a second, 1.5 a minute. At full load or
        // beyond, the clamp holds it at 0.05, 3 a minute.
        float over = (carried / max - 0.6f) / 0.4f;
        return over <= 0f ? 0f : Mathf.Clamp01(over) * 0.05f;
    }

    /// <summary>
    ///     Heat, vigour and sleep written out as one line, and read back.
    ///     <para>
    ///         This is what a player's gauges are stored as, on their character and in their
    ///         server record - pulled out here, with no game type in sight, so the round
    ///         trip can be tested by itself.
    ///     </para>
    /// </summary>
    internal static string Save(float heat, float vigour, float sleep)
    {
        // Invariant culture always writes '.' for decimals, whatever the machine's locale. One
        // decimal place, so 49.96 is written "50.0"; a fresh character reads "50.0|100.0|100.0".
        CultureInfo c = CultureInfo.InvariantCulture;
        return heat.ToString("0.0", c) + "|" + vigour.ToString("0.0", c) + "|" + sleep.ToString("0.0", c);
    }

    /// <summary>
    ///     Reads three gauges back out of a saved line.  False when the line is not one:
    ///     a character without Rest and Fortitude saves nothing, and may well restore
    ///     something older - and the gauges are left at rest, not guessed at.
    /// </summary>
    internal static bool Load(string text, out float heat, out float vigour, out float sleep)
    {
        // A line that is not there reads exactly as a character that never had Rest and
        // Fortitude - which is a character that stored nothing - so they begin as they
        // would have begun.
        heat = Comfort;
        // Defaults are set before any check, so every false return leaves the gauges at these rest
        // values.
        vigour = 100f;
        sleep = 100f;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        // Fields past the third are ignored; fewer than three fail.
        string[] parts = text.Split('|');
        if (parts.Length < 3)
        {
            return false;
        }

        CultureInfo c = CultureInfo.InvariantCulture;
        // One unparsable field fails the whole line, and none of the parsed values are kept.
        if (!float.TryParse(parts[0], NumberStyles.Float, c, out float h)
            || !float.TryParse(parts[1], NumberStyles.Float, c, out float v)
            || !float.TryParse(parts[2], NumberStyles.Float, c, out float s))
        {
            return false;
        }

        // Stored values outside 0 to 100 are pulled back into the gauge.
        heat = Mathf.Clamp(h, 0f, 100f);
        vigour = Mathf.Clamp(v, 0f, 100f);
        sleep = Mathf.Clamp(s, 0f, 100f);
        return true;
    }

    /// <summary>
    ///     The fragments a food's name is matched against, to tell warming from cooling;
    ///     anything matching neither of them is plain comfort food.
    ///     <para>
    ///         Matched rather than listed, so the mod's own soups and pies count without a
    ///         name being known for each.
    ///     </para>
    /// </summary>
    internal static readonly string[] WarmFoods = { "Soup", "Stew", "Broth", "Porridge", "Pie", "Mead" };
    internal static readonly string[] CoolFoods = { "Raspberr", "Blueberr", "Cloudberr", "Salad", "Eyescream", "Jelly" };
}
