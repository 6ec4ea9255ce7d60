using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI;

/// <summary>
/// Pieces shared by every bar: the "355 / 355" text, the stat icon, the trailing-edge
/// afterimage, the fade-out, and the anchor points a bar and a shield label attach to.
/// <para/>
/// The classes below cache each part so <c>Update</c> can stay cheap.
/// </summary>
internal static class BarParts
{
    /// <summary>Formats seen - one warning per distinct bad one, not once per frame.</summary>
    private static readonly HashSet<string> _badFormats = new();

    // -- shared ------------------------------------------------------------------------

    /// <summary>The colour with its alpha replaced.</summary>
    public static Color WithAlpha(Color c, float alpha)
    {
        c.a = Mathf.Clamp01(alpha);
        return c;
    }

    /// <summary>The colour with its own alpha multiplied by an opacity - for ordinary colours.</summary>
    public static Color WithOpacity(Color c, float opacity)
    {
        c.a *= Mathf.Clamp01(opacity);
        return c;
    }

    /// <summary>A format string can have the wrong placeholders in it; then every frame throws.</summary>
    public static string CheckFormat(string format)
    {
        // A missing format falls back to showing the current value alone.
        if (string.IsNullOrEmpty(format))
        {
            return "{0}";
        }

        try
        {
            // This is a trial run with both placeholders filled. A format asking for {2}, or one
            // with an unbalanced brace, throws here once instead of on every redraw.
            string.Format(format, 1, 1);
            return format;
        }
        catch (FormatException)
        {
            // Add returns false for a format already reported, so each bad string is logged once
            // however many labels use it.
            if (_badFormats.Add(format))
            {
                Plugin.Log.LogWarning($"ValHUD: Value: Format \"{format}\" is not valid "
                    + "({0} = current, {1} = max); showing the current value only.");
            }
            return "{0}";
        }
    }

    public static TextMeshProUGUI CreateValue(RectTransform root, BarSpec spec, Vector2 anchor)
    {
        float size = spec.ValueFontSize;
        TextAlignmentOptions horizontal = spec.ValueAlign switch
        {
            TextAlign.Left => TextAlignmentOptions.MidlineLeft,
            TextAlign.Right => TextAlignmentOptions.MidlineRight,
            _ => TextAlignmentOptions.Midline,
        };
        // The box is sized from the font: 8 font-sizes wide and 1.3 tall, so 160 x 26 at size 20.
        var text = UiUtil.Text("Value", root, Vector2.zero,
            new Vector2(size * 8f, size * 1.3f), size, horizontal,
            true, spec.Text);

        RectTransform rect = text.rectTransform;
        rect.anchorMin = rect.anchorMax = anchor;
        // The pivot sits on the aligned side, so the text grows away from the anchor. Left-aligned
        // text starts at the anchor and extends right.
        rect.pivot = new Vector2(
            spec.ValueAlign switch
            {
                TextAlign.Left => 0f,
                TextAlign.Right => 1f,
                _ => 0.5f,
            },
            0.5f);
        // The text is always built; ShowValue only decides whether it is active.
        text.gameObject.SetActive(spec.ShowValue);
        return text;
    }

    public static RectTransform CreateIcon(RectTransform root, BarSpec spec, Vector2 anchor,
        ShapeKind fallbackIcon)
    {
        return CreateIcon(root, spec.IconLook, anchor, fallbackIcon, "IconGroup");
    }

