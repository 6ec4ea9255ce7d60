using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI;

/// <summary>Procedural vector glyph. Modes: Fill fans the polygon; Border is a ring
/// between the outline and an inset copy; Halo is a ring fading outward; Outline is a
/// solid ring outside the shape. Shapes are authored as outlines scaled into the rect.</summary>
public class ShapeGraphic : MaskableGraphic
{
    private ShapeKind _kind;
    private ShapeMode _mode;
    private float _inset;
    private float _thickness = 4f;
    private float _relThickness = 0.18f; // thickness / shape radius for Annulus & Plus
    private float _fill = 1f;             // 0..1 fill fraction
    private float _fillStart = -1f;       // x inset of the bar's empty end; <0 = min of LeftEdge
    private float _rightInset;            // constant gap off the bar's right edge (marker bar)
    private bool _fromBottom;
    private float _intensity = 1f;        // alpha multiplier of the halo core
    private bool _gradFollowsFill;
    private bool _rampAtStart;
    private float _ramp = 1f;             // fraction of the fill length the gradient covers
    private float _floor;
    // Per-vertex height profiles for the Bar shape (0..1 over its height, top→bottom).
    // Default = flat.
    private Vector2[] _leftEdge = { new(0, 0), new(0, 1) };
    private Vector2[] _rightEdge = { new(0, 0), new(0, 1) };
    // Offset profile that moves with the bar's fill edges.
    private Vector2[] _front;
    private GradientDirection _gradient;
    private Color _color2 = Color.clear;
    private float[] _ticks = new float[0];
    private float _tickWidth = 2f;
    private Rect _rect;

    public ShapeKind Kind { get => _kind; set { _kind = value; SetVerticesDirty(); } }
    public ShapeMode Mode { get => _mode; set { _mode = value; SetVerticesDirty(); } }
    public float Inset { get => _inset; set { _inset = value; SetVerticesDirty(); } }
    public float Thickness { get => _thickness; set { _thickness = value; SetVerticesDirty(); } }
    public float RelativeThickness { get => _relThickness; set { _relThickness = value; SetVerticesDirty(); } }
    public Color Color2 { get => _color2; set { _color2 = value; SetVerticesDirty(); } }
    public float Intensity { get => _intensity; set { _intensity = Mathf.Max(0f, value); SetVerticesDirty(); } }
    public bool GradientFollowsFill { get => _gradFollowsFill; set { _gradFollowsFill = value; SetVerticesDirty(); } }
    public float FillFloor { get => _floor;
        set { value = Mathf.Clamp01(value); if (Mathf.Approximately(value, _floor)) return; _floor = value; SetVerticesDirty(); } }
    public float GradientRamp { get => _ramp; set { _ramp = Mathf.Clamp(value, 0.05f, 1f); SetVerticesDirty(); } }
    public bool GradientRampAtStart { get => _rampAtStart; set { _rampAtStart = value; SetVerticesDirty(); } }

    /// <summary>A second outline, parameterised top→bottom (x = offset, y 0..1), that
    /// shifts the bar's fill edges. A profile with no x above zero clears it.</summary>
    public void SetFrontEdge(Vector2[] edge)
    {
        bool flat = true;
        if (edge != null) foreach (Vector2 p in edge) if (p.x > 0.001f) flat = false;
        _front = flat ? null : edge;
        SetVerticesDirty();
    }
    public GradientDirection Gradient { get => _gradient; set { _gradient = value; SetVerticesDirty(); } }
    public float Fill { get => _fill;
        set { value = Mathf.Clamp01(value); if (Mathf.Approximately(value, _fill)) return; _fill = value; SetVerticesDirty(); } }
    public float FillStart { get => _fillStart; set { _fillStart = value; SetVerticesDirty(); } }
    public float RightInset { get => _rightInset; set { _rightInset = value; SetVerticesDirty(); } }
    public bool FillFromBottom { get => _fromBottom; set { _fromBottom = value; SetVerticesDirty(); } }

