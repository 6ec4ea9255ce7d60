using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ValHUD.UI;

// The resource bar. Its shape, slant and optional icon are configurable, so the layout is built from the
// spec rather than fixed.
internal class StatBar : IResourceView
{
    private readonly RectTransform _root;   // the whole unit: bar + text labels + icon
    private readonly RectTransform _body;
    private readonly ShapeGraphic _trail;
    private readonly ShapeGraphic _ticks;                                       // may be null
    private bool _shieldStarted;
    private readonly TrailFollower _shieldTrailValue = new();
    private ShapeGraphic _endLayer;
    private ShapeGraphic _endEdge;
    private ShapeGraphic _endFlash;
    private EnduranceFx _endFx;
    private readonly List<ShapeGraphic> _fillers = new();   // glow and fill - everything that tracks Fill

    private readonly TextMeshProUGUI _value;                                    // the value readout
    private readonly ValueLabel _label;
    private readonly RectTransform _icon;                                     // built even when hidden
    private readonly ShieldLabel _shieldLabel;

    private readonly TrailFollower _trailValue = new();
    private readonly BarSpec _spec;
    private readonly AutoHider _hider;
    /// <summary>
    /// Minus one never matches a real length, which SetLength floors at 10, so the first call
    /// always lays the bar out.
    /// </summary>
    private float _length = -1f;
    /// <summary>
    /// These negative values make the first UpdateDivisions with a positive max always build the
    /// marks.
    /// </summary>
    private float _tickStep = -1f;
    private float _tickMax = -1f;
    // Cached layer state - UpdateEndurance runs every frame, so each visual applies only on change.
    private float _endStartAlpha = -1f;
    private float _endAlpha = -1f;
    private float _endEdgeAlpha = -1f;
    private float _endFlashAlpha = -1f;
    private float _endPct = -1f;
    private float _endLen = -1f;
    private float _endRamp = -1f;
    /// <summary>
    /// Hands the value readout over to an external label.
    /// </summary>
    public bool ExternalValueText;

    public TextMeshProUGUI ValueText => _value;
    public RectTransform Icon => _icon;

    /// <summary>
    /// Order matters here. BuildBar fills the holders before the readonly fields copy them, and
    /// SetLength runs last because it positions the value and icon.
    /// </summary>
    public StatBar(RectTransform root, BarSpec spec, ShapeKind fallbackIcon, bool hideWhenEmpty = false)
    {
        _root = root;
        _spec = spec;
        if (spec.AutoHide)
            _hider = new AutoHider(root.gameObject, spec, hideWhenEmpty);

        var fx = spec.Fx;
        var pivot = PivotFor(spec);
        _root.pivot = pivot;

        _body = UiUtil.Rect("Body", root, Vector2.zero, Vector2.zero);
        _body.anchorMin = _body.anchorMax = pivot;
        _body.pivot = new Vector2(0, 0.5f);
        _body.anchoredPosition = Vector2.zero;
        // A vertical bar is the horizontal body turned a quarter turn. Reversed mirrors x, so with
        // the pivot on the body's left end the bar grows the other way.
        _body.localEulerAngles = new Vector3(0, 0, spec.Vertical ? 90 : 0);
        _body.localScale = new Vector3(spec.Reversed ? -1 : 1, 1, 1);

        BuildBar(fx);
        _trail = _trailG;
        _ticks = _ticksG;
        _value = BarParts.CreateValue(root, spec, pivot);
        _label = new ValueLabel(_value, spec.ValueFormatShown);
        _icon = BarParts.CreateIcon(root, spec, pivot, fallbackIcon);
        if (spec.ShieldLabel != null && spec.ShieldLabel.Any)
            _shieldLabel = new ShieldLabel(root, spec.ShieldLabel,
                ShieldLabel.BarSide(spec.ShieldLabel.Attach, spec), 6f + spec.OutlineThickness);

        SetLength(spec.Length);
    }

    // The pivot sits on the body's own low end, so the value anchors there and the bar grows away from it.
    // Vertical bars read bottom-up, so their low end is the one toward the bottom.
    public static Vector2 PivotFor(BarSpec s) => s.Vertical
        ? new Vector2(0.5f, s.Reversed ? 1f : 0f)
        : new Vector2(s.Reversed ? 1f : 0f, 0.5f);

    // Holders for the effect graphics, picked by BuildBar instead of returned.
    private ShapeGraphic _trailG, _ticksG, _shield, _shieldTrail;

