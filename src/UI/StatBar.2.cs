using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI
{
    // Stat-bar resource view: health, stamina, eitr and adrenaline.
    //
    // The bar is built from layered quads sharing the same two end shapes: an
    // optional glow, an optional outline, a background, a darker "trail" showing
    // the lost amount, the coloured fill, optional divisions and an optional shine.
    // The fill follows the value directly; the trail catches up over time. The
    // whole bar can be flipped end to end, and its value label and icon are placed
    // at their own attach points.
    //
    // Every part lives on one layout rectangle. The rectangle is pivoted at the far
    // end when the bar is reversed.
    internal class StatBar : IResourceView
    {
        private readonly RectTransform _root;
        private readonly RectTransform _body;
        private readonly ShapeGraphic _trail;
        private readonly ShapeGraphic _ticks;
        private readonly TextMeshProUGUI _value;
        private readonly ValueLabel _label;
        private readonly RectTransform _icon;
        private readonly BarSpec _spec;
        private readonly AutoHider _hider;
        private ShapeGraphic _trailG;
        private ShapeGraphic _ticksG;
        private readonly List<ShapeGraphic> _fillers = new List<ShapeGraphic>();
        private readonly TrailFollower _trailValue = new TrailFollower();

        // The last applied length and divisions, so unchanged values are not
        // reapplied every tick.
        private float _length = -1f;
        private float _tickStep = -1f;
        private float _tickMax = -1f;

        public StatBar(RectTransform root, BarSpec spec, ShapeKind fallbackIcon,
            bool hideWhenEmpty = false)
        {
            _root = root;
            _spec = spec;
            if (spec.AutoHide) _hider = new AutoHider(root.gameObject, spec, hideWhenEmpty);
            EffectSpec fx = spec.Fx;

            // The layout rectangle is pivoted at the bar's starting end.
            Vector2 pivot = PivotFor(spec);
            _root.pivot = pivot;

            // The body is drawn from x = 0 inward. The scale flips it to grow back the
            // other way; the anchor stays where it is.
            _body = UiUtil.Rect("Body", root, Vector2.zero, Vector2.zero);
            _body.anchorMin = _body.anchorMax = pivot;
            _body.pivot = new Vector2(0f, 0.5f);
            _body.anchoredPosition = Vector2.zero;
            // A vertical bar is the horizontal bar turned 90 degrees. Length stays on the body's
            // local x, so the edge shapes and the fill do not change.
            _body.localEulerAngles = new Vector3(0f, 0f, spec.Vertical ? 90f : 0f);
            // A negative x scale mirrors every layer, including the edge shapes. The body's anchor
            // and pivot stay as they are, so the bar grows from the far end.
            _body.localScale = new Vector3(spec.Reversed ? -1f : 1f, 1f, 1f);

            BuildBar(fx);
            _trail = _trailG;
            _ticks = _ticksG;

            // The value readout and the icon are positioned by SetLength.
            _value = BarParts.CreateValue(root, spec, pivot);
            _label = new ValueLabel(_value, spec.ValueFormat);
            _icon = BarParts.CreateIcon(root, spec, pivot, fallbackIcon);

            // SetLength has to run after the value label and icon exist, because it positions both
            // of them.
            SetLength(spec.Length);
        }

        // The bar's anchoring point: its starting end, or the far end when reversed.
        // For a horizontal bar the two ends are Left and Right; for a vertical bar
        // they are Bottom and Top.
        public static Vector2 PivotFor(BarSpec s)
        {
            if (s.Vertical)
            {
                return new Vector2(0.5f,
                    (s.Reversed ? BarPoint.Top : BarPoint.Bottom) == BarPoint.Top ? 1f : 0f);
            }
            return new Vector2(
                (s.Reversed ? BarPoint.Right : BarPoint.Left) == BarPoint.Right ? 1f : 0f,
                0.5f);
        }

        // Each layer of the bar is one quad shaped by the same two ends.
        private void BuildBar(EffectSpec fx)
        {
            BarSpec s = _spec;
            Vector2[] left = StartEdge(s.StartShape, s.StartSlant);
            Vector2[] right = FarEdge(s.EndShape, s.EndSlant);
            // The smallest x on the start edge is where the fill begins. For a Forward start with
            // slant a, that is 0, not a.
            float left0 = float.MaxValue;
            foreach (Vector2 p in left) left0 = Mathf.Min(left0, p.x);

            if (fx.Glow)
            {
                ShapeGraphic glow = Bar("Glow", _body, fx.GlowColor, left, right);
                glow.Mode = ShapeMode.Halo;
                // The halo has to clear the outline as well, so its reach is the glow size plus
                // the outline thickness.
                glow.Thickness = fx.GlowSize + s.OutlineThickness;
                glow.Intensity = fx.GlowIntensity;
                _fillers.Add(glow);
            }

            ShapeGraphic outline = null;
            if (s.OutlineThickness > 0f)
            {
                outline = Bar("Outline", _body, s.OutlineColor, left, right);
                outline.Mode = ShapeMode.Outline;
                outline.Thickness = s.OutlineThickness;
                UiUtil.AddShadow(outline, fx);
            }

            ShapeGraphic background = Bar("Background", _body, s.Background, left, right);
            // Only the outermost layer gets the shadow. Otherwise both the outline and the
            // background would cast one.
            if (outline == null) UiUtil.AddShadow(background, fx);

            // The trail is created before the fill so that it is drawn beneath it. Only the lost
            // part behind the fill stays visible.
            _trailG = Bar("Trail", _body, s.TrailColor, left, right);

            ShapeGraphic fill = Bar("Fill", _body, s.Color, left, right);
            fill.Gradient = s.Gradient;
            fill.Color2 = s.ColorEnd;
            _fillers.Add(fill);

            if (s.Divisions)
            {
                _ticksG = Bar("Divisions", _body, s.DivisionColor, left, right);
                _ticksG.Kind = ShapeKind.Ticks;
            }

            // The shine is added last, so it draws over the fill and the divisions.
            if (fx.Shine && fx.ShineStrength > 0f) AddShine(left, right, left0, fx.ShineStrength);
        }

        // Shine: a light band in the upper part of the bar that fades downward, and a
        // dark band on the lower edge. Both are short bands with the same shape as
        // the bar and follow its live value, so the trail stays unlit.
        private void AddShine(Vector2[] left, Vector2[] right, float fillStart, float strength)
        {
            // The shine inset is 14% of the bar thickness, limited to 1 to 8 units. For example, a
            // thickness of 20 gives 2.8.
            float thick = Mathf.Clamp(_spec.Thickness * 0.14f, 1f, 8f);

            // The lit band covers 10% to 46% of the height, measured from the top.
            RectTransform lit = Band("ShineBand", 0.1f, 0.46f);
            ShapeGraphic lighting = Bar("Shine", lit,
                new Color(1f, 1f, 1f, 0.55f * strength),
                ShapeGraphic.SubEdge(left, 0.1f, 0.46f, thick),
                ShapeGraphic.SubEdge(right, 0.1f, 0.46f, thick));
            lighting.Gradient = GradientDirection.Vertical;
            lighting.Color2 = new Color(1f, 1f, 1f, 0.04f * strength);
            lighting.FillStart = fillStart;
            // The lit band stops short of the far end by the same inset, so it does not cross the
            // end shape.
            lighting.RightInset = thick;
            _fillers.Add(lighting);

            RectTransform dark = Band("ShadeBand", 0.66f, 1f);
            // The shade runs from fully transparent at the top of its band to black at 45% of the
            // strength at the bottom.
            ShapeGraphic shading = Bar("Shade", dark,
                new Color(0f, 0f, 0f, 0f),
                ShapeGraphic.SubEdge(left, 0.66f, 1f, 0f),
                ShapeGraphic.SubEdge(right, 0.66f, 1f, 0f));
            shading.Gradient = GradientDirection.Vertical;
            shading.Color2 = new Color(0f, 0f, 0f, 0.45f * strength);
            shading.FillStart = fillStart;
            _fillers.Add(shading);
        }

        // A horizontal band of the bar, from height fraction t0 (top) to t1 (bottom).
        private RectTransform Band(string name, float t0, float t1)
        {
            RectTransform r = UiUtil.Rect(name, _body, Vector2.zero, Vector2.zero);
            // Anchors count y from the bottom, so the top-down fractions are flipped. For example,
            // a band from 0.1 to 0.46 becomes anchors 0.54 to 0.9.
            r.anchorMin = new Vector2(0f, 1f - t1);
            r.anchorMax = new Vector2(1f, 1f - t0);
            r.offsetMin = r.offsetMax = Vector2.zero;
            return r;
        }

        // Edge points: x is the slant offset, y the height fraction.
        private static Vector2[] StartEdge(BarEnd shape, float a)
        {
            switch (shape)
            {
                case BarEnd.Forward:
                    return new[] { new Vector2(a, 0f), new Vector2(0f, 1f) };
                case BarEnd.Backward:
                    return new[] { new Vector2(0f, 0f), new Vector2(a, 1f) };
                case BarEnd.Notch:
                    return new[] { new Vector2(0f, 0f), new Vector2(a, 0.5f), new Vector2(0f, 1f) };
                case BarEnd.Point:
                    return new[] { new Vector2(a, 0f), new Vector2(0f, 0.5f), new Vector2(a, 1f) };
                default:
                    return new[] { new Vector2(0f, 0f), new Vector2(0f, 1f) };
            }
        }

        /// <summary>
        /// The far edge mirrors the start edge for Forward and Backward, so a slanted bar keeps
        /// parallel ends.
        /// </summary>
        private static Vector2[] FarEdge(BarEnd shape, float a)
        {
            switch (shape)
            {
                case BarEnd.Forward:
                    return new[] { new Vector2(0f, 0f), new Vector2(a, 1f) };
                case BarEnd.Backward:
                    return new[] { new Vector2(a, 0f), new Vector2(0f, 1f) };
                case BarEnd.Notch:
                    return new[] { new Vector2(0f, 0f), new Vector2(a, 0.5f), new Vector2(0f, 1f) };
                case BarEnd.Point:
                    return new[] { new Vector2(a, 0f), new Vector2(0f, 0.5f), new Vector2(a, 1f) };
                default:
                    return new[] { new Vector2(0f, 0f), new Vector2(0f, 1f) };
            }
        }

        private static ShapeGraphic Bar(string name, RectTransform parent, Color c,
            Vector2[] left, Vector2[] right)
        {
            ShapeGraphic g = UiUtil.Shape(name, parent, ShapeKind.Bar, Vector2.zero, Vector2.zero, c);
            g.SetLeftEdge(left);
            g.SetRightEdge(right);
            UiUtil.Stretch(g.rectTransform);
            return g;
        }

        private void SetLength(float len)
        {
            // The length is at least 10. The early return skips the resize and the repositioning
            // when the length has not changed.
            len = Mathf.Max(len, 10f);
            if (Mathf.Approximately(len, _length)) return;
            _length = len;
            float th = _spec.Thickness;
            _body.sizeDelta = new Vector2(len, th);
            // The root keeps its size in screen axes. A vertical bar's root is th wide and len
            // tall, while the body stays len by th before its rotation.
            _root.sizeDelta = _spec.Vertical ? new Vector2(th, len) : new Vector2(len, th);
            _value.rectTransform.anchoredPosition =
                BarParts.AttachPoint(_root, _spec.ValueAttach) + new Vector2(_spec.ValueX, _spec.ValueY);
            _icon.anchoredPosition =
                BarParts.AttachPoint(_root, _spec.IconAttach) + new Vector2(_spec.IconX, _spec.IconY);
        }

        public void UpdateValue(float current, float max, float dt)
        {
            if (_spec.ScaleLengthWithMax)
            {
                // The bar grows with max up to ScaleFullAt, then stays at full length. For
                // example, with Length 200 and ScaleFullAt 300, a max of 150 gives 100.
                SetLength(_spec.Length * Mathf.Clamp01(Mathf.Max(max, 1f) / Mathf.Max(_spec.ScaleFullAt, 1f)));
            }
            // A max of zero or less shows an empty bar, which avoids a division by zero.
            float target = max > 0f ? Mathf.Clamp01(current / max) : 0f;
            // The glow, fill and shine show the value directly; the trail catches up.
            foreach (ShapeGraphic f in _fillers) f.Fill = target;
            float shown = _trailValue.Update(target, dt);
            if (_trail != null) _trail.Fill = shown;
            UpdateDivisions(max);
            if (_hider != null) _hider.Update(current, max, dt);
            _label.Set(current, max);
        }

        private void UpdateDivisions(float max)
        {
            // Division positions are rebuilt only when the step changes, or when max moves by 0.5
            // or more.
            if (_ticks == null || max <= 0f) return;
            float step = _spec.DivisionRule.StepFor(max);
            if (Mathf.Approximately(step, _tickStep) && Mathf.Abs(max - _tickMax) < 0.5f) return;
            _tickStep = step;
            _tickMax = max;
            List<float> positions = new List<float>();
            // A tick at or just below max is skipped, since it would sit on the end. The count is
            // capped at 200 so a tiny step cannot make a huge list.
            for (float v = step; v < max - 0.01f && positions.Count < 200; v += step)
            {
                // Positions are fractions of max. For example, a step of 25 with a max of 100
                // gives 0.25, 0.5 and 0.75.
                positions.Add(v / max);
            }
            _ticks.SetTicks(positions.ToArray(), _spec.DivisionWidth);
        }
    }
}