    /// <summary>
    /// The bar's stat icon, or - when the file is missing - the fallback star/pin/drop.
    /// The glow and the outline are drawn as images of their own BEHIND the icon: a glow
    /// on an Outline effect would only ever trace the silhouette, and half of the glow
    /// would be cut off at the icon's edge.
    /// </summary>
    public static RectTransform CreateIcon(RectTransform root, IconLook spec, Vector2 anchor,
        ShapeKind fallbackIcon, string name)
    {
        var group = UiUtil.Rect(name, root, Vector2.zero, new Vector2(spec.Size, spec.Size));
        group.anchorMin = group.anchorMax = anchor;

        Sprite sprite = IconLoader.Get(spec.File, true);
        Graphic shadowSource;
        if (sprite != null)
        {
            // A non-square icon keeps its shape inside the slot, and the glow around
            // it matches that shape rather than filling in a square.
            Vector2 drawn = IconGlow.DrawnSize(sprite, spec.Size);
            // The floor of 1 keeps the divisions below from dividing by zero when the drawn size
            // is zero.
            float longSide = Mathf.Max(drawn.x, drawn.y, 1f);

            if (spec.Glow && spec.GlowColor.a > 0f)
            {
                // The glow width is passed as a fraction of the drawn long side: GlowSize 8 on a
                // 32-wide icon is 0.25.
                IconGlow.Result halo = IconGlow.For(sprite, spec.GlowSize / longSide,
                    spec.GlowIntensity);
                if (halo.Sprite != null)
                {
                    // Created first, so it is the first sibling and draws underneath the outline
                    // and the icon.
                    var glow = UiUtil.Img("IconGlow", group, Vector2.zero,
                        Vector2.Scale(drawn, halo.Scale), spec.GlowColor);
                    glow.sprite = halo.Sprite;
                }
            }

            Image outlineImage = null;
            if (spec.OutlineWidth > 0f && spec.OutlineColor.a > 0f)
            {
                IconGlow.Result edge = IconGlow.Outline(sprite, spec.OutlineWidth / longSide);
                if (edge.Sprite != null)
                {
                    outlineImage = UiUtil.Img("IconOutline", group, Vector2.zero,
                        Vector2.Scale(drawn, edge.Scale), spec.OutlineColor);
                    outlineImage.sprite = edge.Sprite;
                }
            }

            // Added last among the images, so it draws on top of its glow and outline.
            var image = UiUtil.Img("Icon", group, Vector2.zero,
                new Vector2(spec.Size, spec.Size), spec.Color);
            image.sprite = sprite;
            // With an outline, the shadow follows the outline's larger silhouette rather than the
            // icon's.
            shadowSource = outlineImage != null ? outlineImage : image;
        }
        else
        {
            var shape = UiUtil.Shape("Icon", group, fallbackIcon, Vector2.zero,
                new Vector2(spec.Size, spec.Size), spec.Color);
            shape.RelativeThickness = 0.35f;
            shadowSource = shape;
        }

        if (spec.Shadow)
        {
            UiUtil.AddShadow(shadowSource, spec.ShadowColor, spec.ShadowOffset);
        }

        // The group is built even when hidden; Show only sets whether it is active.
        group.gameObject.SetActive(spec.Show);
        return group;
    }

    /// <summary>
    /// A point on the bar's own rect: its centre, or the middle of one of its edges.
    /// In the widget's local space, measured from its pivot.
    /// </summary>
    public static Vector2 AttachPoint(RectTransform root, BarPoint p)
    {
        // Everything is measured from the pivot. A 200 x 20 bar with pivot (0.5, 0.5) spans
        // -100..100 across, so Right is (100, 0); with pivot (0, 0), Right is (200, 10).
        Vector2 size = root.sizeDelta;
        Vector2 pivot = root.pivot;
        float left = -pivot.x * size.x;
        float right = (1f - pivot.x) * size.x;
        float bottom = -pivot.y * size.y;
        float top = (1f - pivot.y) * size.y;
        float midX = (left + right) * 0.5f;
        float midY = (bottom + top) * 0.5f;
        return p switch
        {
            BarPoint.Left => new Vector2(left, midY),
            BarPoint.Right => new Vector2(right, midY),
            BarPoint.Top => new Vector2(midX, top),
            BarPoint.Bottom => new Vector2(midX, bottom),
            _ => new Vector2(midX, midY),
        };
    }
}

/// <summary>
/// A shield's own number, shown beside the bar - or over the ring of an orb - instead of (or as
/// well as) the one in the centre of the ring. Each value gets a `{0}/{1}`-style format, so
/// "Shield 30/250" and a bare "250" are both one option away.
/// </summary>
internal sealed class ShieldLabel
{
    private readonly RectTransform _root, _group;
    private readonly ShieldLabelSpec _spec;
    private readonly BarPoint _side;
    private readonly float _gap;
    private readonly ValueLabel _label;
    private bool _shown = true;