    /// <summary>Outline profile for the Bar shape, parameterised top→bottom: x is the
    /// offset (px) of the edge from the rect's left/right bound, y is 0 (top)..1 (bottom).
    /// Points are expected sorted by y. Flat 2-point profiles (the default) yield a plain
    /// rect; more points give bulging / tapering edges.</summary>
    public void SetLeftEdge(Vector2[] points) { _leftEdge = points; SetVerticesDirty(); }
    public void SetRightEdge(Vector2[] points) { _rightEdge = points; SetVerticesDirty(); }
    public void SetTicks(float[] fractions, float width) { _ticks = fractions ?? new float[0]; _tickWidth = width; SetVerticesDirty(); }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // Helpers read this cached rect instead of the transform, so it must be set before any of
        // them run.
        _rect = GetPixelAdjustedRect();
        switch (_kind)
        {
            // These kinds emit their own geometry and ignore Mode.
            case ShapeKind.Plus: Plus(vh); return;
            case ShapeKind.Bolt: Bolt(vh); return;
            case ShapeKind.Annulus: Annulus(vh); return;
            case ShapeKind.Ticks: BarTicks(vh); return;
        }

        // The polygon lists are static and shared by every instance, so their contents only hold
        // within this call.
        BuildOutline(_poly);
        // A zero-fill bar or an outline that Dedupe collapsed has fewer than 3 points, and nothing
        // is drawn.
        if (_poly.Count < 3) return;

