// Stand-in for TextMeshPro (namespace TMPro) and UnityEngine.PostProcessing: text components as plain state.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    /// <summary>
    /// In this stub, the auto-sizing, wrapping and alignment settings are only stored by this
    /// class. TextMeshPro uses them to lay out the glyphs.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] TMP_FontAsset m_fontAsset;
        [SerializeField] Material m_sharedMaterial;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; SetVerticesDirty(); } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; SetAllDirty(); } }
        public virtual Material fontSharedMaterial { get { return m_sharedMaterial ?? m_fontAsset?.material; } set { m_sharedMaterial = value; } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine.PostProcessing
{
    public sealed class PostProcessingBehaviour : MonoBehaviour
    {
    }
}