    public ShieldLabel(RectTransform root, ShieldLabelSpec spec, BarPoint side, float gap)
    {
        _root = root;
        _spec = spec;
        _side = side;
        _gap = gap;
        _group = UiUtil.Rect("ShieldValue", root, Vector2.zero, Vector2.zero);
        // Anchoring both corners at the root's pivot makes anchoredPosition measured from that
        // pivot, the same frame AttachPoint returns.
        _group.anchorMin = _group.anchorMax = root.pivot;
        // The pivot is the side facing the bar, so the group grows away from it. On the Left side,
        // the group's right edge sits on the attach point.
        _group.pivot = PivotFor(side);

        var row = _group.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.childAlignment = TextAnchor.MiddleCenter;
        row.spacing = spec.Spacing;
        // The row sizes its children and the fitter sizes the group to them, so the group always
        // wraps the icon plus the text.
        row.childControlWidth = row.childControlHeight = true;
        row.childForceExpandWidth = row.childForceExpandHeight = false;
        var fitter = _group.gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        if (spec.Icon.Show)
        {
            var icon = BarParts.CreateIcon(_group, spec.Icon, new Vector2(0.5f, 0.5f),
                ShapeKind.Diamond, "ShieldIcon");
            // The row controls child sizes, so the icon's preferred size is what keeps it at its
            // configured size.
            var le = icon.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = le.preferredHeight = spec.Icon.Size;
        }
        if (spec.ShowText)
        {
            float size = spec.FontSize;
            var text = UiUtil.Text("ShieldText", _group, Vector2.zero,
                new Vector2(size * 6f, size * 1.3f), size, TextAlignmentOptions.Midline,
                true, spec.Text);
            _label = new ValueLabel(text, spec.Format);
        }
        Place();
        // _shown starts true, so this call really deactivates the group. It stays hidden until an
        // Update with max above zero.
        Show(false);
    }

    /// <summary>Where the group sits right now - the bar's side, pushed out and offset.</summary>
    public void Place()
    {
        // Center has no outward direction, so the gap has no effect there and only the X/Y offset
        // applies.
        _group.anchoredPosition = BarParts.AttachPoint(_root, _side) + Outward(_side) * _gap
            + new Vector2(_spec.X, _spec.Y);
    }

    /// <param name="current">The visible amount - the displayed fraction times <paramref name="max"/>.</param>
    public void Update(float current, float max)
    {
        // A pool with no capacity hides the label instead of showing 0/0.
        bool visible = max > 0f;
        Show(visible);
        if (visible)
        {
            // _label is null when the text is turned off; the icon alone still shows.
            _label?.Set(current, max);
        }
    }

    private void Show(bool on)
    {
        // SetActive is skipped when nothing changed, so calling this every frame costs nothing.
        if (on == _shown)
        {
            return;
        }
        _shown = on;
        _group.gameObject.SetActive(on);
    }

    /// <summary>Where a shield's label goes on a bar: the bar's own side by default.</summary>
    public static BarPoint BarSide(ShieldLabelAttach a, BarSpec s)
    {
        if (a != ShieldLabelAttach.Auto)
        {
            return ToPoint(a);
        }
        // Auto picks the top or right end, or the opposite end when Reversed is set.
        if (s.Vertical)
        {
            return s.Reversed ? BarPoint.Bottom : BarPoint.Top;
        }
        return s.Reversed ? BarPoint.Left : BarPoint.Right;
    }

    /// <summary>Where a shield's label goes on an orb: the top of the ring by default.</summary>
    public static BarPoint OrbSide(ShieldLabelAttach a)
    {
        return a == ShieldLabelAttach.Auto ? BarPoint.Top : ToPoint(a);
    }

    private static BarPoint ToPoint(ShieldLabelAttach a) => a switch
    {
        ShieldLabelAttach.Left => BarPoint.Left,
        ShieldLabelAttach.Right => BarPoint.Right,
        ShieldLabelAttach.Bottom => BarPoint.Bottom,
        ShieldLabelAttach.Center => BarPoint.Center,
        _ => BarPoint.Top,
    };

    private static Vector2 Outward(BarPoint p) => p switch
    {
        BarPoint.Left => Vector2.left,
        BarPoint.Right => Vector2.right,
        BarPoint.Top => Vector2.up,
        BarPoint.Bottom => Vector2.down,
        _ => Vector2.zero,
    };

    private static Vector2 PivotFor(BarPoint p) => p switch
    {
        BarPoint.Left => new Vector2(1f, 0.5f),
        BarPoint.Right => new Vector2(0f, 0.5f),
        BarPoint.Top => new Vector2(0.5f, 0f),
        BarPoint.Bottom => new Vector2(0.5f, 1f),
        _ => new Vector2(0.5f, 0.5f),
    };
}

/// <summary>
/// One "current / max" text. Formats and string.Format are the per-frame allocations this
/// is trying not to do, so the text is only rebuilt when a value it shows actually changes.
/// </summary>
internal sealed class ValueLabel
{
    private readonly TextMeshProUGUI _text;
    private readonly string _format;
    /// <summary>
    /// The starting point is int.MinValue, so the first Set writes the text.
    /// </summary>
    private int _lastShown = int.MinValue, _lastMax = int.MinValue;

