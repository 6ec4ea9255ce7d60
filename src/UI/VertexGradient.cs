using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI {
    /// <summary>A vertical two-colour gradient for any Graphic. It splits each
    /// triangle at the ramp boundary, so the ramp starts exactly where the
    /// ramp says rather than wherever the vertices happen to sit.</summary>
    public class VertexGradient : BaseMeshEffect {
        public Color Bottom = Color.white;
        public Color Top = Color.white;
        /// <summary>Share of the height, measured from the top, that the ramp
        /// covers. 1 = whole height (a plain vertical gradient), 0.5 = a flat
        /// Bottom colour in the lower half then a ramp to Top, small values give
        /// a mostly uniform colour with a short ramp.</summary>
        public float Ramp = 1f;

        /// <summary>
        /// Scratch buffers shared by every instance, so rebuilds allocate nothing. Their contents
        /// only live within one ModifyMesh call.
        /// </summary>
        private static readonly List<UIVertex> _in = new List<UIVertex>();
        private static readonly List<UIVertex> _out = new List<UIVertex>();
        private static readonly List<UIVertex> _poly = new List<UIVertex>(8);
        private static readonly List<UIVertex> _part = new List<UIVertex>(8);

        public override void ModifyMesh(VertexHelper vh) {
            if (!IsActive() || vh.currentVertCount == 0) { return; }
            vh.GetUIVertexStream(_in);
            float min = float.MaxValue, max = float.MinValue;
            foreach (var v in _in) {
                if (v.position.y < min) { min = v.position.y; }
                if (v.position.y > max) { max = v.position.y; }
            }
            // The floor keeps the divide in Colored away from zero, so a Ramp of 0 acts as 0.05.
            float ramp = Mathf.Clamp(Ramp, 0.05f, 1f);
            // Cut height in mesh units: with y running from 0 to 100 and ramp 0.5, split is 50.
            float split = max - (max - min) * ramp;
            _out.Clear();
            for (int i = 0; i + 2 < _in.Count; i += 3) {
                // A full ramp puts the cut on the bottom edge, so triangles pass through uncut.
                if (ramp >= 0.999f) {
                    for (int k = 0; k < 3; k++) { _out.Add(Colored(_in[i + k], min, max, ramp)); }
                    continue;
                }
                _poly.Clear();
                _poly.Add(_in[i]); _poly.Add(_in[i + 1]); _poly.Add(_in[i + 2]);
                // Clip returns the shared _part buffer, so each half must be emitted before the
                // next Clip call clears it.
                Emit(Clip(_poly, split, true), min, max, ramp);
                Emit(Clip(_poly, split, false), min, max, ramp);
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(_out);
        }

        /// <summary>One half of a triangle, cut at the split level. A vertex on
        /// the cut line sits in both halves; a half left with fewer than three
        /// vertices emits nothing.</summary>
        private static List<UIVertex> Clip(List<UIVertex> p, float y, bool below) {
            _part.Clear();
            int n = p.Count;
            for (int i = 0; i < n; i++) {
                var a = p[i];
                var b = p[(i + 1) % n];
                bool ain = below ? a.position.y <= y : a.position.y >= y;
                bool bin = below ? b.position.y <= y : b.position.y >= y;
                if (ain) { _part.Add(a); }
                if (ain != bin) {
                    // Only reached when a and b lie on opposite sides of the cut, so their heights
                    // differ and the divide is safe.
                    float t = (y - a.position.y) / (b.position.y - a.position.y);
                    var m = a;
                    m.position = Vector3.Lerp(a.position, b.position, t);
                    m.uv0 = Vector4.Lerp(a.uv0, b.uv0, t);
                    _part.Add(m);
                }
            }
            return _part;
        }

        private void Emit(List<UIVertex> poly, float min, float max, float ramp) {
            // Fan from the first vertex. A clipped triangle stays convex, so four vertices give
            // two valid triangles.
            for (int i = 1; i + 1 < poly.Count; i++) {
                _out.Add(Colored(poly[0], min, max, ramp));
                _out.Add(Colored(poly[i], min, max, ramp));
                _out.Add(Colored(poly[i + 1], min, max, ramp));
            }
        }

        private UIVertex Colored(UIVertex v, float min, float max, float ramp) {
            float t = Mathf.InverseLerp(min, max, v.position.y);
            // Heights below the ramp's share stay Bottom. With ramp 0.5, a vertex at 75% height
            // gets t = 0.5, midway between the colours.
            t = Mathf.Clamp01((t - (1f - ramp)) / ramp);
            v.color = Color.Lerp(Bottom, Top, t);
            return v;
        }
    }
}
