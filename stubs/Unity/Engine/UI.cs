// Stand-in for UnityEngine.UI, TextMeshPro (TMPro) as the plug-in and the game use them (plain data).
using UnityEngine;

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        /// <summary>
        /// This is a plain field. In Unity, color is a property whose setter marks the graphic for
        /// redraw.
        /// </summary>
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public partial class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, Right = 516 }
    public enum TextOverflowModes { Overflow }

    public partial class TMP_FontAsset : ScriptableObject { public Material material; }
    public static partial class TMP_Settings
    {
        /// <summary>The project's default font; null until a host sets one.</summary>
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public partial class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing, enableWordWrapping = true;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode;
    }
}