    public ValueLabel(TextMeshProUGUI text, string format)
    {
        _text = text;
        _format = BarParts.CheckFormat(format);
    }

    public void Set(float current, float max)
    {
        // Rounding up shows 354.2 as 355, and a sliver above zero as 1 rather than 0.
        int shown = Mathf.CeilToInt(current);
        int total = Mathf.CeilToInt(max);
        // Comparing the rounded integers means changes within the same whole number allocate
        // nothing.
        if (shown == _lastShown && total == _lastMax)
        {
            return;
        }
        _lastShown = shown;
        _lastMax = total;
        _text.text = string.Format(_format, shown, total);
    }
}

/// <summary>
/// The trailing afterimage's value. A heal lifts it to the new fraction at once; after
/// damage it holds for a moment, then closes the gap at a fixed 0.6 fractions/s.
/// </summary>
internal sealed class TrailFollower
{
    /// <summary>The afterimage's current fill fraction.</summary>
    public float Value { get; private set; } = 1f;

    private float _hold;

    /// <summary>
    /// Clearing the hold means a later drop starts closing at once.
    /// </summary>
    public void Snap(float pct)
    {
        Value = pct;
        _hold = 0f;
    }

    /// <summary>Advance by <paramref name="dt"/> towards the current fraction.</summary>
    public float Update(float pct, float dt)
    {
        if (pct >= Value)
        {
            // A heal: the trail rises with the bar and then holds for a moment.
            Value = pct;
            // The hold is re-armed on every update where the bar is at or above the trail, so the
            // next hit always waits the full 0.4 s.
            _hold = 0.4f;
        }
        else if ((_hold -= dt) <= 0f)
        {
            // At 0.6 per second, a drop from 1.0 to 0.4 waits 0.4 s, then takes 1 s to catch up.
            Value = Mathf.MoveTowards(Value, pct, dt * 0.6f);
        }
        return Value;
    }
}

/// <summary>
/// Fade the widget out once it has been "idle" for its delay: topped up for a bar with
/// "Hide when full", emptied for a shield pool with "Hide when depleted". Edit mode keeps
/// it visible so it can still be placed. One CanvasGroup - never a load of colour writes.
/// </summary>
internal sealed class AutoHider
{
    private readonly CanvasGroup _group;
    private readonly BarSpec _spec;
    private readonly bool _hideWhenEmpty;
    private float _idle;
    private bool _started;
    private float _alpha = 1f;

    public AutoHider(GameObject element, BarSpec spec, bool hideWhenEmpty)
    {
        _group = element.AddComponent<CanvasGroup>();
        _spec = spec;
        _hideWhenEmpty = hideWhenEmpty;
    }

    /// <summary>
    /// The 0.01 tolerance makes 354.995 of 355 count as full. A bar needs max above zero to count
    /// as full at all, and edit mode is never idle.
    /// </summary>
    public void Update(float current, float max, float dt)
    {
        // "Is there anything to rest on": a full bar, or a shield with none left.
        bool idle = !EditMode.Active && (_hideWhenEmpty ? current <= 0.01f : max > 0f && current >= max - 0.01f);

        // The first update takes the state at face value: an idle widget starts hidden
        // with its delay already counted down, an active one starts fully visible.
        float delay = _spec.AutoHideDelay;
        if (!_started)
        {
            _started = true;
            _idle = idle ? delay : 0f;
            _alpha = idle ? 0f : 1f;
            _group.alpha = _alpha;
        }

        // The timer counts up only while idle. The first update already seeded it with the delay,
        // so an idle start hides at once.
        _idle = idle ? _idle + dt : 0f;

        // Any update that is not idle resets the timer, so the widget fades back in at
        // once and the delay counts down again from the start.
        float target = idle && _idle >= delay ? 0f : 1f;
        float time = _spec.FadeTime;
        // dt / time moves alpha from 1 to 0 in exactly FadeTime seconds. A FadeTime of 0.001 or
        // less jumps straight to the target.
        float alpha = time <= 0.001f ? target : Mathf.MoveTowards(_alpha, target, dt / time);
        // The CanvasGroup is written only when alpha moves, so a settled widget writes nothing.
        if (!Mathf.Approximately(alpha, _alpha))
        {
            _alpha = alpha;
            _group.alpha = alpha;
        }
    }
}
