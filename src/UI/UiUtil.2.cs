using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI
{
    // Remembers the screen-space offset of a shadow on this object.
    internal class ShadowOffset : MonoBehaviour
    {
        public Vector2 Screen;
    }

    internal static class UiUtil
    {
        public static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            // Passing false for worldPositionStays keeps the local values given here, instead of
            // holding the old world position.
            rt.SetParent(parent, false);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        public static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        public static ShapeGraphic Shape(string name, Transform parent, ShapeKind kind,
            Vector2 pos, Vector2 size, Color color)
        {
            ShapeGraphic g = Rect(name, parent, pos, size).gameObject.AddComponent<ShapeGraphic>();
            g.Kind = kind;
            g.color = color;
            g.raycastTarget = false;
            return g;
        }

        public static Image Img(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
        {
            Image img = Rect(name, parent, pos, size).gameObject.AddComponent<Image>();
            img.color = color;
            img.raycastTarget = false;
            img.preserveAspect = true;
            return img;
        }

        // The font and material come from FontManager, chosen for numbers or text.
        public static TextMeshProUGUI Text(string name, Transform parent, Vector2 pos, Vector2 size,
            float fontSize, TextAlignmentOptions align, bool numeric, TextStyle style)
        {
            RectTransform t = Rect(name, parent, pos, size);
            // The object stays inactive while it is set up, so TextMeshPro does not render with
            // its default font in the meantime.
            t.gameObject.SetActive(false);
            // Configure the text component before enabling it so the first render uses
            // the correct font and material.
            TextMeshProUGUI tmp = t.gameObject.AddComponent<TextMeshProUGUI>();
            TMP_FontAsset font = FontManager.Font(numeric);
            if (font != null) tmp.font = font;
            Material mat = FontManager.Material(numeric, style);
            if (mat != null) tmp.fontSharedMaterial = mat;
            tmp.fontSize = fontSize;
            tmp.alignment = align;
            tmp.color = style.Color;
            // Numbers and text follow separate bold settings.
            tmp.fontStyle = numeric ? (HudConfig.NumbersBold.Value ? FontStyles.Bold : FontStyles.Normal)
                : (HudConfig.TextBold.Value ? FontStyles.Bold : FontStyles.Normal);
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.raycastTarget = false;
            t.gameObject.SetActive(true);
            return tmp;
        }

        // The screen offset is remembered so LocalizeShadows can re-express it in the
        // shadow's own frame.
        public static void AddShadow(Graphic g, Color color, Vector2 offset)
        {
            // Nothing is added when the offset is zero or the colour is fully transparent.
            if (offset.sqrMagnitude <= 0f || color.a <= 0f) return;
            Shadow s = g.gameObject.AddComponent<Shadow>();
            s.effectColor = color;
            s.effectDistance = offset;
            s.useGraphicAlpha = true;
            // This overload records the screen offset for LocalizeShadows. The EffectSpec overload
            // below records nothing, so those shadows fall back to fx.ShadowOffset.
            g.gameObject.AddComponent<ShadowOffset>().Screen = offset;
        }

        public static void AddShadow(Graphic g, EffectSpec fx)
        {
            if (fx == null || !fx.Shadow || fx.ShadowOffset.sqrMagnitude <= 0f) return;
            Shadow s = g.gameObject.AddComponent<Shadow>();
            s.effectColor = fx.ShadowColor;
            s.effectDistance = fx.ShadowOffset;
            s.useGraphicAlpha = true;
        }

        // A Shadow is drawn along the rectangle it is on, after that rectangle's own
        // rotation. On a rotated element that reads as X sweeping across the screen
        // and Y going sideways. Each shadow keeps its screen offset and is
        // re-expressed in its own frame, so the direction you set is the direction
        // you see, whatever the element is rotated to.
        public static void LocalizeShadows(RectTransform root, EffectSpec fx)
        {
            if (fx == null || root == null) return;
            // The offset is taken out of the root's own rotation first, because the shadow
            // distance is read in local axes.
            Vector3 fallback = Quaternion.Inverse(root.localRotation) * (Vector3)fx.ShadowOffset;
            foreach (Shadow s in root.GetComponentsInChildren<Shadow>(true))
            {
                ShadowOffset tag = s.GetComponent<ShadowOffset>();
                Vector3 screen = tag != null
                    ? Quaternion.Inverse(root.localRotation) * (Vector3)tag.Screen
                    : fallback;
                Matrix4x4 toRoot = root.worldToLocalMatrix * s.transform.localToWorldMatrix;
                // The inverse maps the screen direction into the shadow's own frame. For example,
                // a vertical bar turned 90 degrees swaps x and y.
                Vector3 local = toRoot.inverse.MultiplyVector(screen);
                s.effectDistance = new Vector2(local.x, local.y);
            }
        }

        public static Color WithAlpha(Color c, float a)
        {
            c.a = a;
            return c;
        }
    }
}
