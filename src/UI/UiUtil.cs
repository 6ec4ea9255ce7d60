using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI;

internal static class UiUtil
{
    public static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        // Passing false keeps the given local values instead of preserving world position.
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

    public static ShapeGraphic Shape(string name, Transform parent, ShapeKind kind, Vector2 pos, Vector2 size, Color color)
    {
        var g = Rect(name, parent, pos, size).gameObject.AddComponent<ShapeGraphic>();
        g.Kind = kind;
        g.color = color;
        // The shape is not a raycast target, so it does not catch pointer events.
        g.raycastTarget = false;
        return g;
    }

    public static Image Img(string name, Transform parent, Vector2 pos, Vector2 size, Color color)
    {
        var i = Rect(name, parent, pos, size).gameObject.AddComponent<Image>();
        i.color = color;
        i.raycastTarget = false;
        i.preserveAspect = true;
        return i;
    }

    /// <param name="style"> the text's effects: an outline sampled from the glyphs, or one drawn as a stroke.</param>
    public static TextMeshProUGUI Text(string name, Transform parent, Vector2 pos, Vector2 size,
        float fontSize, TextAlignmentOptions align, bool numeric, TextStyle style)
    {
        var host = Rect(name, parent, pos, size);
        // Off while the font is assigned - with no active TMP_FontAsset the default inspector font is
        // built, and its atlas comes out empty.
        host.gameObject.SetActive(false);

        var t = host.gameObject.AddComponent<TextMeshProUGUI>();

        var font = FontManager.Font(numeric);
        // A null font or material leaves TMP's own default in place.
        if (font != null) t.font = font;
        var material = FontManager.Material(numeric, style);
        if (material != null) t.fontSharedMaterial = material;

        t.fontSize = fontSize;
        t.alignment = align;
        t.color = style.Color;
        // Bold comes from the renderer: numbersBold is the numbers' own toggle; the rest follow boldText.
        t.fontStyle = (numeric ? HudConfig.NumbersBold : HudConfig.TextBold).Value
            ? FontStyles.Bold : FontStyles.Normal;
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.overflowMode = TextOverflowModes.Overflow;
        t.raycastTarget = false;

        // Only once the component is configured does the text generate, and its mesh must be built in
        // the field's local space.
        host.gameObject.SetActive(true);
        return t;
    }

    /// <summary>Adds a shadow layer, keeping its distance in screen pixels for the runtime editor.</summary>
    public static void AddShadow(Graphic g, Color color, Vector2 offset)
    {
        // A zero offset or a fully clear colour adds nothing.
        if (offset.sqrMagnitude <= 0f || color.a <= 0f) return;
        var s = g.gameObject.AddComponent<Shadow>();
        s.effectColor = color;
        s.effectDistance = offset;
        s.useGraphicAlpha = true;
        // Only this overload records a ShadowOffset. LocalizeShadows falls back to fx.ShadowOffset
        // for shadows without one.
        g.gameObject.AddComponent<ShadowOffset>().Screen = offset;
    }

    /// <summary>
    /// Adds a shadow layer from the effect settings, if they enable one.
    /// </summary>
    public static void AddShadow(Graphic g, EffectSpec fx)
    {
        if (fx == null || !fx.Shadow || fx.ShadowOffset.sqrMagnitude <= 0f) return;
        var s = g.gameObject.AddComponent<Shadow>();
        s.effectColor = fx.ShadowColor;
        s.effectDistance = fx.ShadowOffset;
        s.useGraphicAlpha = true;
    }

    /// <summary>Ties each layer's shadow to the root's rotation and flips.</summary>
    public static void LocalizeShadows(RectTransform root, EffectSpec fx)
    {
        if (fx == null || root == null) return;
        // Undoing the root's rotation keeps the shadow's direction fixed on screen.
        var invRot = Quaternion.Inverse(root.localRotation);
        Vector3 screen = invRot * (Vector3)fx.ShadowOffset;
        // Passing true includes inactive layers, so hidden ones are corrected too.
        foreach (var s in root.GetComponentsInChildren<Shadow>(true))
        {
            var own = s.GetComponent<ShadowOffset>();
            Vector3 offset = own != null ? invRot * (Vector3)own.Screen : screen;
            // Project the distance onto the layer's own axes, so a flipped root still lands the direction.
            var l2r = root.worldToLocalMatrix * s.transform.localToWorldMatrix;
            Vector3 local = l2r.inverse.MultiplyVector(offset);
            s.effectDistance = new Vector2(local.x, local.y);
        }
    }

    /// <summary>
    /// Color is a struct, so the caller's value is untouched.
    /// </summary>
    public static Color WithAlpha(this Color c, float a) { c.a = a; return c; }
}
