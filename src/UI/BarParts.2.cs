using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI
{
    /// <summary>
    /// Shared builder for the parts of the single stat bars (health, stamina, ...):
    /// the icon, the value text and the attach points on the bar's edges.
    /// </summary>
    internal static class BarParts
    {
        // rejected format strings are reported once, never per frame.
        static readonly HashSet<string> _badFormats = new HashSet<string>();

        /// <summary>
        /// Checks a value format ("{0} / {1}"). Nothing here must throw: an invalid one would
        /// abort the HUD tick and take the widget down every frame. Invalid formats fall back
        /// to showing just the current value, warned about once per distinct string.
        /// </summary>
        public static string CheckFormat(string format)
        {
            // A null or empty format shows the current value only, with no warning.
            if (string.IsNullOrEmpty(format)) return "{0}";
            try
            {
                // This is a trial run with two arguments. A format that names {2} or higher, or
                // has unbalanced braces, throws here instead of during the tick.
                string.Format(format, 1, 1);
                return format;
            }
            catch (System.FormatException)
            {
                // The set is static, so each distinct bad string is warned about only once for the
                // life of the process.
                if (_badFormats.Add(format))
                    Plugin.Log.LogWarning("ValHUD: Value: Format \"" + format +
                        "\" is not valid ({0} = current, {1} = max); showing the current value only.");
                return "{0}";
            }
        }

        /// <summary>The value text on its attach anchor, visibility / font / alignment per spec.</summary>
        public static TextMeshProUGUI CreateValue(RectTransform root, BarSpec spec, Vector2 anchor)
        {
            var f = spec.ValueFontSize;
            var align = spec.ValueAlign == TextAlign.Left ? TextAlignmentOptions.MidlineLeft
                      : spec.ValueAlign == TextAlign.Right ? TextAlignmentOptions.MidlineRight
                      : TextAlignmentOptions.Center;
            // The box is 8 font sizes wide and 1.3 tall; font size 20 gives 160 x 26.
            var t = UiUtil.Text("Value", root, Vector2.zero, new Vector2(f * 8f, f * 1.3f),
                f, align, true, spec.Text);
            var rt = t.rectTransform;
            rt.anchorMin = rt.anchorMax = anchor;
            // The pivot follows the alignment, so left-aligned text grows rightwards from the
            // anchor and right-aligned text leftwards.
            rt.pivot = new Vector2(
                spec.ValueAlign == TextAlign.Left ? 0f : spec.ValueAlign == TextAlign.Right ? 1f : 0.5f, 0.5f);
            t.gameObject.SetActive(spec.ShowValue);
            return t;
        }

        /// <summary>
        /// The stat icon (with its glow / outline / shadow) attached at <paramref name="anchor"/>.
        /// A built-in shape is the fallback when no icon file is found.
        /// </summary>
        public static RectTransform CreateIcon(RectTransform root, BarSpec spec, Vector2 anchor,
                                               ShapeKind fallbackIcon)
        {
            var holder = UiUtil.Rect("IconGroup", root, Vector2.zero,
                new Vector2(spec.IconSize, spec.IconSize));
            holder.anchorMin = holder.anchorMax = anchor;
            var sprite = IconLoader.Get(spec.IconFile, true);
            Graphic icon;
            if (sprite != null)
            {
                // Glow and outline sizes are in UI units, so they are turned into fractions of the
                // drawn long side. The floor of 1 keeps that division off zero.
                var drawn = IconGlow.DrawnSize(sprite, spec.IconSize);
                float longSide = Mathf.Max(drawn.x, drawn.y, 1f);
                // glow goes UNDER the icon -- it only appears outside the image's silhouette.
                if (spec.IconGlow && spec.IconGlowColor.a > 0f)
                {
                    // Creation order is draw order: glow, then outline, then the icon itself on
                    // top.
                    var g = IconGlow.For(sprite, spec.IconGlowSize / longSide, spec.IconGlowIntensity);
                    if (g.Sprite != null)
                    {
                        var gimg = UiUtil.Img("IconGlow", holder, Vector2.zero,
                            Vector2.Scale(drawn, g.Scale), spec.IconGlowColor);
                        gimg.sprite = g.Sprite;
                    }
                }
                Image outline = null;
                if (spec.IconOutlineWidth > 0f && spec.IconOutlineColor.a > 0f)
                {
                    var o = IconGlow.Outline(sprite, spec.IconOutlineWidth / longSide);
                    if (o.Sprite != null)
                    {
                        outline = UiUtil.Img("IconOutline", holder, Vector2.zero,
                            Vector2.Scale(drawn, o.Scale), spec.IconOutlineColor);
                        outline.sprite = o.Sprite;
                    }
                }
                var image = UiUtil.Img("Icon", holder, Vector2.zero,
                    new Vector2(spec.IconSize, spec.IconSize), spec.IconColor);
                image.sprite = sprite;
                icon = outline != null ? outline : (Graphic)image;   // the shadow goes on the outline when there is one
            }
            else
            {
                var shape = UiUtil.Shape("Icon", holder, fallbackIcon, Vector2.zero,
                    new Vector2(spec.IconSize, spec.IconSize), spec.IconColor);
                shape.RelativeThickness = 0.35f;
                icon = shape;
            }
            if (spec.IconShadow) UiUtil.AddShadow(icon, spec.IconShadowColor, spec.IconShadowOffset);
            holder.gameObject.SetActive(spec.ShowIcon);
            return holder;
        }

        /// <summary>
        /// Where a bar part attaches, as a local offset from the bar root's pivot -- a point on
        /// its own edge, or its centre.
        /// </summary>
        public static Vector2 AttachPoint(RectTransform root, BarPoint p)
        {
            var s = root.sizeDelta;
            var piv = root.pivot;
            // Worked example: size 200 x 20 with pivot (0.5, 0.5) gives left -100, right 100,
            // bottom -10, top 10.
            float left = -piv.x * s.x;
            float right = (1f - piv.x) * s.x;
            float bottom = -piv.y * s.y;
            float top = (1f - piv.y) * s.y;
            float cx = (left + right) * 0.5f;
            float cy = (bottom + top) * 0.5f;
            switch (p)
            {
                case BarPoint.Left: return new Vector2(left, cy);
                case BarPoint.Right: return new Vector2(right, cy);
                case BarPoint.Top: return new Vector2(cx, top);
                case BarPoint.Bottom: return new Vector2(cx, bottom);
                default: return new Vector2(cx, cy);   // Middle
            }
        }
    }

    /// <summary>
    /// Keeps a "current / max" label fresh while allocating nothing when the shown values
    /// did not change: the text is re-written only on a change.
    /// </summary>
    internal sealed class ValueLabel
    {
        readonly TextMeshProUGUI _text;
        readonly string            _format;
        /// <summary>
        /// The int.MinValue sentinels make the first Set always write the text.
        /// </summary>
        int _lastShown = int.MinValue, _lastMax = int.MinValue;

        public ValueLabel(TextMeshProUGUI text, string format)
        {
            _text   = text;
            _format = BarParts.CheckFormat(format);
        }

        public void Set(float current, float max)
        {
            // Rounding up means a stat still above zero never reads 0; 0.2 shows as 1.
            int shown = Mathf.CeilToInt(current), maxV = Mathf.CeilToInt(max);
            if (shown == _lastShown && maxV == _lastMax) return;
            _lastShown = shown;
            _lastMax   = maxV;
            _text.text = string.Format(_format, shown, maxV);   // one string per actual change
        }
    }

    /// <summary>
    /// Trailing copy of a percentage that holds the old value when the stat DROPPED (a
    /// hit) -- what you were just at -- then eases down to the new value. A rising value
    /// takes over instantly.
    /// </summary>
    internal sealed class TrailFollower
    {
        /// <summary>
        /// Starts at full, so a bar that begins low eases down from 1 after the hold.
        /// </summary>
        public float Value { get; private set; } = 1f;
        private float _hold;

        public float Update(float pct, float dt)
        {
            // Equal or rising values snap and re-arm the 0.4 s hold. A drop from 1 to 0.5 holds
            // for 0.4 s, then takes about 0.83 s more at 0.6 per second.
            if (pct >= Value)
            {
                Value = pct;
                _hold = 0.4f;
            }
            else if ((_hold -= dt) <= 0f)
            {
                Value = Mathf.MoveTowards(Value, pct, dt * 0.6f);
            }
            return Value;
        }
    }

    /// <summary>
    /// Auto-hide for any element: watches whether the element currently has nothing to show
    /// (no damage / a full stat), and after AutoHideDelay fades it out over FadeTime.
    /// In edit mode the element always stays shown.
    /// </summary>
    internal sealed class AutoHider
    {
        readonly CanvasGroup _group;
        readonly BarSpec     _spec;
        readonly bool        _hideWhenEmpty;   // true: hide at 0 (damage); false: hide at full
        private float _idle;
        private bool  _started;
        private float _alpha = 1f;

        public AutoHider(GameObject element, BarSpec spec, bool hideWhenEmpty)
        {
            _group = element.AddComponent<CanvasGroup>();
            _spec = spec;
            _hideWhenEmpty = hideWhenEmpty;
        }

        public void Update(float current, float max, float dt)
        {
            // Edit mode never counts as empty. The max > 0 guard keeps a zero max from reading as
            // full, and 0.01 absorbs float noise.
            bool empty = !EditMode.Active &&
                (_hideWhenEmpty ? current <= 0.01f : max > 0f && current >= max - 0.01f);
            float delay = _spec.AutoHideDelay;
            // On the first update an element that is already empty starts past its delay at alpha
            // 0, so it appears hidden at once instead of fading out after load.
            if (!_started) { _started = true; _idle = empty ? delay : 0f; _alpha = empty ? 0f : 1f; _group.alpha = _alpha; }
            if (empty) _idle += dt;
            else       _idle = 0f;

            float target = (empty && _idle >= delay) ? 0f : 1f;
            float fade = _spec.FadeTime;
            // A fade time at or near zero snaps. Otherwise a full fade from 1 to 0 takes FadeTime
            // seconds.
            float next = fade <= 0.001f ? target : Mathf.MoveTowards(_alpha, target, dt / fade);
            // The group alpha is written only when it actually changes.
            if (!Mathf.Approximately(next, _alpha)) { _alpha = next; _group.alpha = next; }
        }
    }
}
