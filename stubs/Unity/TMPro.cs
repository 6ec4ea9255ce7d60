// Stand-in for TextMeshPro: TextMeshProUGUI holds its text and style and builds one quad a
// visible character, sized from the font size (no real glyphs); font assets and enums.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Font sourceFontFile { get; private set; }
        public Material material { get; set; }
        public System.Collections.Generic.List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new System.Collections.Generic.List<TMP_FontAsset>();

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var a = new TMP_FontAsset { sourceFontFile = font, name = font.name };
            a.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = font.name + " Material" };
            return a;
        }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public static class ShaderUtilities
    {
        public static readonly int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static readonly int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private string _text = "";
        private float _fontSize = 36f;
        private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text { get => _text; set { value ??= ""; if (_text == value) return; _text = value; SetVerticesDirty(); } }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        /// <summary>
        /// Reading fontMaterial here returns the shared material itself. TextMeshPro instead
        /// creates and returns a per-object instance.
        /// </summary>
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public float fontSize { get => _fontSize; set { _fontSize = value; SetVerticesDirty(); } }
        public TextAlignmentOptions alignment { get => _alignment; set { _alignment = value; SetVerticesDirty(); } }
        public FontStyles fontStyle { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public float characterSpacing { get; set; }
        /// <summary>
        /// outlineWidth and outlineColor are only stored in this stub, whereas TextMeshPro writes
        /// them into the font material.
        /// </summary>
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; }
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }

        // A character is about 0.55 em wide, a line 1.2 em high; bold widens it a little.
        private float CharWidth => _fontSize * ((fontStyle & FontStyles.Bold) != 0 ? 0.6f : 0.55f);
        private string[] Lines => _text.Split('\n');
        public float preferredWidth { get { float w = 0; foreach (var l in Lines) w = Math.Max(w, l.Length * CharWidth); return w; } }
        public float preferredHeight => _text.Length == 0 ? 0 : Lines.Length * _fontSize * 1.2f;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public void ForceMeshUpdate() => Rebuild();

        /// <summary>
        /// Rich-text tags, word wrapping and auto sizing are ignored here. Every character, tags
        /// included, gets one fixed-width quad on its own unwrapped line, unlike TextMeshPro.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            int h = (int)_alignment & 0xFF, v = (int)_alignment >> 8; // h: 1 left, 2 centre, 4 right; v: 1 top, 2 middle, 4 bottom, 16 midline
            string[] lines = Lines;
            float lineH = _fontSize * 1.2f, blockH = lines.Length * lineH;
            float top = v == 1 ? r.yMax : v == 4 ? r.yMin + blockH : r.center.y + blockH / 2;
            Color32 c = color;
            for (int li = 0; li < lines.Length; li++)
            {
                float w = lines[li].Length * CharWidth;
                float x = h == 1 ? r.xMin : h == 4 ? r.xMax - w : r.center.x - w / 2;
                float y = top - (li + 1) * lineH;
                foreach (char ch in lines[li])
                {
                    if (!char.IsWhiteSpace(ch))
                    {
                        int i = vh.currentVertCount;
                        vh.AddVert(new Vector3(x, y), c, Vector2.zero);
                        vh.AddVert(new Vector3(x, y + lineH), c, Vector2.up);
                        vh.AddVert(new Vector3(x + CharWidth, y + lineH), c, Vector2.one);
                        vh.AddVert(new Vector3(x + CharWidth, y), c, Vector2.right);
                        vh.AddTriangle(i, i + 1, i + 2);
                        vh.AddTriangle(i + 2, i + 3, i);
                    }
                    x += CharWidth;
                }
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
