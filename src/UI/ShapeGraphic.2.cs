using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI {
    public enum ShapeKind { Diamond, Circle, Square, Plus, Bolt, Bar, Ticks, Annulus }
    public enum ShapeMode { Fill, Border, Outline, Halo }
    public enum GradientDirection { None, Horizontal, Vertical }

    /// <summary>
    /// A uGUI Graphic that renders flat shapes (diamond, circle, square, bar, ticks, ring,
    /// plus, bolt) as meshes without any texture or shader asset.
    ///
    /// Filled outlines are emitted as a triangle fan; Border, Outline and Halo are a ring
    /// of quads from the outline to an offset copy of it, so Thickness is an even width.
    ///
    /// The outline/offset polygons live in static buffers, so a repaint while the HUD
    /// updates does not allocate new lists.
    /// </summary>
    public class ShapeGraphic : MaskableGraphic {
        /// <summary>
        /// These buffers are shared by every instance, so mesh building must not be re-entrant.
        /// Each call clears them before use.
        /// </summary>
        private static readonly List<Vector2> _poly = new List<Vector2>(64);
        private static readonly List<Vector2> _tmp = new List<Vector2>(64);
        private static readonly List<Vector2> _mid = new List<Vector2>(64);
        private static readonly List<float> _ts = new List<float>(32);

        private ShapeKind _kind;
        private ShapeMode _mode;
        private float _thickness = 4f, _relThickness = 0.18f, _inset;
        private float _fill = 1f, _fillStart = -1f, _rightInset;
        private float _intensity = 1f;
        private bool _fromBottom;
        private Color _color2 = Color.clear;
        private GradientDirection _gradient;
        private Rect _rect;

        // Bar geometry: each edge is a list of (x inset in pixels, t 0 at the top to 1 at
        // the bottom). Straight vertical ends by default
        private Vector2[] _leftEdge = { new Vector2(0f, 0f), new Vector2(0f, 1f) };
        private Vector2[] _rightEdge = { new Vector2(0f, 0f), new Vector2(0f, 1f) };

        // Segmentation ticks: fractions along the bar, each drawn as a narrow band of the bar's silhouette
        private float[] _ticks = new float[0];
        private float _tickWidth = 2f;

        public ShapeKind Kind { get => _kind; set { _kind = value; SetVerticesDirty(); } }
        public ShapeMode Mode { get => _mode; set { _mode = value; SetVerticesDirty(); } }
        public float Inset { get => _inset; set { _inset = value; SetVerticesDirty(); } }
        /// <summary>Border/outline thickness in canvas pixels.</summary>
        public float Thickness { get => _thickness; set { _thickness = value; SetVerticesDirty(); } }
        /// <summary>Ring thickness for Annulus as a fraction of the radius (0..1).</summary>
        public float RelativeThickness { get => _relThickness; set { _relThickness = value; SetVerticesDirty(); } }
        /// <summary>Second gradient colour; Color keeps whatever was tinted in for Fill, so a
        /// two-colour fill differs from the solid one only by specifying this</summary>
        public Color Color2 { get => _color2; set { _color2 = value; SetVerticesDirty(); } }
        /// <summary>Opacity multiplier of a Halo; above 1 it also adds a solid inner band
        /// before the fade.</summary>
        public float Intensity { get => _intensity; set { _intensity = Mathf.Max(0f, value); SetVerticesDirty(); } }
        public GradientDirection Gradient { get => _gradient; set { _gradient = value; SetVerticesDirty(); } }

        /*Fill mode only: the fraction of the shape's own bounds the fill occupies.
         *For a bar this is the track progress; for circles it is still available as a plain amount.*/
        public float Fill { get => _fill; set { value = Mathf.Clamp01(value); if (Mathf.Approximately(value, _fill)) return; _fill = value; SetVerticesDirty(); } }
        /// <summary>Bar: distance in pixels from the left where the fill starts. Negative
        /// means "start where the left edge reaches furthest in".</summary>
        public float FillStart { get => _fillStart; set { _fillStart = value; SetVerticesDirty(); } }
        /// <summary>Bar: pixels trimmed off the right end of the fill.</summary>
        public float RightInset { get => _rightInset; set { _rightInset = value; SetVerticesDirty(); } }
        public bool FillFromBottom { get => _fromBottom; set { _fromBottom = value; SetVerticesDirty(); } }

        /// <summary>Each edge is an ordered list of (x, t) points with t 0 at the top and 1 at
        /// the bottom; x is the distance in pixels from the shape's own edge.</summary>
        public void SetLeftEdge(Vector2[] points) { _leftEdge = points; SetVerticesDirty(); }
        public void SetRightEdge(Vector2[] points) { _rightEdge = points; SetVerticesDirty(); }
        public void SetTicks(float[] fractions, float width) { _ticks = fractions ?? new float[0]; _tickWidth = width; SetVerticesDirty(); }

        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();
            _rect = GetPixelAdjustedRect();

            switch (_kind) {
                case ShapeKind.Plus: Plus(vh); break;
                case ShapeKind.Bolt: Bolt(vh); break;
                case ShapeKind.Ticks: BarTicks(vh); break;
                case ShapeKind.Annulus: Annulus(vh); break;
                default:
                    BuildOutline(_poly);
                    // A degenerate outline with fewer than 3 points, such as a zero-size rect or
                    // an empty bar, emits no geometry.
                    if (_poly.Count < 3) return;
                    switch (_mode) {
                        case ShapeMode.Fill:
                            // An uninset bar is drawn as strips instead of a fan because its edges
                            // may make the silhouette concave.
                            if (_kind == ShapeKind.Bar && _inset <= 0f) {
                                BarBand(vh, float.NegativeInfinity, BarRightX());
                            } else {
                                // Inset only works through the polygon offset, so an inset bar
                                // falls back to the fan path, which assumes convexity.
                                if (_inset > 0f) { Offset(_poly, -_inset, _tmp); Copy(_tmp, _poly); }
                                // This is a liquid level, it must rise from the bottom
                                if (_fromBottom && _fill < 1f) {
                                    // The level is measured from the rect's bottom, so Fill 0.5
                                    // cuts the shape at half the rect's height, which is not half
                                    // its area.
                                    ClipBelow(_poly, _rect.yMin + _rect.height * _fill, _tmp);
                                    Copy(_tmp, _poly);
                                    // When the level leaves fewer than 3 points, nothing is
                                    // emitted for this frame.
                                    if (_poly.Count < 3) break;
                                }
                                Fan(vh, _poly);
                            }
                            break;
                        case ShapeMode.Border:
                            // Inner-pointing and even for convex outlines; reads as a stroke when Fill is transparent
                            Offset(_poly, -_thickness, _tmp);
                            Ring(vh, _poly, _tmp, color, color);
                            break;
                        case ShapeMode.Halo:
                            // Glow ring: solid at the outline fading to transparent outward
                            Color c = color; c.a = Mathf.Clamp01(color.a * _intensity);
                            Color fade = c; fade.a = 0f;
                            // Alpha saturates at 1, so intensity above 1 widens a solid inner
                            // band before the fade begins
                            float gain = Mathf.Clamp((_intensity - 1f) * 0.3f, 0f, 0.6f);
                            Offset(_poly, _thickness, _tmp);
                            if (gain > 0.01f) {
                                Offset(_poly, _thickness * gain, _mid);
                                Ring(vh, _poly, _mid, c, c);
                                Ring(vh, _mid, _tmp, c, fade);
                            } else {
                                Ring(vh, _poly, _tmp, c, fade);
                            }
                            break;
                        case ShapeMode.Outline:
                            Offset(_poly, _thickness, _tmp);
                            Ring(vh, _poly, _tmp, color, color);
                            break;
                    }
                    break;
            }
        }

        private void BuildOutline(List<Vector2> o) {
            o.Clear();
            Rect r = _rect;
            Vector2 c = r.center;
            switch (_kind) {
                case ShapeKind.Diamond:
                    o.Add(new Vector2(c.x, r.yMax));
                    o.Add(new Vector2(r.xMin, c.y));
                    o.Add(new Vector2(c.x, r.yMin));
                    o.Add(new Vector2(r.xMax, c.y));
                    break;
                case ShapeKind.Square:
                    o.Add(new Vector2(r.xMax, r.yMax));
                    o.Add(new Vector2(r.xMin, r.yMax));
                    o.Add(new Vector2(r.xMin, r.yMin));
                    o.Add(new Vector2(r.xMax, r.yMin));
                    break;
                case ShapeKind.Circle:
                    const int sides = 48;
                    for (int i = 0; i < sides; i++) {
                        float a = i * Mathf.PI * 2f / sides;
                        o.Add(new Vector2(c.x + Mathf.Cos(a) * r.width * 0.5f, c.y + Mathf.Sin(a) * r.height * 0.5f));
                    }
                    break;
                case ShapeKind.Bar:
                    BarOutline(o);
                    break;
            }
            // The duplicates removed here would otherwise make zero-length edges whose normals are
            // not defined in Offset.
            Dedupe(o);
        }

        /*A bar's silhouette in rect pixels: the left and right ends follow their edges,
         *and t runs from the top of the rect to its bottom*/
        private float LeftX(float t) => _rect.xMin + EdgeX(_leftEdge, t);
        private float RightX(float t) => _rect.xMax - EdgeX(_rightEdge, t);
        private float YAt(float t) => Mathf.Lerp(_rect.yMax, _rect.yMin, t);

        private float StartInset() {
            // A negative FillStart means the fill starts at the leftmost point of the left edge,
            // capped at the rect width.
            if (_fillStart >= 0f) return _fillStart;
            float m = float.MaxValue;
            foreach (Vector2 p in _leftEdge) m = Mathf.Min(m, p.x);
            return Mathf.Min(m, _rect.width);
        }

        /// <summary>Right end of the fill: Fill of the span from the start inset to the
        /// right of the rect, less RightInset</summary>
        private float BarRightX() {
            float s = _rect.xMin + StartInset();
            // For example, a 100 px rect starting at 10 with Fill 0.5 and RightInset 2 ends at 10
            // + 90×0.5 − 2 = 53 px from the left.
            return s + (_rect.xMax - s) * _fill - _rightInset;
        }

        /// <summary>
        /// The t values gathered here are edge vertices, the top and bottom of the rect, and the
        /// points where an edge crosses x0 or x1. Between two neighbouring values, every boundary
        /// is linear, so a trapezoid fits exactly. Duplicates are allowed and are skipped later.
        /// </summary>
        private void Breakpoints(float x0, float x1) {
            _ts.Clear();
            _ts.Add(0f);
            _ts.Add(1f);
            foreach (Vector2 p in _leftEdge) _ts.Add(p.y);
            foreach (Vector2 p in _rightEdge) _ts.Add(p.y);
            AddCrossings(_leftEdge, true, x0);
            AddCrossings(_leftEdge, true, x1);
            AddCrossings(_rightEdge, false, x0);
            AddCrossings(_rightEdge, false, x1);
            _ts.Sort();
        }

        private void AddCrossings(Vector2[] e, bool left, float x) {
            // Infinite bounds never cross an edge, and skipping them avoids NaN interpolation.
            if (float.IsInfinity(x)) return;
            for (int i = 1; i < e.Length; i++) {
                float ax = left ? _rect.xMin + e[i - 1].x : _rect.xMax - e[i - 1].x;
                float bx = left ? _rect.xMin + e[i].x : _rect.xMax - e[i].x;
                // A product of zero or more means both ends are on the same side, or one touches
                // x, so the strict inequality avoids dividing by a zero-width segment.
                if ((ax - x) * (bx - x) >= 0f) continue;
                _ts.Add(Mathf.Lerp(e[i - 1].y, e[i].y, (x - ax) / (bx - ax)));
            }
        }

        /// <summary>Emit the region between the edges, clipped to [x0, x1], as strips whose
        /// corners all lie on breakpoints: exact against a silhouette that cannot be
        /// expressed as a convex polygon.</summary>
        private void BarBand(VertexHelper vh, float x0, float x1) {
            Breakpoints(x0, x1);
            for (int i = 0; i + 1 < _ts.Count; i++) {
                float ta = _ts[i], tb = _ts[i + 1];
                // Near-duplicate breakpoints would make degenerate strips.
                if (tb - ta < 1e-5f) continue;
                float la = Mathf.Max(LeftX(ta), x0), ra = Mathf.Min(RightX(ta), x1);
                float lb = Mathf.Max(LeftX(tb), x0), rb = Mathf.Min(RightX(tb), x1);
                if (ra <= la + 0.01f && rb <= lb + 0.01f) continue;
                // One side of the strip may be empty; clamp so it never turns inside out
                ra = Mathf.Max(ra, la);
                rb = Mathf.Max(rb, lb);
                float ya = YAt(ta), yb = YAt(tb);
                Quad(vh, new Vector2(la, ya), new Vector2(ra, ya), new Vector2(rb, yb), new Vector2(lb, yb));
            }
        }

        private void BarOutline(List<Vector2> o) {
            float r = BarRightX();
            Breakpoints(float.NegativeInfinity, r);
            // Down the right edge then back up the left, so Fan works unchanged
            for (int i = _ts.Count - 1; i >= 0; i--) {
                float t = _ts[i], l = LeftX(t);
                float xr = Mathf.Min(RightX(t), r);
                // Rows where the clipped right side falls left of the left edge are dropped. This
                // is what shortens the silhouette at low fill.
                if (xr < l - 0.01f) continue;
                o.Add(new Vector2(Mathf.Max(xr, l), YAt(t)));
            }
            for (int i = 0; i < _ts.Count; i++) {
                float t = _ts[i], l = LeftX(t);
                if (Mathf.Min(RightX(t), r) < l - 0.01f) continue;
                o.Add(new Vector2(l, YAt(t)));
            }
        }

        private void BarTicks(VertexHelper vh) {
            float s = _rect.xMin + StartInset();
            float w = _rect.xMax - s;
            float half = _tickWidth * 0.5f;
            foreach (float f in _ticks) {
                float c = s + w * f;
                BarBand(vh, c - half, c + half);
            }
        }

        /// <summary>An edge restricted to t0..t1, re-expressed in that range's own 0..1
        /// space and offset by addX</summary>
        public static Vector2[] SubEdge(Vector2[] edge, float t0, float t1, float addX) {
            // Endpoints at exactly t0 and t1 are always added by interpolation. Interior points
            // strictly between them are remapped, so the result always spans 0..1.
            var pts = new List<Vector2> { new Vector2(EdgeX(edge, t0) + addX, 0f) };
            foreach (Vector2 p in edge) {
                if (p.y <= t0 || p.y >= t1) continue;
                pts.Add(new Vector2(p.x + addX, (p.y - t0) / (t1 - t0)));
            }
            pts.Add(new Vector2(EdgeX(edge, t1) + addX, 1f));
            return pts.ToArray();
        }

        private static float EdgeX(Vector2[] e, float t) {
            // Outside the edge's t range the value is held at the nearest end point instead of
            // being extrapolated. The edge needs at least one point and must be ordered by t.
            if (t <= e[0].y) return e[0].x;
            for (int i = 1; i < e.Length; i++) {
                if (t <= e[i].y) return Mathf.Lerp(e[i - 1].x, e[i].x, Mathf.InverseLerp(e[i - 1].y, e[i].y, t));
            }
            return e[e.Length - 1].x;
        }

        private void Fan(VertexHelper vh, List<Vector2> p) {
            int center = vh.currentVertCount;
            foreach (Vector2 v in p) Vert(vh, v, GradientColor(v));
            // The fan pivots on the first vertex, which is only correct for convex polygons or
            // those star-shaped around that vertex.
            for (int i = 1; i + 1 < p.Count; i++) vh.AddTriangle(center, center + i, center + i + 1);
        }

        private void Ring(VertexHelper vh, List<Vector2> a, List<Vector2> b, Color ca, Color cb) {
            int n = a.Count;
            // Ring needs the two outlines to correspond point for point. Offset always produces
            // one output per input, and mismatched counts emit nothing.
            if (b.Count != n) return;
            int start = vh.currentVertCount;
            for (int i = 0; i < n; i++) {
                Vert(vh, a[i], ca);
                Vert(vh, b[i], cb);
            }
            for (int i = 0; i < n; i++) {
                // The modulo closes the ring by joining the last pair back to the first.
                int j = (i + 1) % n;
                int ao = start + i * 2, ai = ao + 1, bo = start + j * 2, bi = bo + 1;
                vh.AddTriangle(ao, bo, bi);
                vh.AddTriangle(ao, bi, ai);
            }
        }

        /*Offsets a convex, point-ordered polygon by [d] px along its vertex bisectors.
         *Positive d moves outward for counter-clockwise polygons; negative insets.*/
        private static void Offset(List<Vector2> p, float d, List<Vector2> o) {
            o.Clear();
            int n = p.Count;
            for (int i = 0; i < n; i++) {
                Vector2 prev = p[(i - 1 + n) % n], v = p[i], next = p[(i + 1) % n];
                Vector2 n0 = Normal(prev, v), n1 = Normal(v, next);
                Vector2 bis = (n0 + n1).normalized;
                // Opposite normals, where an edge folds back, cancel to zero. Using the next
                // edge's normal avoids a NaN direction.
                if (bis.sqrMagnitude < 1e-6f) bis = n1;
                // Dividing by the projection keeps the offset edges at distance d. The 0.35 floor
                // limits a sharp corner's spike to about 2.9×d.
                float prj = Mathf.Max(Vector2.Dot(bis, n1), 0.35f);
                o.Add(v + bis * (d / prj));
            }
        }

        private static Vector2 Normal(Vector2 a, Vector2 b) {
            Vector2 e = b - a;
            // This is the right-hand normal, which points outward for the counter-clockwise
            // outlines produced by BuildOutline.
            return new Vector2(e.y, -e.x).normalized;
        }

        /// <summary>Drops repeated neighbouring points (e.g. a bar with zero fill collapsing
        /// onto a line), including a last point that repeats the first.</summary>
        private static void Dedupe(List<Vector2> p) {
            for (int i = p.Count - 1; i > 0; i--) if ((p[i] - p[i - 1]).sqrMagnitude < 0.01f) p.RemoveAt(i);
            if (p.Count > 1 && (p[0] - p[p.Count - 1]).sqrMagnitude < 0.01f) p.RemoveAt(p.Count - 1);
        }

        /// <summary>Sutherland-Hodgman clip against the half-plane y &lt;= bound: keeps the
        /// part of the shape below the level, cut straight across.</summary>
        private static void ClipBelow(List<Vector2> p, float y, List<Vector2> o) {
            o.Clear();
            int n = p.Count;
            for (int i = 0; i < n; i++) {
                Vector2 a = p[i], b = p[(i + 1) % n];
                // Points exactly on the level count as inside, so a level at a vertex adds no
                // duplicate point.
                bool ain = a.y <= y, bin = b.y <= y;
                if (ain) o.Add(a);
                if (ain != bin) o.Add(Vector2.Lerp(a, b, (y - a.y) / (b.y - a.y)));
            }
        }

        private static void Copy(List<Vector2> from, List<Vector2> to) {
            to.Clear();
            to.AddRange(from);
        }

        private void Annulus(VertexHelper vh) {
            Vector2 c = _rect.center;
            float outer = Mathf.Min(_rect.width, _rect.height) * 0.5f;
            // For example, a RelativeThickness of 0.18 puts the inner radius at 82% of the outer
            // one. A value of 1 or more fills the whole disc.
            float inner = outer * (1f - Mathf.Clamp01(_relThickness));
            const int seg = 40;
            for (int i = 0; i < seg; i++) {
                float a0 = i * Mathf.PI * 2f / seg, a1 = (i + 1) * Mathf.PI * 2f / seg;
                Vector2 d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)), d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));
                Quad(vh, c + d0 * outer, c + d1 * outer, c + d1 * inner, c + d0 * inner);
            }
        }

        private void Plus(VertexHelper vh) {
            Vector2 c = _rect.center;
            float r = Mathf.Min(_rect.width, _rect.height) * 0.5f;
            // The full arm width is relThickness times the radius, clamped between 0.1r and r. The
            // 0.18 default gives arms 0.18r wide.
            float w = r * Mathf.Clamp(_relThickness * 2f, 0.1f, 1f) * 0.5f; // half-width of each bar
            Quad(vh, new Vector2(c.x - w, c.y + r), new Vector2(c.x + w, c.y + r), new Vector2(c.x + w, c.y - r), new Vector2(c.x - w, c.y - r));
            Quad(vh, new Vector2(c.x - r, c.y + w), new Vector2(c.x + r, c.y + w), new Vector2(c.x + r, c.y - w), new Vector2(c.x - r, c.y - w));
        }

        /*Two-step lightning flash, normalised to the bounding box: an upper triangle
         *pointing down-left and a lower one pointing down, overlapping in the middle.*/
        private void Bolt(VertexHelper vh) {
            Tri(vh, P(0.62f, 1f), P(0.12f, 0.42f), P(0.62f, 0.52f));
            Tri(vh, P(0.38f, 0.48f), P(0.88f, 0.58f), P(0.36f, 0f));
        }

        private Vector2 P(float nx, float ny) => new Vector2(_rect.xMin + _rect.width * nx, _rect.yMin + _rect.height * ny);

        private Color GradientColor(Vector2 p) {
            if (_gradient == GradientDirection.None) return color;
            float t = _gradient == GradientDirection.Horizontal
                ? Mathf.InverseLerp(_rect.xMin, _rect.xMax, p.x)
                : Mathf.InverseLerp(_rect.yMax, _rect.yMin, p.y); // 0 at the top
            return Color.Lerp(color, _color2, t);
        }

        private void Tri(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c) {
            int s = vh.currentVertCount;
            Vert(vh, a, GradientColor(a)); Vert(vh, b, GradientColor(b)); Vert(vh, c, GradientColor(c));
            vh.AddTriangle(s, s + 1, s + 2);
        }

        private void Quad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d) {
            int s = vh.currentVertCount;
            Vert(vh, a, GradientColor(a)); Vert(vh, b, GradientColor(b));
            Vert(vh, c, GradientColor(c)); Vert(vh, d, GradientColor(d));
            vh.AddTriangle(s, s + 1, s + 2);
            vh.AddTriangle(s, s + 2, s + 3);
        }

        private static void Vert(VertexHelper vh, Vector2 p, Color c) {
            UIVertex u = UIVertex.simpleVert;
            u.position = p;
            u.color = c;
            vh.AddVert(u);
        }
    }
}
