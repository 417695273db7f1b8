/*
 * The costs of neglect: damage from starving and cold, fainting from heat, and blur, collapse and
 * possible death from lack of sleep. Second runs once per tick of survival time. It checks, in
 * order, starving, freezing, fainting and then sleep, and it returns early after a faint. Lie
 * starts a hold that makes Second skip, and only Frame or Reset ends it, so Frame must run often.
 * All state is static: fractional damage debts, the cold timer, the faint cooldown, the hold
 * flags, the blur level, and the camera's own depth-of-field settings, saved while the blur is
 * forced.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace CysaRa.Content;

/// <summary>
///     What happens to the body once it is underfed, frozen, overheated, or too tired to
///     stand - the cost that makes Rest and Fortitude matter.
///     <para>
///         One switch for all of it.  Left off, eating, resting and Survival stay exactly
///         what they are.
///     </para>
/// </summary>
internal static class SurvivalPeril
{
    /// <summary>
    /// Synced settings; while they are null, the rate properties below fall back to their defaults.
    /// </summary>
    internal static Synced<bool> Enabled;
    internal static Synced<float> Starve;
    internal static Synced<float> Freeze;
    internal static Synced<float> Faint;
    internal static Synced<float> SleepDeath;

    /// <summary>
    ///     At and above this heat the body has failed, and gives way.
    /// </summary>
    internal const float FaintAt = 92f;

    /// <summary>The cooling a fainting brings, handed to Survival.Cool.</summary>
    internal const float FaintEase = 78f;

    /// <summary>How long a fainting lasts, in seconds.</summary>
    internal const float FaintHold = 4f;

    /// <summary>How long a player is spared a second fainting, whatever the heat.</summary>
    internal const float FaintCooldown = 90f;

    /// <summary>Cold that kills has to have been kept up this long first - a dunk and a climb out is no harm done.</summary>
    internal const float ColdGrace = 30f;

    /// <summary>Below this much sleep the world starts to blur.</summary>
    internal const float BlurFrom = 15f;

    /// <summary>How long a collapse from lack of sleep lasts, in seconds.</summary>
    internal const float SleepHold = 10f;

    /// <summary>
    /// HazeMost is the overlay alpha at full blur; DofNear is the focus distance full blur pulls
    /// toward.
    /// </summary>
    private const float HazeMost = 0.22f;
    private const float DofNear = 4f;

    /// <summary>
    /// Damage owed but not yet dealt, held until it reaches a whole point.
    /// </summary>
    private static float _starveDebt;
    private static float _freezeDebt;
    private static float _coldFor;
    /// <summary>
    /// Game time after which another faint is allowed; at 0 the first faint can happen at once.
    /// </summary>
    private static float _faintReady;
    private static float _holdUntil;
    private static bool _forced;
    private static bool _holding;
    /// <summary>
    /// The level last applied, which SetBlur compares against.
    /// </summary>
    private static float _blur;
    private static GameObject _haze;
    private static Image _hazeImage;
    /// <summary>
    /// True while the camera's own settings are saved in the four fields below; it keeps the forced
    /// values from being saved over them.
    /// </summary>
    private static bool _dofKept;
    private static float _dofMin;
    private static bool _dofForce;
    private static bool _dofAuto;
    private static bool _dofOn;

    /// <summary>
    /// Per-minute rates, clamped to 0 to 60, default 6; FaintPercent is a share of max health,
    /// default 25.
    /// </summary>
    internal static float StarveRate => Starve != null ? Mathf.Clamp(Starve.Value, 0f, 60f) : 6f;
    internal static float FreezeRate => Freeze != null ? Mathf.Clamp(Freeze.Value, 0f, 60f) : 6f;
    internal static float FaintPercent => Faint != null ? Mathf.Clamp(Faint.Value, 0f, 100f) : 25f;
    internal static float DeathChance => SleepDeath != null ? Mathf.Clamp(SleepDeath.Value, 0f, 100f) : 5f;

    /// <summary>
    /// Needs both the peril switch and survival itself.
    /// </summary>
    internal static bool On => Enabled is { Value: true } && Survival.Active;

    /// <summary>
    /// A faint lays the player down without sleep; only a collapse counts as sleeping.
    /// </summary>
    internal static bool Fainted => _holding && !_forced;

    /// <summary>
    ///     How blurred the world is at a given sleep: none at BlurFrom and above, full at no
    ///     sleep at all.
    /// </summary>
    internal static float BlurOf(float sleep)
    {
        // InverseLerp from 15 down to 0: sleep 15 or more gives 0, 7.5 gives 0.5, and 0 gives 1.
        return Mathf.Clamp01(Mathf.InverseLerp(BlurFrom, 0f, sleep));
    }

    /// <summary>
    ///     Whether the player is standing inside a player base.
    /// </summary>
    internal static bool InBase(Player player)
    {
        // A radius of 0 tests the player's own position against the base areas.
        return player != null && EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.PlayerBase, 0f) != null;
    }

    /// <summary>
    ///     Takes health off the player as a plain hit, and gives back how much was lost.
    /// </summary>
    internal static float Hurt(Player player, float amount)
    {
        if (player == null || player.IsDead() || amount <= 0f)
        {
            return 0f;
        }

        // The loss is measured from health before and after, so it can be less than the amount
        // asked.
        float before = player.GetHealth();
        var hit = new HitData();
        hit.m_damage.m_damage = amount;
        hit.m_point = player.GetCenterPoint();
        hit.m_dir = Vector3.up;
        player.ApplyDamage(hit, false, false, HitData.DamageModifier.Normal);
        return before - player.GetHealth();
    }

    /// <summary>Hurts the player by a debt once it has reached a whole point, and clears it.</summary>
    private static void Pay(Player player, ref float debt)
    {
        // The whole debt is dealt, fraction included: a debt of 1.3 hurts 1.3, then clears.
        if (debt >= 1f)
        {
            Hurt(player, debt);
            debt = 0f;
        }
    }

    /// <summary>
    ///     Starves and freezes towards the limit, each point hurt the moment its whole is
    ///     reached, one second at a time, and faints a player at the top.
    /// </summary>
    internal static void Second(Player player, float step, bool sleeping)
    {
        if (!On)
        {
            Reset(player);
            return;
        }

        // While asleep, held or dead, nothing builds up and existing debts are kept as they are.
        if (sleeping || _holding || player.IsDead())
        {
            return;
        }

        float now = Time.time;

        // Starving, while the player has nothing in them.
        if (Survival.Starving(player) && StarveRate > 0f)
        {
            // Per minute to per second: 6 a minute with a 1-second step adds 0.1, so one point
            // lands every 10 seconds.
            _starveDebt += StarveRate / 60f * step;
            Pay(player, ref _starveDebt);
        }
        else
        {
            _starveDebt = 0f;
        }

        // Freezing only once the body has been cold for a good while, so a swim or a climb out doesn't cost anything.
        if (Survival.HeatActive && Survival.Heat <= SurvivalMath.ChilledAt)
        {
            // The cold timer runs first. At 6 a minute, the first point lands 10 seconds after the
            // 30-second grace, 40 seconds into the cold.
            _coldFor += step;
            if (_coldFor >= ColdGrace && FreezeRate > 0f)
            {
                _freezeDebt += FreezeRate / 60f * step;
                Pay(player, ref _freezeDebt);
            }
        }
        else
        {
            // Leaving the cold clears both the timer and any partial debt.
            _coldFor = 0f;
            _freezeDebt = 0f;
        }

        // At most once per cooldown, and only with a fainting size set.
        if (Survival.HeatActive && Survival.Heat >= FaintAt && now >= _faintReady && FaintPercent > 0f)
        {
            // The cooldown is set first, so it holds even if the faint kills.
            _faintReady = now + FaintCooldown;
            Survival.Cool(FaintEase);
            // At the default 25%, a faint takes a quarter of max health.
            Hurt(player, player.GetMaxHealth() * FaintPercent / 100f);
            // A fainting that kills outright lays nobody down.
            if (!player.IsDead())
            {
                Lie(player, FaintHold, false);
            }

            // The return skips the sleep check on a fainting tick.
            return;
        }

        // Too tired to stand up: the world blurs, and at no sleep at all the player
        // collapses, with the death chance rolled outside a base.
        if (Survival.SleepActive)
        {
            SetBlur(BlurOf(Survival.Sleep));
            // Anything at or below 0.01 counts as empty, so float leftovers near zero still
            // collapse.
            if (Survival.Sleep <= 0.01f)
            {
                Collapse(player);
            }
        }
        else
        {
            SetBlur(0f);
        }
    }

    /// <summary>
    ///     The player has run out of sleep and gone out in the world: take the death chance
    ///     when the area and the setting allow it, else just lie the body down.
    /// </summary>
    private static void Collapse(Player player)
    {
        // The blur is cleared first, so the lying body is not left under the haze.
        SetBlur(0f);
        // The roll is skipped when the chance is 0 or the player is inside a base. At the default
        // 5, about one collapse in twenty outside a base is fatal.
        if (DeathChance > 0f && !InBase(player) && Random.value * 100f < DeathChance)
        {
            // A hit far past any health, so the roll is the end.
            Hurt(player, player.GetMaxHealth() * SleepHold + 100f);
            return;
        }

        Survival.NoteSleep();
        Lie(player, SleepHold, true);
    }

    /// <summary>
    ///     Lies the player down asleep for a while; Frame lets them up when the time is over.
    /// </summary>
    internal static void Lie(Player player, float seconds, bool forced)
    {
        PowerVfx.Faint(player, forced);

        // While _holding is set, Second does nothing; Frame clears it when the time is up.
        _holding = true;
        _forced = forced;
        _holdUntil = Time.time + seconds;
        player.SetSleeping(true);
    }

    /// <summary>
    ///     The watch over a lying body: when the time is up, or the player is gone or dead,
    ///     the hold ends and a living player wakes, without the rested bonus.
    /// </summary>
    internal static void Frame(Player player)
    {
        // A hold ends when the time is up, the player is gone, or the player is dead; only a
        // living player is woken.
        if (_holding && (player == null || player.IsDead() || Time.time >= _holdUntil))
        {
            _holding = false;
            if (player != null && !player.IsDead())
            {
                player.SetSleeping(false);
                if (player.GetSEMan() is { } se)
                {
                    // Removing Rested keeps a faint or collapse from counting as a real rest.
                    se.RemoveStatusEffect(SEMan.s_statusEffectRested, true);
                }
            }
        }

        // While no blur is asked for, a still-active overlay is also hidden here.
        if (_hazeImage != null && _hazeImage.gameObject.activeSelf && _blur <= 0.001f)
        {
            _haze.SetActive(false);
        }
    }

    /// <summary>Back on the ground properly: nothing left running, and nothing stuck asleep.</summary>
    internal static void Reset(Player player)
    {
        // Debts, cold timer and blur are cleared; the faint cooldown is kept.
        _starveDebt = 0f;
        _freezeDebt = 0f;
        _coldFor = 0f;
        SetBlur(0f);
        if (_holding)
        {
            _holding = false;
            // Only a player still sleeping is woken.
            if (player != null && !player.IsDead() && player.IsSleeping())
            {
                player.SetSleeping(false);
            }
        }
    }

    /// <summary>
    ///     Lays the tired haze over the world and softens the focus, held until asked for again.
    ///     <para>
    ///         The haze is a full-screen overlay; the softening drives the camera's
    ///         depth-of-field and restores what was there.  Setting the same level again is a
    ///         single comparison, so this is safe to ask for often.
    ///     </para>
    /// </summary>
    internal static void SetBlur(float level)
    {
        level = Mathf.Clamp01(level);
        // An unchanged level returns early unless it is 0 with the overlay still showing, so
        // asking for zero always takes a lingering haze down.
        if (Mathf.Abs(level - _blur) < 0.001f && (level > 0f || _hazeImage == null || !_haze.activeSelf))
        {
            // The cheap path: nothing changes from one tick to the next until you really
            // are getting dull.
            return;
        }

        // _blur is stored before drawing, so if drawing throws, the same level is not tried again.
        _blur = level;

        try
        {
            Haze(level);
            Focus(level);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogDebug("The tired blur could not be drawn: " + e.Message);
        }
    }

    /// <summary>The grey veil over the world, or its going away.</summary>
    private static void Haze(float level)
    {
        if (level <= 0.001f)
        {
            if (_haze != null)
            {
                _haze.SetActive(false);
            }

            return;
        }

        if (_haze == null)
        {
            _haze = new GameObject("MP_TiredHaze");
            // Kept across scene loads, so the overlay is built only once.
            Object.DontDestroyOnLoad(_haze);
            var canvas = _haze.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Drawn over the world.
            canvas.sortingOrder = 40;
            var fill = new GameObject("Fill");
            fill.transform.SetParent(_haze.transform, false);
            _hazeImage = fill.AddComponent<Image>();
            _hazeImage.raycastTarget = false;
            RectTransform rect = fill.GetComponent<RectTransform>();
            // Anchors stretched to the corners with zero offsets make the fill cover the whole
            // screen.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        _haze.SetActive(true);
        // Alpha scales with the level: half blur gives 0.11.
        _hazeImage.color = new Color(0.62f, 0.66f, 0.74f, HazeMost * level);
    }

    /// <summary>
    ///     The soft camera - Valheim's depth-of-field forced on with its focus pulled near -
    ///     set while it is asked for, put back when it is not.
    /// </summary>
    private static void Focus(float level)
    {
        CameraEffects effects = CameraEffects.instance;
        if (effects == null)
        {
            return;
        }

        // m_dof is read by name through Traverse; if the field is missing or empty, focus is left
        // alone.
        var dof = Traverse.Create(effects).Field("m_dof").GetValue<Behaviour>();
        if (dof == null)
        {
            return;
        }

        if (level > 0.001f)
        {
            // Settings are saved only on the first blurred call; later calls would see the forced
            // values.
            if (!_dofKept)
            {
                _dofKept = true;
                _dofMin = effects.m_dofMinDistance;
                _dofForce = effects.m_forceDof;
                _dofAuto = effects.m_dofAutoFocus;
                _dofOn = dof.enabled;
            }

            effects.m_forceDof = true;
            effects.m_dofAutoFocus = true;
            // The focus distance moves from the saved one toward DofNear as the level rises.
            effects.m_dofMinDistance = Mathf.Lerp(_dofMin, DofNear, level);
            dof.enabled = true;
        }
        else if (_dofKept)
        {
            // Restored once; clearing the flag lets the next blur save a fresh copy.
            _dofKept = false;
            effects.m_dofMinDistance = _dofMin;
            effects.m_forceDof = _dofForce;
            effects.m_dofAutoFocus = _dofAuto;
            dof.enabled = _dofOn;
        }
    }
}
