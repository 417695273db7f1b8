/*
 * Two static classes and a small holder. LeapStones keeps the names, keys and run state of the
 * rune leap stone piece. LegendAim turns a legendary shot toward the crosshair. The first Toward
 * reads pull, drag and life from the shot's Projectile and hands them to the second. That one gets
 * the crosshair point from Crosshair, pulls it back inside the shot's reach with Along, and asks
 * Lead, which runs Fly again and again, for a direction that lands on it. Every refusal or error
 * hands back the plain aim, so the caller always gets a usable direction.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace CysaRa.Content
{
    internal static class LeapStones
    {
        internal const string PieceName = "MP_RuneLeapStone";
        internal const string RpcSet = "MP_LeapStoneSet";
        internal const string Gate = "defeated_bonemass";
        /// <summary>
        /// Worked out once, when the class is first touched, from the key string through
        /// GetStableHashCode.
        /// </summary>
        internal static readonly int HeightKey =
            "MP_ls_h".GetStableHashCode();
        private const string From = "stone_floor_2x2";
        internal static Synced<bool> Enabled;
        internal static int CartLaunches;
        /// <summary>
        /// Reads false, rather than throwing, until Enabled has been given a value.
        /// </summary>
        internal static bool On { get { return Enabled != null && Enabled.Value; } }
        internal static float LastLaunch = -10f;
        private static bool _registered;
    }

    // Legendary shots aim where you look. A projectile flies straight
    // ahead, so a shot can only hit what is already in its line; this
    // swings the line onto what the camera is pointed at, allowing for
    // the shot's pull and drag, and leaves it alone when the turn would
    // be too large.
    internal static class LegendAim
    {
        // The camera must be this near the player for its line to count.
        private const float CameraNear = 30f;
        // A turn larger than this keeps the plain aim.
        private const float MostTurn = 45f;
        // A target closer than this keeps the plain aim.
        private const float Least = 2f;
        /// <summary>
        /// Used as the reach when no flight time is known.
        /// </summary>
        private const float Farthest = 250f;
        // The share of the full flight a target may be away.
        private const float ReachShare = 0.95f;
        /// <summary>
        /// Set by the first failure, so the warning below is written once per session however often
        /// the shot code fails.
        /// </summary>
        private static bool _told;

        // The direction to fly so the throw goes to what the camera is
        // pointed at, sagged and slowed the way the bolt or cast will
        // fly; the line is the plain aim when the camera cannot be
        // followed.
        internal static Vector3 Toward(
            Player player, Vector3 from, Vector3 aim, float speed,
            GameObject shot, float life)
        {
            // Without a Projectile, pull and drag stay zero and Lead answers with the straight
            // line to the point.
            Projectile bolt = shot != null
                ? shot.GetComponent<Projectile>() : null;
            float gravity = bolt != null ? bolt.m_gravity : 0f;
            float drag = bolt != null ? bolt.m_drag : 0f;
            // A life of zero or less falls back to the shot's own time to live; with no Projectile
            // it stays as given.
            if (life <= 0f && bolt != null) life = bolt.m_ttl;
            return Toward(player, from, aim, speed, gravity, drag, life);
        }

        internal static Vector3 Toward(
            Player player, Vector3 from, Vector3 aim, float speed,
            float gravity, float drag, float life)
        {
            // Only the local player's shots are turned. A zero speed or a near-zero aim goes back
            // exactly as passed, not normalised.
            if (player == null || player != Player.m_localPlayer
                || speed <= 0f || aim.sqrMagnitude < 0.0001f)
                return aim;
            try
            {
                // From here on aim has unit length, so the Dot and Angle tests compare directions
                // only, and each fallback below returns it normalised.
                aim.Normalize();
                Vector3 eye, look, hit;
                if (!Crosshair(player, from, out eye, out look, out hit))
                    return aim;
                // For example, speed 50 and life 4 give 50 × 4 × 0.95 = 190; with no life the
                // reach is 250.
                float reach = life > 0f
                    ? speed * life * ReachShare : Farthest;
                // A crosshair point past the reach is swapped for the spot on the camera line that
                // lies exactly that far from the shoulder.
                if ((hit - from).magnitude > reach)
                    hit = Along(eye, look, from, reach, hit);
                Vector3 to = hit - from;
                // A point under 2 units away, or behind the plain aim (dot product zero or less),
                // keeps the plain aim.
                if (to.sqrMagnitude < Least * Least
                    || Vector3.Dot(to, aim) <= 0f)
                    return aim;
                Vector3 led = Lead(from, hit, speed, gravity, drag, life);
                // A lead 50 degrees off the plain aim is over the 45 degree limit and is thrown
                // away.
                if (led.sqrMagnitude < 0.0001f
                    || Vector3.Angle(led, aim) > MostTurn)
                    return aim;
                return led.normalized;
            }
            catch (Exception e)
            {
                if (!_told)
                {
                    _told = true;
                    Plugin.Log.LogWarning(
                        "Legendary shots could not find the crosshair and "
                        + "fly the old way. " + e.Message);
                }
                // Every failure, logged or not, still gives back the plain aim.
                return aim;
            }
        }

        // The camera line and the point the crosshair is looking at.
        // False when there is no camera to follow.
        internal static bool Crosshair(
            Player player, Vector3 from,
            out Vector3 eye, out Vector3 look, out Vector3 point)
        {
            // Out values are set before any early return, as C# requires; a false result leaves
            // them at zero and straight ahead.
            eye = Vector3.zero;
            look = Vector3.forward;
            point = Vector3.zero;
            GameCamera cam = GameCamera.instance;
            if (cam == null || !cam.enabled || player == null)
                return false;
            Transform t = cam.transform;
            eye = t.position;
            look = t.forward;
            // A camera more than 30 units from the player does not count as following it, so its
            // line is not used.
            if (Vector3.Distance(eye, player.transform.position) > CameraNear)
                return false;
            // The point itself comes from ArrowFlight.LookedAt, given the camera line and the
            // shoulder.
            point = ArrowFlight.LookedAt(player, eye, look, from);
            return true;
        }

        // Along the line, out to where it first leaves a sphere around the
        // shoulder; the fallback where it never reaches that far at all.
        private static Vector3 Along(
            Vector3 eye, Vector3 look, Vector3 from,
            float reach, Vector3 fallback)
        {
            // Solves |eye + look·t − from| = reach for t; with look of unit length this is t² −
            // 2·along·t + back = 0, so t = along ± √(along² − back).
            Vector3 to = from - eye;
            float along = Vector3.Dot(look, to);
            float back = to.sqrMagnitude - reach * reach;
            float root = along * along - back;
            // Below zero the line never meets the sphere.
            if (root < 0f) return fallback;
            // The larger root is where the line leaves the sphere. Example: eye at the origin
            // looking along z, from at (1,0,0), reach 10: along 0, back −99, far √99 ≈ 9.95,
            // giving (0,0,9.95), exactly 10 from the shoulder. A far of zero or less lies behind
            // the eye and gives the fallback.
            float far = along + Mathf.Sqrt(root);
            return far > 0f ? eye + look * far : fallback;
        }

        // A direction in which to fly so a shot with the given pull and
        // drag, from a point to a target, falls onto that point. Without
        // pull or drag the straight line is the answer.
        internal static Vector3 Lead(
            Vector3 from, Vector3 target, float speed,
            float gravity, float drag, float life)
        {
            Vector3 at = target - from;
            // A zero or negative pull and drag both count as none.
            if (gravity <= 0f && drag <= 0f) return at.normalized;
            // aim is a point, not a direction: each pass flies at it, sees where the shot crosses
            // the target's distance, and moves it by the miss. A shot falling 1.5 below the target
            // raises the next aim point by 1.5.
            Vector3 aim = target;
            for (int pass = 0; pass < Passes; pass++)
            {
                Vector3 fly = (aim - from).normalized;
                Vector3 falls = Fly(from, fly * speed, gravity, drag,
                    life, target);
                Vector3 off = target - falls;
                // Stops early once the miss is under 0.02; otherwise all five passes run and the
                // last aim point is used.
                if (off.sqrMagnitude < Close * Close) break;
                aim += off;
            }
            return (aim - from).normalized;
        }

        // The point a projectile is at when its track first crosses the
        // target's distance along the line, or where it left off if it
        // never does. It follows the given pull and drag in fixed steps.
        private static Vector3 Fly(
            Vector3 at, Vector3 vel, float gravity, float drag,
            float life, Vector3 target)
        {
            // Falls back to 0.02 seconds when the physics step is not set.
            float step = Time.fixedDeltaTime > 0.001f
                ? Time.fixedDeltaTime : Close;
            Vector3 start = at;
            Vector3 line = target - start;
            float want = line.magnitude;
            if (want < 0.001f) return at;
            line = line / want;
            // With no life given the shot is flown for 10 seconds.
            float run = life > 0f ? life : Run;
            for (float held = 0f; held < run; held += step)
            {
                // Pull first, then drag on the new velocity, in plain fixed steps.
                vel += Vector3.down * (gravity * step);
                float sp = vel.magnitude;
                if (drag > 0f && sp > 0.0001f)
                    vel -= vel / sp * Mathf.Min(sp, sp * sp * drag * step);
                Vector3 next = at + vel * step;
                // Progress is measured along the straight line from start to target, not by
                // distance flown.
                float was = Vector3.Dot(at - start, line);
                float now = Vector3.Dot(next - start, line);
                if (now >= want)
                {
                    // Interpolates to the exact crossing: was 9.5, now 10.5 and want 10 give frac
                    // 0.5, the midpoint of the step.
                    float frac = now - was > 0.0001f
                        ? (want - was) / (now - was) : 1f;
                    return Vector3.Lerp(at, next, Mathf.Clamp01(frac));
                }
                at = next;
            }
            // Never reaching the target's distance within run gives the last point flown.
            return at;
        }

        // How close a throw must fall to the point; also the step when
        // the physics step is unknown.
        private const float Close = 0.02f;
        // Flight time when no life is given.
        private const float Run = 10f;
        // Passes the lead is worked out in.
        private const int Passes = 5;
    }

    /// <summary>
    /// Keeps a ThrowRule, the object made for it and an asset name together.
    /// </summary>
    internal sealed class LaterThrow
    {
        internal ThrowRule Rule;
        internal GameObject Made;
        internal string Asset;
    }
}