    private void BuildBar(EffectSpec fx)
    {
        var s = _spec;
        var left = StartEdge(s.StartShape, s.StartSlant);
        var right = FarEdge(s.EndShape, s.EndSlant);

        // This is the lowest x on the start edge, e.g. 0 for a Forward start with slant 6. Layers
        // on a band take it as FillStart.
        float partFillStart = float.MaxValue;
        foreach (var p in left) partFillStart = Mathf.Min(partFillStart, p.x);
        // Layers are created back to front, and in Unity UI later siblings draw on top. So the
        // glow sits under everything and the shine over everything.
        if (fx.Glow)
        {
            var glow = Bar("Glow", _body, fx.GlowColor, left, right);
            glow.Mode = ShapeMode.Halo;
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
            // the drop shadow rides the outermost visible layer
            UiUtil.AddShadow(outline, fx);
        }
        var background = Bar("Background", _body, s.Background, left, right);
        // Without an outline the background is the outermost layer, so exactly one layer casts the
        // shadow.
        if (outline == null) UiUtil.AddShadow(background, fx);

        _trailG = Bar("Trail", _body, s.TrailColor, left, right);

        var fill = Bar("Fill", _body, s.Color, left, right);
        fill.Gradient = s.Gradient;
        fill.Color2 = s.ColorEnd;
        _fillers.Add(fill);

        if (s.EnduranceShow) AddEndurance(left, right);
        if (s.ShieldShow) AddShield(left, right, partFillStart);

        if (s.Divisions)
        {
            _ticksG = Bar("Divisions", _body, s.DivisionColor, left, right);
            _ticksG.Kind = ShapeKind.Ticks;
        }

        if (fx.Shine && fx.ShineStrength > 0f) AddShine(left, right, partFillStart, fx.ShineStrength);
    }

    // ShieldHeight sets how much of the bar the shield takes: < 1 moves it onto its own band.
    private void AddShield(Vector2[] left, Vector2[] right, float fillStart)
    {
        // A height below 0.1 is raised to 0.1. With h = 0.4 the band spans t 0.6..1, which is the
        // lower 40% of the body.
        float h = Mathf.Clamp(_spec.ShieldHeight, 0.1f, 1f);
        var parent = _body;
        var l = left;
        var r = right;
        // The 0.999 margin lets a height at or near 1 stay on the full body.
        bool banded = h < 0.999f;
        if (banded)
        {
            parent = Band("ShieldBand", 1f - h, 1f);
            l = ShapeGraphic.SubEdge(left, 1f - h, 1f);
            r = ShapeGraphic.SubEdge(right, 1f - h, 1f);
        }

        var trail = Bar("ShieldTrail", parent, BarParts.WithOpacity(_spec.TrailColor, _spec.ShieldOpacity), l, r);
        if (banded) trail.FillStart = fillStart;

        var shield = Bar("Shield", parent, BarParts.WithAlpha(_spec.ShieldStartColor, _spec.ShieldStartOpacity), l, r);
        shield.Gradient = GradientDirection.Horizontal;
        shield.Color2 = BarParts.WithAlpha(_spec.ShieldColor, _spec.ShieldOpacity);
        shield.GradientFollowsFill = true;
        shield.GradientRamp = _spec.ShieldGradientLength;
        if (banded) shield.FillStart = fillStart;

        // Trail and shield share one front shape so their leading edges line up.
        Front(trail, _spec.ShieldFrontShape, _spec.ShieldFrontSlant);
        Front(shield, _spec.ShieldFrontShape, _spec.ShieldFrontSlant);
        _shield = shield;
        _shieldTrail = trail;
    }

