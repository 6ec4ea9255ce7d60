using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValHUD.UI;

/// <summary>
/// Glow and outline bitmaps for the stat icons, built on the CPU from the icon's alpha.
/// A bitmap is computed ONCE, cached by icon and setting, and then drawn as an ordinary sprite.
/// </summary>
internal static class IconGlow
{
    /// <summary>The glow's read-back size on the icon's longer side, in texels, before padding.</summary>
    private const int Inner = 64;

    /// <summary>Bumped on every re-validation; bitmaps go when unused for one pass.</summary>
    private static int _generation;

    /// <summary>The outline's read-back size on the icon's longer side, in texels, before padding.</summary>
    private const int OutlineInner = 128;

    public static void NewGeneration()
    {
        // Entries used in this pass or the one before survive. One last used at generation 5 stays
        // through the bump to 6 and goes at 7.
        _generation++;
        // The cache is not discarded wholesale: a bitmap goes only when nothing has used it
        // for a whole pass, so settings that are nudged repeatedly do not rebuild it each time.
        List<string> stale = null;
        foreach (var kv in _cache)
        {
            if (kv.Value.Generation < _generation - 1)
            {
                (stale ??= new List<string>()).Add(kv.Key);
            }
        }
        if (stale == null)
        {
            return;
        }
        // Removal happens after the scan, because a Dictionary cannot change while it is
        // enumerated.
        foreach (string key in stale)
        {
            Free(_cache[key].Result);
            _cache.Remove(key);
        }
    }

    private static bool TryCached(string key, out Result result)
    {
        // An entry without a sprite, from a failed build or a destroyed sprite, counts as a miss
        // and is built again.
        if (_cache.TryGetValue(key, out Entry entry) && entry.Result.Sprite != null)
        {
            entry.Generation = _generation;
            // Entry is a struct, so the refreshed generation has to be written back.
            _cache[key] = entry;
            result = entry.Result;
            return true;
        }
        result = default;
        return false;
    }

    private static void Store(string key, Result result)
    {
        _cache[key] = new Entry { Result = result, Generation = _generation };
    }

    private static void Free(Result r)
    {
        if (r.Sprite == null)
        {
            return;
        }
        // The texture is taken before the sprite is destroyed; it cannot be reached through the
        // sprite afterwards.
        Texture2D tex = r.Sprite.texture;
        UnityEngine.Object.Destroy(r.Sprite);
        if (tex != null)
        {
            UnityEngine.Object.Destroy(tex);
        }
    }

    /// <summary>The on-screen size for a <paramref name="box"/>-tall box, keeping the icon's own shape.</summary>
    public static Vector2 DrawnSize(Sprite s, float box)
    {
        if (s == null)
        {
            return new Vector2(box, box);
        }
        // The longer side is scaled to box: a 200 x 100 sprite in a 32 box is drawn 32 x 16.
        float aspect = s.rect.width / Mathf.Max(s.rect.height, 1f);
        return aspect >= 1f ? new Vector2(box, box / aspect) : new Vector2(box * aspect, box);
    }

