using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI;

/// <summary>Trims a Graphic's mesh at a horizontal cut line placed at the given
/// fraction of the drawn rect's height (the drawn area inside a preserveAspect Image),
/// keeping only what lies above the line.</summary>
public class LevelFloor : BaseMeshEffect
{
    private float _floor;

    public float Floor
    {
        get => _floor;
        set
        {
            value = Mathf.Clamp01(value);
            if (Mathf.Approximately(value, _floor)) return;
            _floor = value;
            // Marking vertices dirty rebuilds the mesh, which runs ModifyMesh again with the new
            // cut.
            if (graphic != null) graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        // A floor of 0 keeps everything, so the mesh is left untouched.
        if (!IsActive() || _floor <= 0f || vh.currentVertCount == 0) return;

        // Example: drawn yMin -50, height 100, floor 0.3 give cutY = -20.
        float cutY = DrawnRect().yMin + DrawnRect().height * _floor;

        // The stream is a flat triangle list, three vertices per triangle, hence the step of 3.
        vh.GetUIVertexStream(_in);
        _out.Clear();
        for (int t = 0; t + 2 < _in.Count; t += 3)
        {
            _poly.Clear();
            _poly.Add(_in[t]); _poly.Add(_in[t + 1]); _poly.Add(_in[t + 2]);
            _part.Clear();
            for (int i = 0; i < 3; i++)
            {
                UIVertex a = _poly[i], b = _poly[(i + 1) % 3];
                bool ain = a.position.y >= cutY, bin = b.position.y >= cutY;
                if (ain) _part.Add(a);
                if (ain != bin)
                {
                    float k = (cutY - a.position.y) / (b.position.y - a.position.y);
                    // Only position, uv0 and colour are interpolated. All other vertex fields are
                    // taken from a.
                    UIVertex v = a;
                    v.position = Vector3.Lerp(a.position, b.position, k);
                    v.uv0 = Vector4.Lerp(a.uv0, b.uv0, k);
                    v.color = Color.Lerp(a.color, b.color, k);
                    _part.Add(v);
                }
            }
            // A clipped triangle keeps 0, 3 or 4 points, fanned into 0, 1 or 2 triangles.
            for (int i = 1; i + 1 < _part.Count; i++) { _out.Add(_part[0]); _out.Add(_part[i]); _out.Add(_part[i + 1]); }
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(_out);
    }

    /// <summary>The rect a preserveAspect Image actually draws: the transform rect,
    /// unless the Image preserves its sprite's aspect, then the centred rect of that aspect.</summary>
    private Rect DrawnRect()
    {
        Rect r = ((RectTransform)transform).rect;
        Image img = graphic as Image;
        if (img == null || img.sprite == null || !img.preserveAspect) return r;
        Vector2 sz = img.sprite.rect.size;
        if (sz.x <= 0f || sz.y <= 0f || r.width <= 0f || r.height <= 0f) return r;
        float native = sz.x / sz.y;
        // Example: a 200x100 rect with a square sprite is wider than the sprite. The drawn width
        // is 100, centred on x.
        if (r.width / r.height > native)
        {
            float w = r.height * native;
            return new Rect(r.center.x - w / 2f, r.yMin, w, r.height);
        }
        float h = r.width / native;
        return new Rect(r.xMin, r.center.y - h / 2f, r.width, h);
    }

    private readonly static List<UIVertex> _in = new List<UIVertex>();
    private readonly static List<UIVertex> _out = new List<UIVertex>();
    private readonly static List<UIVertex> _poly = new List<UIVertex>(8);
    private readonly static List<UIVertex> _part = new List<UIVertex>(8);
}
