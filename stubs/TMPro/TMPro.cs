// Stand-in for TextMeshPro (TMPro).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, MidlineLeft, Midline, MidlineRight
    }
    /// <summary>
    /// TextMeshPro also has ScrollRect, Page and Linked overflow modes, which this stub lacks.
    /// </summary>
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
    public enum TextWrappingModes { NoWrap, Normal }

    public partial class TMP_FontAsset : ScriptableObject { }

    public partial class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        // Glyph meshes are not built.
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
