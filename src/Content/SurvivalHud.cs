/*
 * Every quarter second, a Harmony postfix on the HUD's Update decides whether the meters should
 * show, builds them under the HUD root the first time they are needed, and redraws them. Build
 * makes three rows in a fixed order: heat, vigour, sleep. Each row is a label and a dark bar
 * holding a fill strip. Draw stacks only the rows switched on, sizes the panel to fit, and sets
 * each fill's width and colour from Survival's values and SurvivalMath's thresholds. All state is
 * static and kept once built. Any exception hides the panel, and only the first one is logged.
 */
using System;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace CysaRa.Content;

/// <summary>
///     Heat, Vigour and Sleep as bars in the vanilla HUD.
///     <para>
///         The bars sit as one column at the left edge of the HUD, a little below its middle.
///     </para>
/// </summary>
[HarmonyPatch]
internal static class SurvivalHud
{
    /// <summary>
    /// Bar length in pixels; on the heat bar, half of it spans the distance from comfort to either
    /// end.
    /// </summary>
    private const float Width = 120f;
    private const float BarHeight = 6f;
    /// <summary>
    /// Vertical step between stacked rows, and the unit Draw uses to size the panel's height.
    /// </summary>
    private const float RowHeight = 20f;
    /// <summary>
    /// Bars start this far to the right of the row's left edge, leaving room for the label.
    /// </summary>
    private const float LabelWidth = 70f;

    /// <summary>
    /// The bar's background; the remaining colours are fills, picked in Draw by threshold.
    /// </summary>
    private static readonly Color Back = new(0f, 0f, 0f, 0.6f);
    private static readonly Color Mild = new(0.93f, 0.86f, 0.7f, 0.9f);
    private static readonly Color Cold = new(0.45f, 0.8f, 1f, 0.95f);
    private static readonly Color Hot = new(1f, 0.55f, 0.2f, 0.95f);
    private static readonly Color Searing = new(1f, 0.3f, 0.12f, 1f);
    private static readonly Color Strong = new(0.85f, 0.78f, 0.45f, 0.95f);
    private static readonly Color Low = new(1f, 0.5f, 0.1f, 0.95f);
    private static readonly Color Dream = new(0.62f, 0.66f, 0.95f, 0.95f);
    private static readonly Color Middle = new(1f, 1f, 1f, 0.7f);

    /// <summary>
    /// Null until Build succeeds; Unity's null check also reads a destroyed object as null, so a
    /// panel destroyed with the HUD is rebuilt on a later tick.
    /// </summary>
    private static GameObject _panel;
    private static RectTransform _rect;
    private static Row _heat;
    private static Row _vigour;
    private static Row _sleep;

    /// <summary>
    ///     The group holding the bars, or null while it has not been built.
    /// </summary>
    internal static RectTransform LayoutRect => _panel != null ? _rect : null;

