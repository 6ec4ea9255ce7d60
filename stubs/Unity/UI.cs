// Stand-in for UnityEngine.UI: Graphic/MaskableGraphic with a real mesh rebuild (OnPopulateMesh,
// then each BaseMeshEffect.ModifyMesh in component order), VertexHelper, UIVertex, Image (fill),
// Shadow, CanvasGroup, CanvasRenderer, the layout groups, LayoutElement and ContentSizeFitter.
// Not the engine: nothing is rendered, the built meshes are kept for inspection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255), normal = new Vector3(0, 0, -1), tangent = new Vector4(1, 0, 0, -1) };
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private float _alpha = 1f;
        public void SetAlpha(float a) => _alpha = a;
        public float GetAlpha() => _alpha;
        public Color GetColor() => new Color(1, 1, 1, _alpha);
        /// <summary>
        /// Only the alpha is kept, so GetColor's RGB is always white; Unity's CanvasRenderer keeps
        /// the whole color.
        /// </summary>
        public void SetColor(Color c) => _alpha = c.a;
        public bool cull { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public interface IMeshModifier { void ModifyMesh(VertexHelper vh); }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _verts.Count;
        public int currentIndexCount => _indices.Count;
        public IReadOnlyList<UIVertex> Vertices => _verts;
        public IReadOnlyList<int> Indices => _indices;

        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void AddVert(UIVertex v) => _verts.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) =>
            AddVert(new UIVertex { position = position, color = color, uv0 = uv0, normal = new Vector3(0, 0, -1), tangent = new Vector4(1, 0, 0, -1) });
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, (Vector4)uv0);
        public void AddTriangle(int a, int b, int c) { _indices.Add(a); _indices.Add(b); _indices.Add(c); }
        public void PopulateUIVertex(ref UIVertex v, int i) => v = _verts[i];
        public void SetUIVertex(UIVertex v, int i) => _verts[i] = v;

        // The mesh as a triangle list: three vertices a triangle.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in _indices) stream.Add(_verts[i]);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> stream)
        {
            int start = _verts.Count;
            _verts.AddRange(stream);
            for (int i = 0; i < stream.Count; i++) _indices.Add(start + i);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = _verts.Count;
            _verts.AddRange(verts);
            foreach (int i in indices) _indices.Add(start + i);
        }

        public void Dispose() { }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> _all = new List<Graphic>();
        private Color _color = Color.white;
        private bool _dirty = true;
        private Rect _builtRect;

        static Graphic() { Host.WillRenderCanvases += RebuildAll; }

        public virtual Color color { get => _color; set { if (_color == value) return; _color = value; SetVerticesDirty(); } }
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => (RectTransform)transform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>The last mesh built: vertices and triangle indices, in the graphic's local space.</summary>
        public readonly List<UIVertex> MeshVertices = new List<UIVertex>();
        public readonly List<int> MeshIndices = new List<int>();
        public int RebuildCount { get; private set; }

        public Rect GetPixelAdjustedRect() => rectTransform.rect;
        public virtual void SetVerticesDirty() => _dirty = true;
        public virtual void SetMaterialDirty() { }
        public virtual void SetAllDirty() => _dirty = true;
        /// <summary>
        /// The alpha is set at once and duration and ignoreTimeScale are ignored, where Unity fades
        /// over the duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        protected override void OnEnable() { if (!_all.Contains(this)) _all.Add(this); SetAllDirty(); }
        protected override void OnDisable() => _all.Remove(this);
        protected override void OnDestroy() => _all.Remove(this);

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Builds the mesh now: OnPopulateMesh, then every enabled mesh effect in component order.</summary>
        public void Rebuild()
        {
            _dirty = false;
            _builtRect = rectTransform.rect;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var m in gameObject.GetComponents<IMeshModifier>())
                if (!(m is Behaviour b) || b.enabled) m.ModifyMesh(vh);
            MeshVertices.Clear();
            MeshVertices.AddRange(vh.Vertices);
            MeshIndices.Clear();
            MeshIndices.AddRange(vh.Indices);
            RebuildCount++;
        }

        private static void RebuildAll()
        {
            LayoutGroup.RunLayout();
            foreach (var g in _all.ToList())
            {
                if (g.destroyed || !g.isActiveAndEnabled) continue;
                Rect r = g.rectTransform.rect;
                if (g._dirty || r.size != g._builtRect.size || r.position != g._builtRect.position) g.Rebuild();
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }

        private Sprite _sprite;
        private Type _type;
        private FillMethod _fillMethod = FillMethod.Radial360;
        private float _fillAmount = 1f;
        private int _fillOrigin;

        public Sprite sprite { get => _sprite; set { if (_sprite == value) return; _sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type { get => _type; set { _type = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => _fillMethod; set { _fillMethod = value; SetVerticesDirty(); } }
        public float fillAmount { get => _fillAmount; set { float v = Mathf.Clamp01(value); if (v == _fillAmount) return; _fillAmount = v; SetVerticesDirty(); } }
        public int fillOrigin { get => _fillOrigin; set { _fillOrigin = value; SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => _sprite != null ? _sprite.texture : null;

        /// <summary>
        /// Sliced and Tiled types draw the same single quad as Simple in this stub, whereas Unity
        /// builds nine-slice and tiled meshes for them.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            if (preserveAspect && _sprite != null && _sprite.rect.height > 0)
            {
                float aspect = _sprite.rect.width / _sprite.rect.height;
                if (r.width / r.height > aspect) { float w = r.height * aspect; r.x += (r.width - w) * rectTransform.pivot.x; r.width = w; }
                else { float h = r.width / aspect; r.y += (r.height - h) * rectTransform.pivot.y; r.height = h; }
            }
            // UVs run over the whole texture regardless of the sprite's rect, while Unity uses the
            // sprite's own UV rectangle within its texture.
            float u0 = 0, v0 = 0, u1 = 1, v1 = 1;
            // Linear fills cut the quad; radial fills are kept as a whole quad (the amount is still held).
            if (_type == Type.Filled && _fillMethod == FillMethod.Horizontal)
            {
                if (_fillOrigin == (int)OriginHorizontal.Left) { r.width *= _fillAmount; u1 = _fillAmount; }
                else { r.xMin = r.xMax - r.width * _fillAmount; u0 = 1 - _fillAmount; }
            }
            else if (_type == Type.Filled && _fillMethod == FillMethod.Vertical)
            {
                if (_fillOrigin == (int)OriginVertical.Bottom) { r.height *= _fillAmount; v1 = _fillAmount; }
                else { r.yMin = r.yMax - r.height * _fillAmount; v0 = 1 - _fillAmount; }
            }
            vh.Clear();
            if (_type == Type.Filled && _fillAmount <= 0f) return;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(u0, v0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(u0, v1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(u1, v1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(u1, v0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        /// <summary>
        /// uvRect is stored but never used: the mesh is Graphic's default quad with UVs 0 to 1,
        /// unlike Unity's RawImage.
        /// </summary>
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
        protected override void OnEnable() { graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); }
    }

    // A copy of the mesh, offset and tinted, drawn beneath the original.
    public class Shadow : BaseMeshEffect
    {
        private Color _effectColor = new Color(0, 0, 0, 0.5f);
        private Vector2 _effectDistance = new Vector2(1, -1);
        public Color effectColor { get => _effectColor; set { _effectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => _effectDistance; set { _effectDistance = value; graphic?.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get; set; } = true;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            var output = new List<UIVertex>();
            AddShadowCopy(stream, output, _effectDistance);
            output.AddRange(stream);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }

        protected void AddShadowCopy(List<UIVertex> source, List<UIVertex> output, Vector2 offset)
        {
            foreach (var v in source)
            {
                var s = v;
                s.position = v.position + (Vector3)offset;
                Color32 c = _effectColor;
                if (useGraphicAlpha) c.a = (byte)(c.a * v.color.a / 255);
                s.color = c;
                output.Add(s);
            }
        }
    }

    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            var output = new List<UIVertex>();
            foreach (var d in new[] { effectDistance, new Vector2(effectDistance.x, -effectDistance.y), new Vector2(-effectDistance.x, effectDistance.y), -effectDistance })
                AddShadowCopy(stream, output, d);
            output.AddRange(stream);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        /// <summary>
        /// The layout here reads only preferredWidth, preferredHeight and ignoreLayout. The min and
        /// flexible sizes, which Unity's layout uses, have no effect.
        /// </summary>
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        /// <summary>
        /// These fits act only on an object that also has a LayoutGroup, and MinSize does nothing.
        /// Unity's ContentSizeFitter sizes any layout element and supports MinSize.
        /// </summary>
        public FitMode verticalFit { get; set; }
    }

    // Children placed in a row or a column, their sizes taken from LayoutElement or the text's
    // preferred size when the group controls them; ContentSizeFitters size to the content.
    public abstract class LayoutGroup : UIBehaviour
    {
        private static readonly List<LayoutGroup> _groups = new List<LayoutGroup>();
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
        protected abstract int Axis { get; }

        protected override void OnEnable() { if (!_groups.Contains(this)) _groups.Add(this); }
        protected override void OnDisable() => _groups.Remove(this);
        protected override void OnDestroy() => _groups.Remove(this);

        internal static float Preferred(RectTransform rt, int axis)
        {
            var le = rt.GetComponent<LayoutElement>();
            float v = le == null ? -1 : axis == 0 ? le.preferredWidth : le.preferredHeight;
            if (v >= 0) return v;
            var group = rt.GetComponent<LayoutGroup>();
            if (group != null) return group.Content(axis);
            var e = rt.GetComponent<ILayoutElement>();
            if (e != null) return axis == 0 ? e.preferredWidth : e.preferredHeight;
            // A child with no LayoutElement, group or ILayoutElement falls back to its own
            // sizeDelta, where Unity's layout would read a preferred size of 0. Image is not an
            // ILayoutElement here, so it falls back too, while Unity's Image reports its sprite's
            // size.
            return rt.sizeDelta[axis];
        }

        private List<RectTransform> Children() => transform.Children.OfType<RectTransform>()
            .Where(c => c.gameObject.activeSelf && !(c.GetComponent<LayoutElement>()?.ignoreLayout ?? false)).ToList();

        private float Content(int axis)
        {
            var kids = Children();
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            if (axis == Axis)
                return pad + kids.Sum(k => Preferred(k, axis)) + spacing * Math.Max(0, kids.Count - 1);
            return pad + (kids.Count == 0 ? 0 : kids.Max(k => Preferred(k, axis)));
        }

        private void Arrange()
        {
            var rt = (RectTransform)transform;
            var fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null)
            {
                var size = rt.sizeDelta;
                if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) size.x = Content(0);
                if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) size.y = Content(1);
                rt.sizeDelta = size;
            }
            Rect r = rt.rect;
            int main = Axis, cross = 1 - Axis;
            float along = main == 0 ? r.xMin + padding.left : r.yMax - padding.top;
            var kids = Children();
            if (reverseArrangement) kids.Reverse();
            // Along the main axis: left to right, or top to bottom.
            float total = Content(main) - (main == 0 ? padding.horizontal : padding.vertical);
            float room = (main == 0 ? r.width - padding.horizontal : r.height - padding.vertical) - total;
            int h = (int)childAlignment % 3, v = (int)childAlignment / 3; // 0 left/upper .. 2 right/lower
            along += (main == 0 ? h : v) * 0.5f * Math.Max(0, room) * (main == 0 ? 1 : -1);
            foreach (var k in kids)
            {
                // The main axis never force-expands: childForceExpandWidth/Height affect only the
                // cross axis, and childScaleWidth/Height are ignored. Unity shares leftover space
                // among expanding children and can size by child scale.
                float sMain = (main == 0 ? childControlWidth : childControlHeight) ? Preferred(k, main) : k.sizeDelta[main];
                float crossRoom = cross == 0 ? r.width - padding.horizontal : r.height - padding.vertical;
                bool expandCross = cross == 0 ? childForceExpandWidth && childControlWidth : childForceExpandHeight && childControlHeight;
                float sCross = expandCross ? crossRoom : (cross == 0 ? childControlWidth : childControlHeight) ? Preferred(k, cross) : k.sizeDelta[cross];
                k.anchorMin = k.anchorMax = new Vector2(0, 1);
                var size = new Vector2();
                size[main] = sMain; size[cross] = sCross;
                k.sizeDelta = size;
                float crossPos = cross == 0
                    ? padding.left + (crossRoom - sCross) * h * 0.5f + sCross * k.pivot.x
                    : -padding.top - (crossRoom - sCross) * v * 0.5f - sCross * (1 - k.pivot.y);
                float mainPos = main == 0 ? along - r.xMin + sMain * k.pivot.x : along - r.yMax - sMain * (1 - k.pivot.y);
                var pos = new Vector2();
                pos[main] = mainPos; pos[cross] = crossPos;
                // Positions are measured from the parent's top-left corner (the children's anchor).
                k.anchoredPosition = pos;
                along += (main == 0 ? 1 : -1) * (sMain + spacing);
            }
        }

        internal static void RunLayout()
        {
            // Innermost groups first, so outer groups see their children's final sizes.
            foreach (var g in _groups.Where(g => g.isActiveAndEnabled).OrderByDescending(g => Depth(g.transform)).ToList())
                g.Arrange();
        }

        private static int Depth(Transform t) { int d = 0; for (; t != null; t = t.parent) d++; return d; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override int Axis => 0; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override int Axis => 1; }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Lays out every active group, not just rt's subtree, and MarkLayoutForRebuild does
        /// nothing. Graphic.RebuildAll runs the layout again before each canvas rebuild.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform rt) => LayoutGroup.RunLayout();
        public static void MarkLayoutForRebuild(RectTransform rt) { }
    }
}
