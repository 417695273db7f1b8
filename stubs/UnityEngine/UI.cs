// Stand-in for UnityEngine UI: RectTransform, Canvas and the UnityEngine.UI / UnityEngine.EventSystems
// components as plain state (layout is simple anchoring; nothing is drawn). Graphics marked dirty have their
// OnPopulateMesh run at the end of the frame, as a canvas rebuild would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Holds UI component state. Each Graphic whose vertices are marked dirty joins one shared
    /// static list, at most once. RebuildDirty empties that list and builds a throwaway mesh for
    /// each entry that is still alive and active: first OnPopulateMesh, then every IMeshModifier on
    /// the same object. Any exception thrown while building is logged rather than passed on.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // anchoredPosition is the pivot's offset from the anchor reference point in the parent's rect; it is kept
    // when anchors, pivot or size change (localPosition follows), as in Unity.
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return m_anchorMin; } set { var ap = anchoredPosition; m_anchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return m_anchorMax; } set { var ap = anchoredPosition; m_anchorMax = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get { return m_sizeDelta; } set { var ap = anchoredPosition; m_sizeDelta = value; anchoredPosition = ap; } }
        public Vector2 pivot { get { return m_pivot; } set { var ap = anchoredPosition; m_pivot = value; anchoredPosition = ap; } }

        // The parent's rect: from its RectTransform, else the screen (centred on the origin).
        Rect ParentRect()
        {
            var p = parent as RectTransform;
            if (p != null) return p.rect;
            return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
        }

        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            var a = new Vector2(Mathf.LerpUnclamped(m_anchorMin.x, m_anchorMax.x, m_pivot.x), Mathf.LerpUnclamped(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference(); }
            set { var r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        // A root canvas covers the screen.
        public Rect rect
        {
            get
            {
                Vector2 size;
                if (parent == null && GetComponent<Canvas>() != null) size = new Vector2(Screen.width, Screen.height);
                else
                {
                    var ps = ParentRect().size;
                    size = new Vector2((m_anchorMax.x - m_anchorMin.x) * ps.x + m_sizeDelta.x, (m_anchorMax.y - m_anchorMin.y) * ps.y + m_sizeDelta.y);
                }
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                var delta = value - offsetMin;
                var ap = anchoredPosition;
                m_sizeDelta -= delta;
                anchoredPosition = ap + Vector2.Scale(delta, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                var delta = value - offsetMax;
                var ap = anchoredPosition;
                m_sizeDelta += delta;
                anchoredPosition = ap + Vector2.Scale(delta, m_pivot);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }

    // Screen space here is world space shifted so the screen's centre is the origin (an overlay canvas).
    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored and true is always returned. Unity casts through the given camera and
        /// returns false when the point misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = new Vector3(screenPoint.x - Screen.width * 0.5f, screenPoint.y - Screen.height * 0.5f, rect.position.z);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
            return rect.rect.Contains(local);
        }

        /// <summary>
        /// With no camera, this stub adds half the screen size to the point. Unity instead returns
        /// the world point's x and y unchanged.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x + Screen.width * 0.5f, worldPoint.y + Screen.height * 0.5f);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        public Color GetColor() { return m_color; }
        public void SetColor(Color color) { m_color = color; }
        /// <summary>
        /// Clear and SetTexture do nothing in this stub. In Unity they drop the renderer's mesh and
        /// set the texture it draws with.
        /// </summary>
        public void Clear() { }
        public void SetTexture(Texture texture) { }
        Color m_color = Color.white;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert
        {
            get { return new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255) }; }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable() { if (current == null) current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }

        /// <summary>
        /// Only the field is set here. Unity also sends deselect and select events to the old and
        /// new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount { get { return verts.Count; } }

        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) { verts.Add(v); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { var v = UIVertex.simpleVert; v.position = position; v.color = color; v.uv0 = uv0; verts.Add(v); }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
        public void Dispose() { }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> dirty = new List<Graphic>();

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        public static Material defaultGraphicMaterial { get; } = new Material(Shader.Find("UI/Default"));

        public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material ?? defaultGraphicMaterial; } set { m_Material = value; } }
        public virtual Texture mainTexture { get { return Texture2D.whiteTexture; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); SetLayoutDirty(); }
        public virtual void SetVerticesDirty() { if (!dirty.Contains(this)) dirty.Add(this); }
        /// <summary>
        /// Material and layout dirtiness are dropped here, where Unity queues the graphic for a
        /// material or layout rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }

        protected virtual void OnEnable() { SetAllDirty(); }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // The mesh is made and dropped (nothing is drawn), so OnPopulateMesh and the mesh modifiers run as in a game.
        void DoRebuild()
        {
            var vh = new VertexHelper();
            try
            {
                OnPopulateMesh(vh);
                foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(vh);
            }
            catch (Exception e) { Debug.LogException(e, this); }
        }

        // The canvas update: every live, active graphic marked dirty rebuilds its mesh.
        internal static void RebuildDirty()
        {
            var list = dirty.ToArray();
            dirty.Clear();
            foreach (var g in list)
                if (g != null && g.isActiveAndEnabled) g.DoRebuild();
        }
    }

    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Image draws Graphic's single quad whatever its sprite, type or preserveAspect say, unlike
    /// Unity, whose Image builds its mesh from them.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture { get { return m_Sprite != null && m_Sprite.texture != null ? (Texture)m_Sprite.texture : Texture2D.whiteTexture; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetAllDirty(); } }
        public override Texture mainTexture { get { return m_Texture != null ? m_Texture : Texture2D.whiteTexture; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; SetVerticesDirty(); } }
        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>
        /// Text likewise yields one quad rather than glyph quads. It also returns the white texture
        /// where Unity returns the font's texture.
        /// </summary>
        public override Texture mainTexture { get { return Texture2D.whiteTexture; } }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        /// <summary>
        /// No colour transition reaches targetGraphic in this stub. Unity tints that graphic from
        /// colors as the selection state changes.
        /// </summary>
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public Graphic targetGraphic { get; set; }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>
        /// Nothing in this stub invokes onClick. Unity fires it from pointer clicks and submit
        /// events.
        /// </summary>
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [NonSerialized] bool m_focused;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get { return m_focused; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        void SetText(string value, bool send)
        {
            value = value ?? "";
            // Only the length limit is applied. contentType does not filter characters here as it
            // does in Unity.
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (send) onValueChanged.Invoke(value);
        }

        public void ActivateInputField() { m_focused = true; }
        protected virtual void OnDisable() { m_focused = false; }
    }

    // Layout is not computed here: the groups and fitters only keep their settings.
    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public abstract void ModifyMesh(VertexHelper vh);
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
        /// <summary>
        /// Shadow and Outline add no vertices here, unlike Unity, where they append offset copies
        /// of the mesh in effectColor.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }

    /// <summary>
    /// No raycasts are performed in this stub, whereas Unity's raycaster hit-tests graphics for
    /// pointer events.
    /// </summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }
}

namespace UnityEngine
{
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