    // One factor drives the three aids - the build-up glow layer, its leading edge and the flash - so
    // they fade in and out together.
    //
    // Parked at Fill 0 while off - with nothing yet to show, the edge and flash would otherwise render at
    // their previous level.
    private void AddEndurance(Vector2[] left, Vector2[] right)
    {
        var col = _spec.EnduranceColor;
        // Zero alpha keeps each layer invisible until UpdateEndurance sets its alphas.
        var clear = new Color(col.r, col.g, col.b, 0f);
        _endFx = new EnduranceFx(_spec);
        _endLayer = Bar("Endurance", _body, clear, left, right);
        _endLayer.Gradient = GradientDirection.Horizontal;
        _endLayer.Color2 = clear;
        _endLayer.GradientFollowsFill = true;
        _endLayer.GradientRamp = _spec.EnduranceGradientLength;
        if (_spec.EnduranceEdge)
            _endEdge = Bar("EnduranceEdge", _body, clear, left, right);
        if (_spec.EnduranceFlash)
            _endFlash = Bar("EnduranceFlash", _body, new Color(1f, 0.9f, 0.7f, 0f), left, right);
        Front(_endLayer, _spec.EnduranceFrontShape, _spec.EnduranceFrontSlant);
        Front(_endEdge, _spec.EnduranceFrontShape, _spec.EnduranceFrontSlant);
        Front(_endFlash, _spec.EnduranceFrontShape, _spec.EnduranceFrontSlant);
        _endLayer.Fill = 0f;
        if (_endEdge != null) _endEdge.Fill = 0f;
        if (_endFlash != null) _endFlash.Fill = 0f;
        SetEnduranceActive(false);
    }

    private void SetEnduranceActive(bool on)
    {
        // This runs every frame, so SetActive is called only when the state differs.
        if (_endLayer.gameObject.activeSelf != on) _endLayer.gameObject.SetActive(on);
        if (_endEdge != null && _endEdge.gameObject.activeSelf != on) _endEdge.gameObject.SetActive(on);
        if (_endFlash != null && _endFlash.gameObject.activeSelf != on) _endFlash.gameObject.SetActive(on);
    }

    /// <summary>
    /// Fills the endurance layer behind the current fill and drives the edge and flash layers when endurance takes over.
    /// </summary>
    /// <param name="threshold">Fill fraction at which endurance begins.</param>
    /// <param name="current">Current value.</param>
    /// <param name="max">Maximum value.</param>
    /// <param name="active">Authoritative active state if known, otherwise the threshold is used.</param>
    public void UpdateEndurance(float threshold, float current, float max, bool? active)
    {
        // Nothing was built when EnduranceShow is off, and _endFx is then null too.
        if (_endLayer == null) return;
        _endFx.Update(threshold, current, max, active);
        SetEnduranceActive(_endFx.Visible);
        if (!_endFx.Visible) return;

        float pct = _endFx.Pct;
        // This is the same 10 px floor as SetLength, so the edge width below never divides by less
        // than 10.
        float len = Mathf.Max(_length, 10f);

        if (!Mathf.Approximately(pct, _endPct) || !Mathf.Approximately(len, _endLen))
        {
            _endPct = pct;
            _endLen = len;
            _endLayer.Fill = pct;
            if (_endFlash != null) _endFlash.Fill = pct;
            if (_endEdge != null)
            {
                _endEdge.Fill = pct;
                // The edge is a slice about 2.5 px wide behind pct. On a 250 px bar that is 0.01
                // of the fill, and the clamp holds it between 0.002 and 0.2.
                _endEdge.FillFloor = Mathf.Max(0f, pct - Mathf.Clamp(2.5f / len, 0.002f, 0.2f));
            }
        }
        if (Mathf.Abs(_endFx.Ramp - _endRamp) > 0.001f)
        {
            _endRamp = _endFx.Ramp;
            _endLayer.GradientRamp = _endRamp;
        }
        if (Mathf.Abs(_endFx.LayerAlpha - _endAlpha) > 0.002f
            || Mathf.Abs(_endFx.StartAlpha - _endStartAlpha) > 0.002f)
        {
            _endAlpha = _endFx.LayerAlpha;
            _endStartAlpha = _endFx.StartAlpha;
            _endLayer.color = WithA(_spec.EnduranceColor, _endStartAlpha);
            _endLayer.Color2 = WithA(_spec.EnduranceColor, _endAlpha);
        }
        // The edge is brightened toward white and fades with its own alpha.
        if (_endEdge != null && Mathf.Abs(_endFx.EdgeAlpha - _endEdgeAlpha) > 0.002f)
        {
            _endEdgeAlpha = _endFx.EdgeAlpha;
            var tint = Color.Lerp(_spec.EnduranceColor, Color.white, 0.35f);
            _endEdge.color = WithA(tint, _endEdgeAlpha);
        }
        if (_endFlash != null && Mathf.Abs(_endFx.FlashAlpha - _endFlashAlpha) > 0.002f)
        {
            _endFlashAlpha = _endFx.FlashAlpha;
            _endFlash.color = new Color(1f, 0.9f, 0.7f, _endFlashAlpha);
        }
    }

