/*
 * Draws a text panel in the HUD's top right corner and keeps it below a neighbouring panel that
 * may share the corner. Show composes rich text from up to five parts and builds the panel on
 * first use. It rewrites the Text only when the composed string changes. Hide turns the panel off,
 * and Place runs from Show at most once a second.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CysaRa.Content
{
    // A small tutorial panel in the top right corner of the HUD
    internal static class ZeldaTracker
    {
        /// <summary>
        /// Anchored offsets from the HUD's top right corner: 24 units in from the right and 300
        /// down. Wide is the fixed panel width.
        /// </summary>
        const float Right = -24f;
        const float Top = -300f;
        const float Wide = 360f;

        static readonly Color Panel = new Color(0f, 0f, 0f, 0.52f);
        static readonly Color Edge = new Color32(217, 164, 65, 90);
        static readonly Color Dim = new Color(0.604f, 0.561f, 0.478f, 1f);

        static GameObject _root;
        static RectTransform _rect;
        static Text _text;
        /// <summary>
        /// The last composed text, kept even when nothing could be drawn.
        /// </summary>
        static string _shown = "";

        internal static bool Visible { get { return _root != null && _root.activeSelf; } }

        // Placement recomputed about once a second, so the readout follows
        // the tracker without touching it every frame
        static float _nextPlace;

        internal static void Hide()
        {
            if (_root != null && _root.activeSelf)
            {
                _root.SetActive(false);
            }
            // Cleared so the next Show writes its text again, even when unchanged.
            _shown = "";
        }

        internal static void Show(string title, string step, string key, string why, string skip)
        {
            var body = new System.Text.StringBuilder(256);
            // The title is gold and bold; key is yellow; why and skip are the same muted tan as
            // Dim, with skip at size 12. Empty parts add no line.
            body.Append("<color=#D9A441><b>").Append(title).Append("</b></color>");
            if (!string.IsNullOrEmpty(step))
            {
                body.Append('\n').Append(step);
            }
            if (!string.IsNullOrEmpty(key))
            {
                body.Append("\n<color=yellow>").Append(key).Append("</color>");
            }
            if (!string.IsNullOrEmpty(why))
            {
                body.Append("\n<color=#9A8F7A>").Append(why).Append("</color>");
            }
            if (!string.IsNullOrEmpty(skip))
            {
                body.Append("\n<size=12><color=#9A8F7A>").Append(skip).Append("</color></size>");
            }
            var text = body.ToString();
            // No screen to draw on, or a headless host: remember the words
            // and draw nothing
            if (Jotunn.Managers.GUIManager.IsHeadless() || Hud.instance == null || Hud.instance.m_rootObject == null)
            {
                _shown = text;
                return;
            }
            if (_root == null)
            {
                Build();
                // A freshly built panel has no text yet, so the next write must happen.
                _shown = "";
            }
            // Build returns early without a GUIManager instance, leaving _root null, so the text
            // is only remembered.
            if (_root == null)
            {
                _shown = text;
                return;
            }
            if (!_root.activeSelf)
            {
                _root.SetActive(true);
            }
            if (text != _shown)
            {
                _shown = text;
                _text.text = text;
            }
            // _nextPlace starts at 0, so the first call places the panel at once; after that it is
            // placed again at most once a second.
            if (Time.time >= _nextPlace)
            {
                _nextPlace = Time.time + 1f;
                Place();
            }
        }

        static void Build()
        {
            var gui = Jotunn.Managers.GUIManager.Instance;
            if (gui == null)
            {
                return;
            }
            // The layout group sizes the text child, and the ContentSizeFitter grows the panel's
            // height to fit it while the width stays at Wide.
            _root = new GameObject("CysaRa_RuneHandTutorial", typeof(RectTransform), typeof(Image), typeof(Outline),
                typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            _rect = (RectTransform)_root.transform;
            _rect.SetParent(Hud.instance.m_rootObject.transform, false);
            // With anchor and pivot both at the top right, (Right, Top) offsets the panel's own
            // top-right corner.
            _rect.anchorMin = new Vector2(1, 1);
            _rect.anchorMax = new Vector2(1, 1);
            _rect.pivot = new Vector2(1, 1);
            _rect.sizeDelta = new Vector2(Wide, 80f);
            _rect.anchoredPosition = new Vector2(Right, Top);
            var shade = _root.GetComponent<Image>();
            shade.color = Panel;
            // Not a raycast target, so the panel never catches mouse clicks.
            shade.raycastTarget = false;
            var edge = _root.GetComponent<Outline>();
            edge.effectColor = Edge;
            edge.effectDistance = new Vector2(1f, -1f);
            var column = _root.GetComponent<VerticalLayoutGroup>();
            // Padding of 12 on each side leaves 336 of the 360 width, matching the width given to
            // CreateText.
            column.padding = new RectOffset(12, 12, 8, 10);
            column.childControlWidth = true;
            column.childControlHeight = true;
            column.childForceExpandWidth = true;
            column.childForceExpandHeight = false;
            var fit = _root.GetComponent<ContentSizeFitter>();
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            _text = gui.CreateText("", _rect, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero,
                gui.AveriaSerif, 15, Color.white, true, Color.black, 336f, 40f, false).GetComponent<Text>();
            _text.alignment = TextAnchor.UpperLeft;
            _text.horizontalOverflow = HorizontalWrapMode.Wrap;
            _text.verticalOverflow = VerticalWrapMode.Overflow;
            _text.supportRichText = true;
            _text.raycastTarget = false;
            // Built hidden; Show switches it on.
            _root.SetActive(false);
        }

        // Under the quest tracker's panel, which sits at the same corner;
        // the two are positioned apart rather than knowing about each other
        static void Place()
        {
            if (_rect == null)
            {
                return;
            }
            // For example, a neighbour at y -120 with height 250 gives -120 - 250 - 8 = -378,
            // below Top, so the panel moves to -378. A neighbour ending above -300 leaves the
            // panel at Top.
            var y = Top;
            var parent = _rect.parent;
            var neighbour = parent != null ? parent.Find("MPL_QuestTracker") : null;
            // Only an active neighbour counts; the as cast gives null if it is not a
            // RectTransform.
            var rect = neighbour != null && neighbour.gameObject.activeInHierarchy ? neighbour as RectTransform : null;
            if (rect != null)
            {
                y = Mathf.Min(Top, rect.anchoredPosition.y - rect.rect.height - 8f);
            }
            // Moves only when more than half a unit off, so tiny float drift does not reassign the
            // position each second.
            if (Mathf.Abs(_rect.anchoredPosition.y - y) > 0.5f)
            {
                _rect.anchoredPosition = new Vector2(Right, y);
            }
        }
    }
}