    private static bool Wanted(Player player)
    {
        // The meters need survival on, the meters not hidden in the settings, and at least one
        // gauge active.
        if (Survival.Active is not true || Survival.HideMeters?.Value == true)
        {
            return false;
        }

        if (!Survival.HeatActive && !Survival.VigourActive && !Survival.SleepActive)
        {
            return false;
        }

        // Also a living local player, a HUD the user has not hidden, and a GUI that is not
        // headless.
        return player != null && !player.IsDead() && !Hud.IsUserHidden() && !GUIManager.IsHeadless();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    private static void Follow(Hud __instance)
    {
        // Unscaled time keeps the throttle running while game time is paused or slowed.
        if (Time.unscaledTime < _next)
        {
            return;
        }

        // The next tick is set before the try, so a throw waits a quarter second before it is
        // tried again.
        _next = Time.unscaledTime + Every;
        try
        {
            if (!Wanted(Player.m_localPlayer) || __instance == null)
            {
                Hide();
                return;
            }

            if (_panel == null)
            {
                Build(__instance);
                // Build returns without a panel when the HUD root or GUIManager is missing;
                // nothing is drawn this tick and building is retried on the next.
                if (_panel == null)
                {
                    return;
                }
            }

            // The panel is toggled only when its state differs, so the same call is not repeated
            // every tick.
            if (!_panel.activeSelf)
            {
                _panel.SetActive(true);
            }

            Draw();
        }
        catch (Exception e)
        {
            Hide();
            // The flag is never cleared, so only the first failure is logged and later ones hide
            // silently.
            if (!_toldTrouble)
            {
                _toldTrouble = true;
                Plugin.Log.LogWarning("The survival meters stumbled and hid themselves. " + e);
            }
        }
    }

    /// <summary>
    ///     Close to the rate it changes, so the eye sees a rise or a fall across a second and
    ///     not a retarget every frame.
    /// </summary>
    private const float Every = 0.25f;
    private static float _next;
    private static bool _toldTrouble;

    /// <summary>
    ///     Only the rows drawn, stacked with no gap so they always read as one column.
    /// </summary>
    private static void Draw()
    {
        // Each Show returns 1 for a shown row and places it at the current index. With heat off
        // and the other two on, vigour sits at 0 and sleep at -20, and the panel is 40 tall.
        int row = 0;
        row += Show(_heat, Survival.HeatActive, row);
        row += Show(_vigour, Survival.VigourActive, row);
        row += Show(_sleep, Survival.SleepActive, row);

        // Max keeps the panel one row tall even when no row is shown.
        _rect.sizeDelta = new Vector2(LabelWidth + Width, RowHeight * Mathf.Max(1, row));

        if (Survival.HeatActive)
        {
            const float half = Width / 2f;
            float heat = Survival.Heat;
            // The heat fill grows out from the centre. With half at 60: heat 75 gives away =
            // 25/50*60 = 30, so the fill starts at 60 and is 30 wide. Heat 20 gives away 36,
            // starting at 24 and ending at the centre. At 0 or 100 it fills a whole half.
            float away = Mathf.Abs(heat - SurvivalMath.Comfort) / SurvivalMath.Comfort * half;
            bool hotSide = heat >= SurvivalMath.Comfort;
            _heat.Fill.anchoredPosition = new Vector2(hotSide ? half : half - away, 0f);
            // The 2-pixel minimum keeps a sliver visible at exact comfort.
            _heat.Fill.sizeDelta = new Vector2(Mathf.Max(2f, away), BarHeight);
            // Checked in order, so searing beats hot. Heat 90 is Searing, 75 Hot, 20 Cold, 60
            // Mild, and 40 is halfway between Mild and Cold.
            _heat.FillImage.color = heat >= SurvivalMath.SearAt ? Searing
                : heat >= SurvivalMath.SwelterAt ? Hot
                : heat <= SurvivalMath.ChilledAt ? Cold
                : hotSide ? Mild
                : Color.Lerp(Mild, Cold, 0.5f);
        }

        if (Survival.VigourActive)
        {
            float v = Survival.Vigour;
            _vigour.Fill.anchoredPosition = Vector2.zero;
            // Vigour 50 fills 60 of the 120 pixels; the clamp keeps values outside 0 to 100 inside
            // the bar.
            _vigour.Fill.sizeDelta = new Vector2(Width * Mathf.Clamp01(v / 100f), BarHeight);
            _vigour.FillImage.color = v <= SurvivalMath.WornAt ? Low : Strong;
        }

        if (Survival.SleepActive)
        {
            float s = Survival.Sleep;
            _sleep.Fill.anchoredPosition = Vector2.zero;
            _sleep.Fill.sizeDelta = new Vector2(Width * Mathf.Clamp01(s / 100f), BarHeight);
            // Sleep at or below DrowsyAt, 20 included, turns the fill to the warning colour.
            _sleep.FillImage.color = s <= SurvivalMath.DrowsyAt ? Low : Dream;
        }
    }

    private static int Show(Row row, bool on, int index)
    {
        // A missing row counts as 0, so it leaves no gap in the stack.
        if (row == null || row.Root == null)
        {
            return 0;
        }

        if (row.Root.activeSelf != on)
        {
            row.Root.SetActive(on);
        }

        // Hidden rows keep their last position but are not counted.
        if (!on)
        {
            return 0;
        }

        row.Root.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -RowHeight * index);
        return 1;
    }

    private static void Hide()
    {
        // The panel is deactivated but kept, so it comes back without a rebuild.
        if (_panel != null && _panel.activeSelf)
        {
            _panel.SetActive(false);
        }
    }