    private static Color WithA(Color c, float a) => new(c.r, c.g, c.b, a);

    /// <summary>
    /// Updates the shield fill and trail as a second layer above Health.
    /// </summary>
    public void UpdateShield(float current, float max, float dt)
    {
        // The label updates even when the bar has no shield layer.
        _shieldLabel?.Update(current, max);
        if (_shield == null) return;
        // A max of zero or below reads as empty rather than being divided by.
        float f = max > 0 ? Mathf.Clamp01(current / max) : 0f;
        // The trail's first sight of the shield goes to its real value rather than animating up from zero.
        if (!_shieldStarted)
        {
            _shieldStarted = true;
            _shieldTrailValue.Snap(f);
        }
        _shield.Fill = f;
        _shieldTrail.Fill = _shieldTrailValue.Update(f, dt);
        // The trail's floor is the shield's fill, so only the stretch between the shield and the
        // lagging trail value shows.
        _shieldTrail.FillFloor = f;
    }

    // Graded bands over the full bar at low alpha: near-white over the upper band, a dark shade over the
    // lower 34%, and the middle band left bare. ShineStrength scales the upper part and the lower part.
    private void AddShine(Vector2[] left, Vector2[] right, float fillStart, float strength)
    {
        // The clamp caps the inset at 8 once the thickness reaches about 57 px.
        float inset = Mathf.Clamp(_spec.Thickness * 0.14f, 1f, 8f);   // ~3 on a 20px bar, 2 on a 14px one

        var up = Band("ShineBand", 0.10f, 0.46f);
        var upper = Bar("Shine", up,
            new Color(1f, 1f, 1f, 0.55f * strength),
            ShapeGraphic.SubEdge(left, 0.10f, 0.46f, inset),
            ShapeGraphic.SubEdge(right, 0.10f, 0.46f, inset));
        upper.Gradient = GradientDirection.Vertical;
        upper.Color2 = new Color(1f, 1f, 1f, 0.04f * strength);
        upper.FillStart = fillStart;
        upper.RightInset = inset;
        _fillers.Add(upper);

        var low = Band("ShadeBand", 0.66f, 1f);
        // The shade grades from fully clear to an alpha of 0.45 × strength.
        var lower = Bar("Shade", low,
            new Color(0f, 0f, 0f, 0f),
            ShapeGraphic.SubEdge(left, 0.66f, 1f),
            ShapeGraphic.SubEdge(right, 0.66f, 1f));
        lower.Gradient = GradientDirection.Vertical;
        lower.Color2 = new Color(0f, 0f, 0f, 0.45f * strength);
        lower.FillStart = fillStart;
        _fillers.Add(lower);
    }

    // An empty layer covering a horizontal band of the body.
    private RectTransform Band(string name, float t0, float t1)
    {
        // anchors measure from the bottom, so t is flipped to count from the top of the body
        var r = UiUtil.Rect(name, _body, Vector2.zero, Vector2.zero);
        // For example, t 0.10..0.46 gives anchors 0.54..0.90, which is the upper part of the body.
        r.anchorMin = new Vector2(0f, 1f - t1);
        r.anchorMax = new Vector2(1f, 1f - t0);
        r.offsetMin = r.offsetMax = Vector2.zero;
        return r;
    }

    // Each end's edge, running bottom to top of the body (y 0..1, x relative to the end).
    private static Vector2[] StartEdge(BarEnd shape, float a) => shape switch
    {
        BarEnd.Forward => new[] { new Vector2(a, 0), new Vector2(0, 1) },
        BarEnd.Backward => new[] { new Vector2(0, 0), new Vector2(a, 1) },
        BarEnd.Notch => new[] { new Vector2(0, 0), new Vector2(a, 0.5f), new Vector2(0, 1) },
        BarEnd.Point => new[] { new Vector2(a, 0), new Vector2(0, 0.5f), new Vector2(a, 1) },
        _ => new[] { new Vector2(0, 0), new Vector2(0, 1) },
    };

    private static Vector2[] FarEdge(BarEnd shape, float a) => shape switch
    {
        BarEnd.Forward => new[] { new Vector2(0, 0), new Vector2(a, 1) },
        BarEnd.Backward => new[] { new Vector2(a, 0), new Vector2(0, 1) },
        BarEnd.Notch => new[] { new Vector2(0, 0), new Vector2(a, 0.5f), new Vector2(0, 1) },
        BarEnd.Point => new[] { new Vector2(a, 0), new Vector2(0, 0.5f), new Vector2(a, 1) },
        _ => new[] { new Vector2(0, 0), new Vector2(0, 1) },
    };