    /// <summary>
    /// The icon's own shape, grown by a ring around it: its alpha spread over a disc. The
    /// width is <paramref name="widthFraction"/> of the longer side, 1 to 24 texels at the
    /// outline's read-back size. Colour is the caller's to pick.
    /// </summary>
    public static Result Outline(Sprite icon, float widthFraction)
    {
        if (icon == null || widthFraction <= 0f)
        {
            return default;
        }
        // At the 128-texel read-back, a width fraction of 0.1 gives 13 texels; the result is
        // clamped to 1..24.
        int radius = Mathf.Clamp(Mathf.RoundToInt(widthFraction * OutlineInner), 1, 24);
        // Colour is not in the key: the bitmap is white and tinted by its image, so one bitmap
        // serves every colour.
        string key = "outline|" + icon.GetInstanceID() + "|" + radius;
        if (TryCached(key, out Result cached))
        {
            return cached;
        }
        Result built = default;
        try
        {
            built = BuildOutline(icon, radius);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"ValHUD: could not make the outline for icon \"{icon.name}\" ({e.Message}).");
        }
        // The result is stored even when the build failed; TryCached treats that empty result as a
        // miss.
        Store(key, built);
        return built;
    }

    private static Result BuildOutline(Sprite icon, int r)
    {
        Rect src = icon.textureRect;
        Texture2D tex = icon.texture;
        if (tex == null || src.width < 1f || src.height < 1f)
        {
            return default;
        }

        Size(src, OutlineInner, out int w, out int h);
        float[] alpha = ReadAlpha(tex, src, w, h);

        // A `r`-texel ring added to every side, so the outline is never cut off.
        int pad = r + 1;
        int W = w + pad * 2, H = h + pad * 2;
        float[] mask = new float[W * H];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                mask[(y + pad) * W + (x + pad)] = alpha[y * w + x];
            }
        }

        // The offsets inside the circle, and how much of each is still ON the circle.
        List<int> dx = new(), dy = new();
        List<float> wt = new();
        for (int oy = -r; oy <= r; oy++)
        {
            for (int ox = -r; ox <= r; ox++)
            {
                // Half a texel deeper than `r`, so a one-texel circle still shows a ring.
                float cov = Mathf.Clamp01(r + 0.5f - Mathf.Sqrt(ox * ox + oy * oy));
                if (cov > 0f)
                {
                    dx.Add(ox);
                    dy.Add(oy);
                    wt.Add(cov);
                }
            }
        }
        int n = wt.Count;
        int[] ddx = dx.ToArray(), ddy = dy.ToArray();
        float[] ww = wt.ToArray();

        float[] max = new float[W * H];
        // Only the unpadded area is read, since the padding holds zero alpha. With pad = r + 1,
        // every offset stays inside the array.
        for (int y = pad; y < pad + h; y++)
        {
            for (int x = pad; x < pad + w; x++)
            {
                float sa = mask[y * W + x];
                if (sa <= 0f)
                {
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    int k = (y + ddy[i]) * W + x + ddx[i];
                    float v = sa * ww[i];
                    // Taking the maximum rather than a sum dilates the shape. Overlapping discs
                    // never exceed their strongest source, so alpha stays within 0..1.
                    if (v > max[k])
                    {
                        max[k] = v;
                    }
                }
            }
        }

        // White, so the image drawing it tints it with its own colour.
        var px = new Color32[W * H];
        for (int i = 0; i < px.Length; i++)
        {
            px[i] = new Color32(255, 255, 255, (byte)(max[i] * 255f));
        }
        return Finish(px, W, H, w, h, "ValHUD outline " + icon.name);
    }

    /// <summary>The glow bitmap's own size: the icon's aspect, <paramref name="inner"/> on its longer side.</summary>
    private static void Size(Rect src, int inner, out int w, out int h)
    {
        float aspect = src.width / src.height;
        // Thin icons keep at least 4 texels across; a 100 x 50 source at 128 gives 128 x 64.
        w = aspect >= 1f ? inner : Mathf.Max(4, Mathf.RoundToInt(inner * aspect));
        h = aspect >= 1f ? Mathf.Max(4, Mathf.RoundToInt(inner / aspect)) : inner;
    }

    private static Result Finish(Color32[] px, int W, int H, int w, int h, string name)
    {
        var tex = new Texture2D(W, H, TextureFormat.RGBA32, false) { name = name };
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        // DontUnloadUnusedAsset keeps Resources.UnloadUnusedAssets from destroying cached bitmaps,
        // which is why Free destroys them explicitly.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        tex.SetPixels32(px);
        // Apply with makeNoLongerReadable drops the CPU copy once uploaded; this class never reads
        // these pixels back.
        tex.Apply(false, true);

        // A 64-wide bitmap padded to 84 gets Scale.x = 84 / 64 = 1.3125.
        var sprite = Sprite.Create(tex, new Rect(0f, 0f, W, H), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;

        // The bitmap extends (pad*2) texels further along each side, so its on-screen
        // rect is bigger by exactly that ratio.
        return new Result { Sprite = sprite, Scale = new Vector2((float)W / w, (float)H / h) };
    }

    /// <summary>
    /// The glow for an ASSET, built once and cached while it stays referenced.
    /// </summary>
    public static Result For(Sprite icon, float radiusFraction, float intensity)
    {
        if (icon == null)
        {
            return default;
        }
        // The radius is in texels of the 64-texel read-back, clamped to 1..64, and it also becomes
        // the padding on each side.
        int radius = Mathf.Clamp(Mathf.RoundToInt(radiusFraction * Inner), 1, Inner);

        // Intensity is kept in steps of 0.05, so small nudges of the value do not
        // rebuild - and free - a texture on every change.
        int bright = Mathf.RoundToInt(Mathf.Clamp(intensity, 0f, 3f) * 20f);
        // Intensity enters the key as its step count, so 1.03 becomes 21 and is built as 1.05.
        string key = icon.GetInstanceID() + "|" + radius + "|" + bright;
        if (TryCached(key, out Result cached))
        {
            return cached;
        }
        Result built = default;
        try
        {
            // Building from bright / 20 means two intensities sharing a key also draw identically.
            built = Build(icon, radius, bright / 20f);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"ValHUD: could not make the glow for icon \"{icon.name}\" ({e.Message}).");
        }
        Store(key, built);
        return built;
    }

    private static Result Build(Sprite icon, int pad, float intensity)
    {
        // The aspect and the read-back size follow the icon's own shape.
        Rect src = icon.textureRect;
        Texture2D tex = icon.texture;
        if (tex == null || src.width < 1f || src.height < 1f)
        {
            return default;
        }
        float aspect = src.width / src.height;
        // This matches Size, at the 64-texel glow resolution.
        int w = aspect >= 1f ? Inner : Mathf.Max(4, Mathf.RoundToInt(Inner * aspect));
        int h = aspect >= 1f ? Mathf.Max(4, Mathf.RoundToInt(Inner / aspect)) : Inner;

        // Alpha only, read back through a blit - which works on a non-readable
        // texture (an atlas page) where GetPixels would not.
        float[] alpha = ReadAlpha(tex, src, w, h);

        int W = w + pad * 2, H = h + pad * 2;
        var mask = new float[W * H];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                mask[(y + pad) * W + (x + pad)] = alpha[y * w + x];
            }
        }

        // Three passes of a separable box blur of radius pad/3 - a close stand-in for a
        // Gaussian that stays inside the padding.
        int r = Mathf.Max(1, pad / 3);
        var tmp = new float[W * H];
        // Rows then columns ping-pong through tmp, so each pass ends with the result back in mask.
        for (int pass = 0; pass < 3; pass++)
        {
            BlurRows(mask, tmp, W, H, r);
            BlurColumns(tmp, mask, W, H, r);
        }

        // The blurred alpha, scaled by twice the intensity (never below 0.05).
        float scale = 2f * Mathf.Max(intensity, 0.05f);
        var px = new Color32[W * H];
        for (int i = 0; i < px.Length; i++)
        {
            // At intensity 1, any blurred alpha of 0.5 or more becomes fully opaque.
            px[i] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(mask[i] * scale) * 255f));
        }

        return Finish(px, W, H, w, h, "ValHUD glow " + icon.name);
    }

    /// <summary>
    /// The icon's alpha into a WxH mask: the source texture blitted with UVs over its rect
    /// into a temporary render texture - so a sprite is read out of its OWN sheet, and an
    /// atlas page (which GetPixels refuses) reads like any other.
    /// </summary>
    private static float[] ReadAlpha(Texture2D tex, Rect src, int w, int h)
    {
        // A temporary render texture may come back holding earlier contents, hence the clear
        // before the blit.
        RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
        RenderTexture prev = RenderTexture.active;
        var read = new Texture2D(w, h, TextureFormat.RGBA32, false);
        try
        {
            // Blit's scale and offset pick the sprite's rect out of the texture in UV space. A 64
            // x 64 rect at (128, 0) on a 512-wide sheet gives x scale 0.125 and x offset 0.25.
            var uvSize = new Vector2(src.width / tex.width, src.height / tex.height);
            var uvOrigin = new Vector2(src.x / tex.width, src.y / tex.height);
            RenderTexture.active = rt;
            GL.Clear(true, true, Color.clear);
            Graphics.Blit(tex, rt, uvSize, uvOrigin);
            // ReadPixels reads whichever render texture is active, so rt is set active right
            // before it.
            RenderTexture.active = rt;
            read.ReadPixels(new Rect(0f, 0f, w, h), 0, 0, false);
            read.Apply(false);
            Color32[] pixels = read.GetPixels32();
            var alpha = new float[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                alpha[i] = pixels[i].a / 255f;
            }
            return alpha;
        }
        finally
        {
            // The previous target is restored whatever happens, so later rendering finds the
            // target it left.
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            UnityEngine.Object.Destroy(read);
        }
    }

    /// <summary>
    /// One horizontal pass of a box blur of radius <paramref name="r"/>, as a running sum
    /// with the reads clamped at the row's ends.
    /// </summary>
    private static void BlurRows(float[] src, float[] dst, int W, int H, int r)
    {
        // Dividing the window sum by its 2r + 1 taps gives the mean; r = 2 averages 5 texels.
        float inv = 1f / (r * 2 + 1);
        for (int y = 0; y < H; y++)
        {
            int row = y * W;
            float sum = 0f;
            // The first window is centred on x = 0, and reads past the left end repeat the edge
            // texel.
            for (int k = -r; k <= r; k++)
            {
                sum += src[row + Mathf.Clamp(k, 0, W - 1)];
            }
            for (int x = 0; x < W; x++)
            {
                dst[row + x] = sum * inv;
                int add = x + r + 1, sub = x - r;
                // Each step slides the window one texel, adding the texel that enters and
                // subtracting the one that leaves. Reads are clamped to the row's ends.
                sum += (add > W - 1 || sub < 0)
                    ? src[row + Mathf.Min(add, W - 1)] - src[row + Mathf.Max(sub, 0)]
                    : src[row + add] - src[row + sub];
            }
        }
    }

    /// <summary>
    /// The vertical pass of the same box blur: one running sum per column, with the reads
    /// clamped at the top and bottom rows.
    /// </summary>
    private static void BlurColumns(float[] src, float[] dst, int W, int H, int r)
    {
        float inv = 1f / (r * 2 + 1);
        // With one running sum per column, each output row costs one add and one subtract per
        // texel.
        var sum = new float[W];
        int ahead, behind;
        for (int x = 0; x < W; x++)
        {
            float s = 0f;
            for (int k = -r; k <= r; k++) { s += src[Mathf.Clamp(k, 0, H - 1) * W + x]; }
            sum[x] = s;
        }
        for (int y = 0; y < H; y++)
        {
            int outRow = y * W;
            for (int x = 0; x < W; x++)
            {
                dst[outRow + x] = sum[x] * inv;
            }
            ahead = y + r + 1;
            behind = y - r;
            int addRow = (ahead > H - 1 ? H - 1 : ahead) * W;
            int subRow = (behind < 0 ? 0 : behind) * W;
            for (int x = 0; x < W; x++)
            {
                sum[x] += src[addRow + x] - src[subRow + x];
            }
        }
    }

    private static readonly Dictionary<string, Entry> _cache = new();

    private struct Entry
    {
        public Result Result;
        public int Generation;
    }

    /// <summary>A glow bitmap and the factor to turn its size into the icon's drawn size.</summary>
    public struct Result
    {
        public Sprite Sprite;
        public Vector2 Scale;
    }
}
