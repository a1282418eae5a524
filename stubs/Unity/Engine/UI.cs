// Stand-in for UnityEngine.UI, TextMeshPro (TMPro) as the plug-in and the game use them (plain data).
using UnityEngine;

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public partial class MaskableGraphic : Graphic { public bool maskable = true; }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite, overrideSprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1f;
        public bool preserveAspect, fillClockwise = true, fillCenter = true;
        public int fillOrigin;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    [System.Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public partial class TMP_Asset : ScriptableObject { public Material material; }
    public partial class TMP_FontAsset : TMP_Asset { }
    public static partial class TMP_Settings
    {
        /// <summary>The project's default font; null until a host sets one.</summary>
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public partial class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font;
        public Material fontSharedMaterial, fontMaterial;
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f, characterSpacing, lineSpacing, wordSpacing;
        public bool enableAutoSizing, richText = true, isRightToLeftText, enableKerning = true, autoSizeTextContainer;
        public bool enableWordWrapping { get => textWrappingMode != TextWrappingModes.NoWrap; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode;
        public FontStyles fontStyle;
        public Vector4 margin;
        public void SetText(string sourceText) => text = sourceText;
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }
    public partial class TextMeshProUGUI : TMP_Text { }
    public partial class TextMeshPro : TMP_Text { }
}
