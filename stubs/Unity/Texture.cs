// Stand-in for the Unity engine's textures, sprites, render textures, materials, fonts, canvases,
// cameras and RectTransformUtility. Textures hold real pixels (row 0 at the bottom, as in the
// engine); a blit samples them bilinearly. PNG decoding is handed on to StbImageSharp.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        internal Color32[] Pixels;

        // Bilinear sample at UV (0..1), clamped.
        internal Color Sample(float u, float v)
        {
            float x = Mathf.Clamp(u * width - 0.5f, 0, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0, height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            float fx = x - x0, fy = y - y0;
            Color P(int px, int py) => Pixels[py * width + px];
            return Color.Lerp(Color.Lerp(P(x0, y0), P(x1, y0), fx), Color.Lerp(P(x0, y1), P(x1, y1), fx), fy);
        }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            Pixels = new Color32[width * height];
        }
        /// <summary>
        /// Always readable in this stub, whereas a Unity texture can be made non-readable.
        /// </summary>
        public bool isReadable => true;

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public Color[] GetPixels() => Array.ConvertAll(Pixels, c => (Color)c);
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) => Pixels[y * width + x] = c;
        public void SetPixels32(Color32[] px)
        {
            if (px.Length != Pixels.Length) throw new ArgumentException("SetPixels32: wrong pixel count");
            Array.Copy(px, Pixels, px.Length);
        }
        public void SetPixels(Color[] px) => SetPixels32(Array.ConvertAll(px, c => (Color32)c));
        /// <summary>
        /// Apply does nothing here, so Blit already sees pixels set without it. In Unity, changes
        /// reach the GPU only on Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int w, int h)
        {
            width = w; height = h;
            Pixels = new Color32[w * h];
            return true;
        }

        // Reads from the active render texture into this texture at (x, y).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active render texture this stub throws, where Unity reads from the screen.
            var rt = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels: no active render texture");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                        Pixels[dy * width + dx] = rt.Pixels[sy * rt.width + sx];
                }
        }

        // PNG (or any format StbImageSharp reads) into the texture; the image's top row becomes the top.
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            // Any format StbImageSharp decodes is accepted, where Unity's LoadImage takes only PNG
            // and JPG.
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Reinitialize(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    Pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// markNonReadable is ignored, where Unity makes the texture non-readable when it is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data);
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int w, int h, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            width = w; height = h;
            Pixels = new Color32[w * h];
        }
        /// <summary>
        /// Every call makes a new render texture, where Unity reuses pooled ones.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32) => new RenderTexture(w, h, depth, format);
        public static void ReleaseTemporary(RenderTexture rt) { if (active == rt) active = null; }
        public void Release() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);

        // Each destination pixel samples the source at offset + scale * uv.
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            // Unlike Unity, this blit leaves RenderTexture.active unchanged. It always samples
            // bilinearly with clamping, ignoring the source's filterMode and wrapMode.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    float u = offset.x + scale.x * (x + 0.5f) / dest.width;
                    float v = offset.y + scale.y * (y + 0.5f) / dest.height;
                    dest.Pixels[y * dest.width + x] = source.Sample(u, v);
                }
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color background)
        {
            var rt = RenderTexture.active;
            if (rt != null && clearColor) Array.Fill(rt.Pixels, (Color32)background);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            var s = Create(texture, rect, pivot, pixelsPerUnit);
            s.border = border;
            return s;
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Shader : Object
    {
        /// <summary>
        /// An unknown name still gives a shader in this stub; Unity returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source._props) _props[kv.Key] = kv.Value; name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        public void SetFloat(string n, float v) => _props[n] = v;
        public float GetFloat(string n) => _props.TryGetValue(n, out var v) ? (float)v : 0f;
        public void SetColor(string n, Color c) => _props[n] = c;
        public Color GetColor(string n) => _props.TryGetValue(n, out var v) ? (Color)v : Color.white;
        /// <summary>
        /// Always true here, where Unity checks the material's shader for the property.
        /// </summary>
        public bool HasProperty(string n) => true;
        public void EnableKeyword(string k) => _props["kw:" + k] = true;
        public void DisableKeyword(string k) => _props.Remove("kw:" + k);
        public bool IsKeywordEnabled(string k) => _props.ContainsKey("kw:" + k);
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string path) { name = System.IO.Path.GetFileNameWithoutExtension(path); Path = path; }
        public string Path { get; }
        /// <summary>
        /// Always empty in this stub, where Unity lists the installed system fonts.
        /// </summary>
        public static string[] GetPathsToOSFonts() => Array.Empty<string>();
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; set; }

        // A camera that looks straight at the canvas plane: world units are screen pixels.
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.gameObject.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
        public static void ForceUpdateCanvases() => Host.RebuildCanvases();
    }

    // Screen space is the world space of an overlay canvas: (0,0) at the bottom left, in pixels.
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 world) => cam != null ? (Vector2)cam.WorldToScreenPoint(world) : (Vector2)world;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen, Camera cam, out Vector2 local)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screen) : (Vector3)screen;
            Vector3 p = rect.InverseTransformPoint(new Vector3(world.x, world.y, rect.position.z));
            local = new Vector2(p.x, p.y);
            // Always true here; Unity returns false when the screen point's ray misses the
            // rectangle's plane.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screen, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screen, cam, out var local);
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
