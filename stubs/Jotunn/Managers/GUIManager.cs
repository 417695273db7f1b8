// Stand-in for Jotunn.Managers: the GUI helpers. CustomGUIFront and CustomGUIBack are full-screen
// canvases mods hang their panels on; CreateText and CreateInputField build plain UI objects with the
// game's fonts and colours. BlockInput counts the panels that want the player's input kept from
// the game and shows the cursor while any does. Without a screen (a headless server) there are no
// canvases.
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager _instance;
        public static GUIManager Instance { get { return _instance ?? (_instance = new GUIManager()); } }

        /// <summary>The canvas drawn above the game's own GUI.</summary>
        public static GameObject CustomGUIFront { get; private set; }
        /// <summary>The canvas drawn below the game's own GUI.</summary>
        public static GameObject CustomGUIBack { get; private set; }

        /// <summary>How many callers asked for the input to be blocked.</summary>
        private static int _inputBlocks;

        public Color ValheimOrange = new Color(1f, 0.631f, 0.235f, 1f);
        public Color ValheimBeige = new Color(1f, 0.886f, 0.69f, 1f);

        public Font AveriaSerif { get; } = new Font("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");
        public Font NorseBold { get; } = new Font("Norsebold");

        /// <summary>True when the game runs without a screen.</summary>
        public static bool IsHeadless()
        {
            return Application.isBatchMode;
        }

        /// <summary>Makes the two canvases, unless there is no screen.</summary>
        internal void Init()
        {
            if (IsHeadless() || CustomGUIFront != null) return;
            CustomGUIBack = MakeCanvas("CustomGUIBack", 0);
            CustomGUIFront = MakeCanvas("CustomGUIFront", 2);
        }

        private static GameObject MakeCanvas(string name, int sortingOrder)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            Object.DontDestroyOnLoad(go);
            return go;
        }

        /// <summary>True blocks the player's input and shows the cursor; each true needs its false.</summary>
        public static void BlockInput(bool state)
        {
            if (IsHeadless()) return;
            _inputBlocks = state ? _inputBlocks + 1 : Mathf.Max(0, _inputBlocks - 1);
            bool blocked = _inputBlocks > 0;
            Cursor.visible = blocked;
            Cursor.lockState = blocked ? CursorLockMode.None : CursorLockMode.Locked;
        }

        /// <summary>A text object of the given size at the given place under the parent.</summary>
        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            Place((RectTransform)go.transform, anchorMin, anchorMax, position, width, height);

            Text label = go.AddComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;

            if (outline)
            {
                Outline line = go.AddComponent<Outline>();
                line.effectColor = outlineColor;
            }
            if (addContentSizeFitter)
            {
                ContentSizeFitter fitter = go.AddComponent<ContentSizeFitter>();
                fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            return go;
        }

        /// <summary>An input box with a placeholder text, of the given size at the given place under the parent.</summary>
        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            InputField.ContentType contentType, string placeholderText, int fontSize, float width, float height)
        {
            var go = new GameObject("InputField", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            Place((RectTransform)go.transform, anchorMin, anchorMax, position, width, height);
            go.AddComponent<Image>();

            Text placeholder = CreateText(placeholderText, go.transform, Vector2.zero, Vector2.one, Vector2.zero,
                AveriaSerifBold, fontSize, Color.grey, false, Color.black, -10f, -6f, false).GetComponent<Text>();
            placeholder.gameObject.name = "Placeholder";
            placeholder.fontStyle = FontStyle.Italic;
            Text shown = CreateText("", go.transform, Vector2.zero, Vector2.one, Vector2.zero,
                AveriaSerifBold, fontSize, Color.white, false, Color.black, -10f, -6f, false).GetComponent<Text>();

            InputField field = go.AddComponent<InputField>();
            field.placeholder = placeholder;
            field.textComponent = shown;
            field.contentType = contentType;
            return go;
        }

        private static void Place(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = position;
        }
    }
}