    // Gives a layer its own leading edge, shaped like a far end, so it rides the fill.
    private static void Front(ShapeGraphic g, BarEnd shape, float slant)
    {
        // Flat, or a slant of zero or less, keeps the layer's default front. Null layers are
        // skipped because the edge and flash are optional.
        if (g != null && shape != BarEnd.Flat && slant > 0f) g.SetFrontEdge(FarEdge(shape, slant));
    }

    private static ShapeGraphic Bar(string name, RectTransform parent, Color c,
        Vector2[] left, Vector2[] right)
    {
        var g = UiUtil.Shape(name, parent, ShapeKind.Bar, Vector2.zero, Vector2.zero, c);
        g.SetLeftEdge(left);
        g.SetRightEdge(right);
        // Every layer covers its whole parent, whether that is the body or a band.
        UiUtil.Stretch(g.rectTransform);
        return g;
    }

    private void SetLength(float len)
    {
        // The length is floored at 10 px, and an unchanged length skips the relayout.
        len = Mathf.Max(len, 10f);
        if (Mathf.Approximately(len, _length)) return;
        _length = len;
        float h = _spec.Thickness;
        _body.sizeDelta = new Vector2(len, h);
        // The body is rotated for vertical bars, so the root swaps its sides to match.
        _root.sizeDelta = _spec.Vertical ? new Vector2(h, len) : new Vector2(len, h);
        // Everything sits at a fixed point off its attach point, so it all lands the same after the grow.
        _value.rectTransform.anchoredPosition =
            BarParts.AttachPoint(_root, _spec.ValueAttach) + new Vector2(_spec.ValueX, _spec.ValueY);
        _icon.anchoredPosition = BarParts.AttachPoint(_root, _spec.IconAttach) + new Vector2(_spec.IconX, _spec.IconY);
        _shieldLabel?.Place();
    }

    /// <summary>
    /// Updates the health bar fill, trail, value label and optional layers from the current and maximum values.
    /// </summary>
    public void UpdateValue(float current, float max, float dt)
    {
        if (_spec.ScaleLengthWithMax)
            SetLength(_spec.Length * Mathf.Clamp01(Mathf.Max(max, 1f) / Mathf.Max(_spec.ScaleFullAt, 1f)));

        float f = max > 0 ? Mathf.Clamp01(current / max) : 0f;
        foreach (var g in _fillers) g.Fill = f;
        float t = _trailValue.Update(f, dt);
        if (_trail != null) _trail.Fill = t;
        UpdateDivisions(max);
        _hider?.Update(current, max, dt);

        // When an external label owns the readout, it is left alone here.
        if (!ExternalValueText) _label.Set(current, max);
    }

    /// <summary>Moves the trail straight to the current value.</summary>
    public void SnapTrail(float current, float max)
    {
        _trailValue.Snap(max > 0 ? Mathf.Clamp01(current / max) : 0f);
    }

    private void UpdateDivisions(float max)
    {
        if (_ticks == null || max <= 0f) return;
        float step = _spec.DivisionRule.StepFor(max);
        // Max may drift by under 0.5 without triggering a rebuild.
        if (Mathf.Approximately(step, _tickStep) && Mathf.Abs(max - _tickMax) < 0.5f) return;
        _tickStep = step;
        _tickMax = max;

        // Rebuild only when the step or the stat's maximum changes.
        var marks = new List<float>();
        // Marks stop short of max so none lands on the full end; max 100 with step 25 gives 0.25,
        // 0.5 and 0.75. The 200 cap also ends the loop for a step of zero or below.
        for (float v = step; v < max - 0.01f && marks.Count < 200; v += step) marks.Add(v / max);
        _ticks.SetTicks(marks.ToArray(), _spec.DivisionWidth);
    }
}

/// <summary>A layer's shadow distance, in screen pixels, kept so a runtime move can be mirrored flipped.</summary>
internal class ShadowOffset : MonoBehaviour
{
    /// <summary>
    /// LocalizeShadows reads this but never changes it; it writes only the Shadow's effectDistance.
    /// </summary>
    public Vector2 Screen;
}