    /// <summary>
    /// The panel is anchored at the left middle of the HUD root with a top-left pivot, so it hangs
    /// downward from 24 in and 40 below the middle. It starts three rows tall until Draw resizes
    /// it.
    /// </summary>
    private static void Build(Hud hud)
    {
        if (hud.m_rootObject == null || GUIManager.Instance is null)
        {
            return;
        }

        _panel = new GameObject("MP_SurvivalMeters", typeof(RectTransform));
        _panel.transform.SetParent(hud.m_rootObject.transform, false);
        _rect = _panel.GetComponent<RectTransform>();
        Vector2 edge = new(0f, 0.5f);
        _rect.anchorMin = edge;
        _rect.anchorMax = edge;
        _rect.pivot = new Vector2(0f, 1f);
        _rect.sizeDelta = new Vector2(LabelWidth + Width, RowHeight * 3f);
        _rect.anchoredPosition = new Vector2(24f, -40f);

        // Three rows in a fixed order; Draw stacks the ones switched on.
        _heat = MakeRow("Heat", "survival_hud_heat");
        // MakeRow parents each row to _panel, so these calls must come after the panel is created.
        _vigour = MakeRow("Vigour", "survival_hud_vigour");
        _sleep = MakeRow("Sleep", "survival_hud_sleep");

        // The comfort mark sits on the centre of the heat bar, so a player can see how far
        // off comfort they are.
        // The mark is added after the fill, making it a later sibling that Unity UI draws on top
        // of the heat fill.
        RectTransform comfort = Strip(_heat.Bar, "Middle", Middle, out _);
        // Width/2 - 1 centres the 2-pixel mark; it stands 4 pixels taller than the bar.
        comfort.anchoredPosition = new Vector2(Width / 2f - 1f, 0f);
        comfort.sizeDelta = new Vector2(2f, BarHeight + 4f);
    }

    private static Row MakeRow(string name, string key)
    {
        var row = new Row();
        // Each row is pinned to the panel's top-left corner; Draw sets its vertical offset.
        row.Root = new GameObject("MP_Survival" + name, typeof(RectTransform));
        row.Root.transform.SetParent(_panel.transform, false);
        RectTransform rect = row.Root.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.sizeDelta = new Vector2(LabelWidth + Width, RowHeight);

        GUIManager gui = GUIManager.Instance!;
        GameObject label = gui.CreateText(
            Loc.T(key),
            row.Root.transform,
            new Vector2(0f, 0.5f),
            new Vector2(0f, 0.5f),
            new Vector2(35f, 0f),
            gui.AveriaSerif,
            14,
            gui.ValheimBeige,
            true,
            Color.black,
            LabelWidth,
            RowHeight,
            false);
        // The Text component is read only when CreateText returned an object.
        row.Label = label != null ? label.GetComponent<Text>() : null;
        if (row.Label != null)
        {
            row.Label.alignment = TextAnchor.MiddleLeft;
            // Labels, bars and strips all turn off raycasting, so the meters never catch clicks
            // over the HUD.
            row.Label.raycastTarget = false;
        }

        var back = new GameObject("Bar", typeof(RectTransform));
        back.transform.SetParent(row.Root.transform, false);
        RectTransform backRect = back.GetComponent<RectTransform>();
        backRect.anchorMin = new Vector2(0f, 0.5f);
        backRect.anchorMax = new Vector2(0f, 0.5f);
        backRect.pivot = new Vector2(0f, 0.5f);
        backRect.sizeDelta = new Vector2(Width, BarHeight);
        backRect.anchoredPosition = new Vector2(LabelWidth, 0f);
        Image backImage = back.AddComponent<Image>();
        backImage.color = Back;
        backImage.raycastTarget = false;
        // Keeping the bar lets Build hang the comfort mark on the heat row.
        row.Bar = back.transform;

        // The fill starts 0 wide; Draw sets its width and colour on every tick.
        row.Fill = Strip(back.transform, "Fill", Mild, out row.FillImage);
        return row;
    }

    /// <summary>
    ///     A plain coloured strip, anchored to the left middle of its parent: a fill strip
    ///     or the centre mark.
    /// </summary>
    private static RectTransform Strip(Transform parent, string name, Color color, out Image image)
    {
        var strip = new GameObject(name, typeof(RectTransform));
        strip.transform.SetParent(parent, false);
        RectTransform rect = strip.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0f, 0.5f);
        rect.anchorMax = new Vector2(0f, 0.5f);
        rect.pivot = new Vector2(0f, 0.5f);
        rect.sizeDelta = new Vector2(0f, BarHeight);
        rect.anchoredPosition = Vector2.zero;
        image = strip.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return rect;
    }

    /// <summary>
    /// References to one row's objects, filled in once by MakeRow.
    /// </summary>
    private sealed class Row
    {
        public GameObject Root;
        public Text Label;
        public RectTransform Fill;
        public Image FillImage;
        public Transform Bar;
    }
}