        switch (_mode)
        {
            case ShapeMode.Fill:
                // A profiled bar can be concave, and Fan triangulates from vertex 0, which only
                // covers convex shapes. An uninset bar is therefore built from exact trapezoid
                // bands.
                if (_kind == ShapeKind.Bar && _inset <= 0f)
                {
                    // An infinite bound means no clamp, and AddCrossings adds no breakpoints
                    // for it.
                    float floorX = float.NegativeInfinity;
                    if (_floor > 0f)
                    {
                        float l = _rect.xMin + StartInset();
                        // This is a fraction of the full length up to xMax, not of the current
                        // fill. Example: l=10, xMax=110, floor 0.2 gives floorX=30.
                        floorX = l + (_rect.xMax - l) * _floor;
                    }
                    if (_gradFollowsFill && _gradient == GradientDirection.Horizontal && _ramp < 0.999f)
                    {
                        // The ramp lives inside the fill, at an end of it.
                        float l = _rect.xMin + StartInset(), r = BarRightX(),
                              split = l + (r - l) * (_rampAtStart ? _ramp : 1f - _ramp);
                        BarBand(vh, floorX, split, true, false);
                        // Only the fill's far edge follows the front profile here; the split line
                        // stays straight.
                        BarBand(vh, Mathf.Max(split, floorX), r, false, true);
                    }
                    else
                    {
                        BarBand(vh, floorX, BarRightX(), true, true);
                    }
                    return;
                }
                // Outlines are wound counter-clockwise, so a negative offset moves inward.
                if (_inset > 0f) { Offset(_poly, -_inset, _tmp); Copy(_tmp, _poly); }
                if (_fromBottom && _fill < 1f)
                {
                    // Example: height 40 and fill 0.25 put the cut 10 px above yMin.
                    float cutY = _rect.yMin + _rect.height * _fill;
                    ClipBelow(_poly, cutY, _tmp);
                    Copy(_tmp, _poly);
                    // Breaking out skips Fan, so an empty clip emits nothing.
                    if (_poly.Count < 3) break;
                }
                if (_floor > 0f)
                {
                    ClipAbove(_poly, _rect.yMin + _rect.height * _floor, _tmp);
                    Copy(_tmp, _poly);
                    if (_poly.Count < 3) break;
                }
                if (_gradFollowsFill && _gradient == GradientDirection.Vertical && _ramp < 0.999f)
                {
                    // The ramp lives inside the fill, at an end of it.
                    float top = _fromBottom ? _rect.yMin + _rect.height * _fill : _rect.yMax;
                    // Vertical t runs from top to yMin. Example: yMin 0, top 100, ramp 0.3 at the
                    // end gives split=30, and only the part below 30 ramps.
                    float split = top - (top - _rect.yMin) * (_rampAtStart ? _ramp : 1f - _ramp);
                    // The halves go to _tmp and _mid so _poly stays intact for both clips.
                    ClipBelow(_poly, split, _tmp);
                    ClipAbove(_poly, split, _mid);
                    if (_tmp.Count >= 3) Fan(vh, _tmp);
                    if (_mid.Count >= 3) Fan(vh, _mid);
                    break;
                }
                Fan(vh, _poly);
                break;

            case ShapeMode.Border:
                // Solid band between the outline and an inset copy.
                Offset(_poly, -_thickness, _tmp);
                // Ring needs equal vertex counts, which Offset keeps.
                Ring(vh, _poly, _tmp, color, color);
                break;

            case ShapeMode.Halo:
                {
                    // A ring outward from the outline, alpha falling from the core to zero.
                    Color core = color;
                    // Clamped so an intensity above 1 cannot push alpha past opaque.
                    core.a = Mathf.Clamp01(color.a * _intensity);
                    Color clear = core;
                    clear.a = 0f;
                    // Intensity above 1 also adds a solid inner band before the fade.
                    float solidBand = Mathf.Clamp((_intensity - 1f) * 0.3f, 0f, 0.6f);
                    Offset(_poly, _thickness, _tmp);
                    if (solidBand > 0.01f)
                    {
                        Offset(_poly, _thickness * solidBand, _mid);
                        Ring(vh, _poly, _mid, core, core);
                        Ring(vh, _mid, _tmp, core, clear);
                    }
                    else Ring(vh, _poly, _tmp, core, clear);
                }
                break;

            case ShapeMode.Outline:
                Offset(_poly, _thickness, _tmp);
                Ring(vh, _poly, _tmp, color, color);
                break;
        }
    }

    private void BuildOutline(List<Vector2> o)
    {
        o.Clear();
        Rect r = _rect;
        Vector2 c = r.center;
        switch (_kind)
        {
            case ShapeKind.Diamond:
                o.Add(new Vector2(c.x, r.yMax)); o.Add(new Vector2(r.xMin, c.y));
                o.Add(new Vector2(c.x, r.yMin)); o.Add(new Vector2(r.xMax, c.y));
                break;
            case ShapeKind.Square:
                o.Add(new Vector2(r.xMax, r.yMax)); o.Add(new Vector2(r.xMin, r.yMax));
                o.Add(new Vector2(r.xMin, r.yMin)); o.Add(new Vector2(r.xMax, r.yMin));
                break;
            case ShapeKind.Circle:
                // The ellipse is sampled at 48 points and follows the rect's aspect.
                for (int i = 0; i < 48; i++)
                {
                    float a = i * Mathf.PI * 2f / 48f;
                    o.Add(new Vector2(c.x + Mathf.Cos(a) * r.width * 0.5f, c.y + Mathf.Sin(a) * r.height * 0.5f));
                }
                break;
            case ShapeKind.Bar:
                BarOutline(o);
                break;
        }
        // Coincident points would make a zero-length edge, and so a zero normal in Offset. The bar
        // outline repeats points where both edges share a breakpoint.
        Dedupe(o);
    }

    // --- Per-vertex profiled Bar shape ---
    private float LeftX(float t) { return _rect.xMin + EdgeX(_leftEdge, t); }
    private float RightX(float t) { return _rect.xMax - EdgeX(_rightEdge, t); }
    /// <summary>
    /// t=0 is the top, and UI y points up.
    /// </summary>
    private float YAt(float t) { return Mathf.Lerp(_rect.yMax, _rect.yMin, t); }

    /// <summary>The bar's full left extent: the inset that picks the bar's own empty
    /// end, else the min of the LeftEdge profile (exactly 0 for the default rect edges).</summary>
    private float StartInset()
    {
        // An explicit FillStart wins; a negative value derives the start from the profile.
        if (_fillStart >= 0f) return _fillStart;
        float min = float.MaxValue;
        foreach (Vector2 p in _leftEdge) min = Mathf.Min(min, p.x);
        // A profile that sits past the box must not pull the fill off it.
        return Mathf.Min(min, _rect.width);
    }

    private float BarRightX()
    {
        float l = _rect.xMin + StartInset();
        // Example: xMin 0, width 200, start inset 20, fill 0.5, RightInset 4 gives 20 + 180*0.5 -
        // 4 = 106. At fill 0 this lies left of the start by RightInset.
        return l + (_rect.xMax - l) * _fill - _rightInset;
    }

    /// <summary>Collect every fraction t (0..1 over the bar's height) where the outline
    /// changes shape: the left/right edges' own breakpoints plus the heights where the
    /// edges cross the fill bounds. Between breakpoints both edges are plain lines, so
    /// each band is exactly a trapezoid.</summary>
    private void Breakpoints(float xLo, float xHi)
    {
        _ts.Clear();
        // 0 and 1 are always present, so the whole height is covered even when a profile starts or
        // ends inside it.
        _ts.Add(0f);
        _ts.Add(1f);
        foreach (Vector2 p in _leftEdge) _ts.Add(p.y);
        foreach (Vector2 p in _rightEdge) _ts.Add(p.y);
        // The fill's own boundaries cut the shape in one more place — crossings only.
        AddCrossings(_leftEdge, true, xLo); AddCrossings(_leftEdge, true, xHi);
        AddCrossings(_rightEdge, false, xLo); AddCrossings(_rightEdge, false, xHi);
        // Duplicates are kept; consumers skip bands thinner than 1e-5.
        _ts.Sort();
    }

    /// <summary>t where a profile edge crosses the absolute x line (profile point x is an
    /// offset from the bar's left edge for _leftEdge, from its right edge for _rightEdge).
    /// Linear pieces only — same segmenting the strips rely on.</summary>
    private void AddCrossings(Vector2[] e, bool left, float x)
    {
        if (float.IsInfinity(x)) return;
        for (int i = 1; i < e.Length; i++)
        {
            float a = left ? _rect.xMin + e[i - 1].x : _rect.xMax - e[i - 1].x;
            float b = left ? _rect.xMin + e[i].x : _rect.xMax - e[i].x;
            // Only a strict sign change counts. An endpoint touching the line is already a profile
            // breakpoint.
            if ((a - x) * (b - x) < 0f)
                _ts.Add(Mathf.Lerp(e[i - 1].y, e[i].y, (x - a) / (b - a)));
        }
    }

    /// <summary>Offset (px) the front-edge profile has at a height; 0 when there is none.</summary>
    private float FrontOff(float t)
    {
        if (_front != null)
            return EdgeX(_front, t);
        return 0f;
    }

    /// <summary>Cut the slab heights at the front profile's points and where the shifted
    /// fill edges cross the left/right outline, so every quad stays linear on both sides.
    /// Crossings are gathered in their own list so the index walk stays valid.</summary>
    private readonly static List<float> _ts2 = new List<float>(16);
    private readonly static List<Vector2> _poly = new List<Vector2>(64);
    private readonly static List<Vector2> _tmp = new List<Vector2>(64);
    private readonly static List<Vector2> _mid = new List<Vector2>(64);
    private readonly static List<float> _ts = new List<float>(32);

    private void AddFrontBreakpoints(float xFillLo, float xFillHi, bool fa, bool fb)
    {
        // This appends to the _ts that Breakpoints just filled, so it must run after it.
        foreach (Vector2 p in _front) _ts.Add(p.y);
        _ts.Sort();
        _ts2.Clear();
        for (int i = 0; i + 1 < _ts.Count; i++)
        {
            float t0 = _ts[i], t1 = _ts[i + 1];
            if (t1 - t0 < 1e-5f) continue;
            if (fb)
            {
                Cross(t0, t1, RightX(t0) - (xFillHi - FrontOff(t0)), RightX(t1) - (xFillHi - FrontOff(t1)));
                Cross(t0, t1, LeftX(t0) - (xFillHi - FrontOff(t0)), LeftX(t1) - (xFillHi - FrontOff(t1)));
            }
            if (fa)
            {
                Cross(t0, t1, LeftX(t0) - (xFillLo - FrontOff(t0)), LeftX(t1) - (xFillLo - FrontOff(t1)));
                Cross(t0, t1, RightX(t0) - (xFillLo - FrontOff(t0)), RightX(t1) - (xFillLo - FrontOff(t1)));
            }
        }
        _ts.AddRange(_ts2);
        _ts.Sort();
    }

    private static void Cross(float t0, float t1, float f0, float f1)
    {
        // A negative product means f0 and f1 differ, so the division is defined. Example: f0=2,
        // f1=-6 gives t0 + 0.25*(t1-t0).
        if (f0 * f1 < 0f) _ts2.Add(Mathf.Lerp(t0, t1, f0 / (f0 - f1)));
    }

    /// <summary>Exact slab fill: each band between successive breakpoints is a trapezoid
    /// emitted as a Quad — each side edge is straight inside the band. xLo/xHi clamp
    /// the bar's fill edges (may be inside the rect); bands with empty span are skipped.</summary>
    private void BarBand(VertexHelper vh, float xLo, float xHi, bool shiftA = false, bool shiftB = false)
    {
        bool hasFront = _front != null;
        bool fa = shiftA && hasFront && !float.IsInfinity(xLo);
        bool fb = shiftB && hasFront && !float.IsInfinity(xHi);
        Breakpoints(xLo, xHi);
        // Cut the slab heights at the shifted fill edges' own crossings too.
        if (fa || fb) AddFrontBreakpoints(xLo, xHi, fa, fb);
        for (int i = 0; i + 1 < _ts.Count; i++)
        {
            float t0 = _ts[i], t1 = _ts[i + 1];
            if (t1 - t0 < 1e-5f) continue;
            // The front offset moves the fill edges left by the profile's x at each height.
            float aT0 = fa ? xLo - FrontOff(t0) : xLo, aT1 = fa ? xLo - FrontOff(t1) : xLo;
            float bT0 = fb ? xHi - FrontOff(t0) : xHi, bT1 = fb ? xHi - FrontOff(t1) : xHi;
            float left0 = Mathf.Max(LeftX(t0), aT0), right0 = Mathf.Min(RightX(t0), bT0);
            float left1 = Mathf.Max(LeftX(t1), aT1), right1 = Mathf.Min(RightX(t1), bT1);
            // A band is dropped only when it is empty at both heights. Otherwise the empty side
            // collapses to a point and the quad becomes a triangle.
            if (right0 <= left0 + 0.01f && right1 <= left1 + 0.01f) continue;
            // The clamp prevents an inverted, self-crossing quad.
            right0 = Mathf.Max(right0, left0);
            right1 = Mathf.Max(right1, left1);
            float y0 = YAt(t0), y1 = YAt(t1);
            Quad(vh, new Vector2(left0, y0), new Vector2(right0, y0),
                     new Vector2(right1, y1), new Vector2(left1, y1));
        }
    }

    /// <summary>Outline of the fill portion only: right edge cut at xMin + StartInset() +
    /// (width − StartInset()) × Fill, clamped to the per-height left/right profile.</summary>
    private void BarOutline(List<Vector2> o)
    {
        float edge = BarRightX();
        Breakpoints(float.NegativeInfinity, edge);
        // The walk goes up the right side and then down the left, giving the counter-clockwise
        // order Offset relies on.
        for (int i = _ts.Count - 1; i >= 0; i--)
        {
            float t = _ts[i], l = LeftX(t), r = Mathf.Min(RightX(t), edge);
            // Heights where the fill edge lies left of the left profile are left out; 0.01 px
            // absorbs rounding.
            if (r >= l - 0.01f) o.Add(new Vector2(Mathf.Max(r, l), YAt(t)));
        }
        for (int i = 0; i < _ts.Count; i++)
        {
            float t = _ts[i], l = LeftX(t);
            if (Mathf.Min(RightX(t), edge) >= l - 0.01f) o.Add(new Vector2(l, YAt(t)));
        }
    }

    /// <summary>Tick marks at the given fractions of the bar's length, each a band of
    /// the tick width clipped to the bar's profile.</summary>
    private void BarTicks(VertexHelper vh)
    {
        // Ticks sit at fractions of the full length, not of the fill, and do not shift with the
        // front profile.
        float xMin = _rect.xMin + StartInset(), length = _rect.xMax - xMin, hw = _tickWidth * 0.5f;
        foreach (float f in _ticks)
        {
            float cx = xMin + length * f;
            BarBand(vh, cx - hw, cx + hw);
        }
    }

    /// <summary>A sub-portion of a profiled edge, t re-zeroed to 0..1 across [t0, t1];
    /// the endpoints interpolate in so the strip stays exact. addX is added to every
    /// point's x offset.</summary>
    public static Vector2[] SubEdge(Vector2[] edge, float t0, float t1, float addX = 0f)
    {
        // The result always has at least the two interpolated endpoints. When t0 equals t1 no
        // interior point qualifies, so the division never runs on zero.
        List<Vector2> s = new List<Vector2>();
        s.Add(new Vector2(EdgeX(edge, t0) + addX, 0f));
        foreach (Vector2 p in edge)
            if (p.y > t0 && p.y < t1)
                s.Add(new Vector2(p.x + addX, (p.y - t0) / (t1 - t0)));
        s.Add(new Vector2(EdgeX(edge, t1) + addX, 1f));
        return s.ToArray();
    }

    /// <summary>
    /// The profile needs at least one point, since e[0] is read first. Outside its y range the end
    /// values hold.
    /// </summary>
    private static float EdgeX(Vector2[] e, float t)
    {
        // Piecewise-linear over a profile sorted by y.
        if (t <= e[0].y) return e[0].x;
        for (int i = 1; i < e.Length; i++)
            if (t <= e[i].y)
                return Mathf.Lerp(e[i - 1].x, e[i].x, Mathf.InverseLerp(e[i - 1].y, e[i].y, t));
        return e[e.Length - 1].x;
    }

    // --- generic polygon machinery ---

    private void Fan(VertexHelper vh, List<Vector2> p)
    {
        int start = vh.currentVertCount;
        foreach (Vector2 v in p) Vert(vh, v, GradientColor(v));
        // Fan triangulates from vertex 0 and suits convex polygons only.
        for (int i = 1; i + 1 < p.Count; i++) vh.AddTriangle(start, start + i, start + i + 1);
    }

    private void Ring(VertexHelper vh, List<Vector2> a, List<Vector2> b, Color ca, Color cb)
    {
        int n = a.Count;
        // Mismatched rings draw nothing. Vertices are interleaved a0,b0,a1,b1 around the loop.
        if (b.Count != n) return;
        int start = vh.currentVertCount;
        for (int i = 0; i < n; i++) { Vert(vh, a[i], ca); Vert(vh, b[i], cb); }
        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            int ai = start + i * 2, bi = ai + 1, aj = start + j * 2, bj = aj + 1;
            vh.AddTriangle(ai, aj, bj);
            vh.AddTriangle(ai, bj, bi);
        }
    }

    private static void Offset(List<Vector2> p, float d, List<Vector2> o)
    {
        o.Clear();
        int n = p.Count;
        for (int i = 0; i < n; i++)
        {
            Vector2 prev = p[(i - 1 + n) % n], cur = p[i], next = p[(i + 1) % n];
            Vector2 n1 = Normal(prev, cur), n2 = Normal(cur, next);
            Vector2 avg = (n1 + n2).normalized;
            // A 180° turn makes the normals cancel, so the outgoing edge's normal is used instead.
            if (avg.sqrMagnitude < 1e-6f) avg = n2;
            // distance = d / cos(half-angle), clamped so sharp corners don't spike.
            float denom = Mathf.Max(Vector2.Dot(avg, n2), 0.35f);
            o.Add(cur + avg * (d / denom));
        }
    }

    private static Vector2 Normal(Vector2 a, Vector2 b)
    {
        Vector2 d = b - a;
        // This is the right-hand normal, which points outward on a counter-clockwise outline with
        // y up.
        return new Vector2(d.y, -d.x).normalized;
    }

    private static void Dedupe(List<Vector2> p)
    {
        for (int i = p.Count - 1; i > 0; i--)
            if ((p[i] - p[i - 1]).sqrMagnitude < 0.01f) p.RemoveAt(i);
        // A closing point that repeats the first is dropped too; the threshold is 0.1 px.
        if (p.Count > 1 && (p[0] - p[p.Count - 1]).sqrMagnitude < 0.01f) p.RemoveAt(p.Count - 1);
    }

    private static void ClipAbove(List<Vector2> p, float y, List<Vector2> o)
    {
        o.Clear();
        int n = p.Count;
        for (int i = 0; i < n; i++)
        {
            Vector2 a = p[i], b = p[(i + 1) % n];
            // A point on the line counts as inside. The lerp below only runs when the two sides
            // differ, so b.y never equals a.y there.
            bool ain = a.y >= y, bin = b.y >= y;
            if (ain) o.Add(a);
            if (ain != bin) o.Add(Vector2.Lerp(a, b, (y - a.y) / (b.y - a.y)));
        }
    }

    private static void ClipBelow(List<Vector2> p, float y, List<Vector2> o)
    {
        o.Clear();
        int n = p.Count;
        for (int i = 0; i < n; i++)
        {
            Vector2 a = p[i], b = p[(i + 1) % n];
            bool ain = a.y <= y, bin = b.y <= y;
            if (ain) o.Add(a);
            if (ain != bin) o.Add(Vector2.Lerp(a, b, (y - a.y) / (b.y - a.y)));
        }
    }

    private static void Copy(List<Vector2> from, List<Vector2> to) { to.Clear(); to.AddRange(from); }

    private void Annulus(VertexHelper vh)
    {
        Vector2 c = _rect.center;
        // The smaller side is used, so the ring stays round in a non-square rect, unlike Circle.
        float r = Mathf.Min(_rect.width, _rect.height) * 0.5f;
        // RelativeThickness 1 fills to the centre, and 0 gives a zero-width ring.
        float inner = r * (1f - Mathf.Clamp01(_relThickness));
        const int segs = 40;
        for (int i = 0; i < segs; i++)
        {
            float a0 = i * Mathf.PI * 2f / segs, a1 = (i + 1) * Mathf.PI * 2f / segs;
            Vector2 d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)), d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));
            Quad(vh, c + d0 * r, c + d1 * r, c + d1 * inner, c + d0 * inner);
        }
    }

    private void Plus(VertexHelper vh)
    {
        Vector2 c = _rect.center;
        float barLen = Mathf.Min(_rect.width, _rect.height) * 0.5f;
        // Example: a 40 px rect and 0.18 give barLen 20 and a half-thickness of 20*0.36*0.5 = 3.6,
        // so the arms are 7.2 px wide. Both quads cover the centre.
        float thick = barLen * Mathf.Clamp(_relThickness * 2f, 0.1f, 1f) * 0.5f;
        Quad(vh, new Vector2(c.x - thick, c.y + barLen), new Vector2(c.x + thick, c.y + barLen),
                 new Vector2(c.x + thick, c.y - barLen), new Vector2(c.x - thick, c.y - barLen));
        Quad(vh, new Vector2(c.x - barLen, c.y + thick), new Vector2(c.x + barLen, c.y + thick),
                 new Vector2(c.x + barLen, c.y - thick), new Vector2(c.x - barLen, c.y - thick));
    }

    private void Bolt(VertexHelper vh)
    {
        // The points are fractions of the rect, so the bolt stretches with it.
        Tri(vh, P(0.62f, 1f), P(0.12f, 0.42f), P(0.62f, 0.52f));
        Tri(vh, P(0.38f, 0.48f), P(0.88f, 0.58f), P(0.36f, 0f));
    }

    private Vector2 P(float nx, float ny)
    {
        return new Vector2(_rect.xMin + _rect.width * nx, _rect.yMin + _rect.height * ny);
    }

    /// <summary>Per-vertex colour: blend stop1→stop2 along the gradient axis over the rect
    /// (or over the fill when GradientFollowsFill is on).</summary>
    private Color GradientColor(Vector2 p)
    {
        if (_gradient == GradientDirection.None) return color;
        float t;
        if (_gradFollowsFill)
        {
            if (_gradient == GradientDirection.Horizontal)
            {
                float left = _rect.xMin + (_kind == ShapeKind.Bar ? StartInset() : 0f);
                float right = _kind == ShapeKind.Bar ? BarRightX() : _rect.xMax;
                // InverseLerp clamps t to 0..1.
                t = Mathf.InverseLerp(left, right, p.x);
            }
            else
            {
                float top = _fromBottom ? _rect.yMin + _rect.height * _fill : _rect.yMax;
                t = Mathf.InverseLerp(top, _rect.yMin, p.y);
            }
            if (_ramp < 0.999f)
                t = _rampAtStart ? Mathf.Clamp01(t / _ramp) : Mathf.Clamp01((t - (1f - _ramp)) / _ramp);
        }
        else
        {
            t = _gradient == GradientDirection.Horizontal
                ? Mathf.InverseLerp(_rect.xMin, _rect.xMax, p.x)
                : Mathf.InverseLerp(_rect.yMax, _rect.yMin, p.y);
        }
        return Color.Lerp(color, _color2, t);
    }

    private void Tri(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c)
    {
        int s = vh.currentVertCount;
        Vert(vh, a, GradientColor(a)); Vert(vh, b, GradientColor(b)); Vert(vh, c, GradientColor(c));
        vh.AddTriangle(s, s + 1, s + 2);
    }

    private void Quad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d)
    {
        int s = vh.currentVertCount;
        Vert(vh, a, GradientColor(a)); Vert(vh, b, GradientColor(b)); Vert(vh, c, GradientColor(c)); Vert(vh, d, GradientColor(d));
        vh.AddTriangle(s, s + 1, s + 2); vh.AddTriangle(s, s + 2, s + 3);
    }

    private static void Vert(VertexHelper vh, Vector2 p, Color c)
    {
        UIVertex v = UIVertex.simpleVert;
        v.position = p;
        v.color = c;
        vh.AddVert(v);
    }
}
