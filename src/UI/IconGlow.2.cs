using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValHUD.UI
{
    /// <summary>
    /// Glow / outline sprites of a stat icon, derived from the icon's own silhouette: a soft
    /// corona or a solid band around the picture.
    ///
    /// The icon's alpha is read back at a small size into a texture padded by the effect's
    /// reach, turned into a white sprite whose alpha is the effect (the caller tints it), and
    /// cached per icon and setting. <see cref="Result.Scale"/> relates the padded texture back
    /// to the icon's own box.
    /// </summary>
    internal static class IconGlow
    {
        // the longer side of the icon's footprint in the glow texture.
        const int Inner = 64;

        // cached results, with the build batch that last asked for them.
        private static readonly Dictionary<string, Entry> _cache = new Dictionary<string, Entry>();
        /// <summary>
        /// Incremented once per build batch by NewGeneration.
        /// </summary>
        private static int _generation;

        private struct Entry
        {
            public Result Result;
            public int Generation;
        }

        /// <summary>A built sprite and the size of its texture relative to the icon's footprint.</summary>
        public struct Result
        {
            public Sprite Sprite;
            public Vector2 Scale;
        }

        /// <summary>Starts a build batch: everything that stops being asked for is destroyed
        /// on a later batch.</summary>
        public static void NewGeneration()
        {
            _generation++;
            List<string> stale = null;
            foreach (var kv in _cache)
                if (kv.Value.Generation < _generation - 1)   // grace period between batches
                {
                    if (stale == null) stale = new List<string>();
                    stale.Add(kv.Key);
                }
            if (stale == null) return;
            // Removal waits until after the loop, because changing a Dictionary while enumerating
            // it throws.
            foreach (var k in stale) { Free(_cache[k].Result); _cache.Remove(k); }
        }

        private static bool TryCached(string key, out Result result)
        {
            // A destroyed Unity sprite compares equal to null, so such an entry is rebuilt rather
            // than returned.
            if (_cache.TryGetValue(key, out var e) && e.Result.Sprite != null)
            {
                // Entry is a struct, so the updated copy must be written back into the dictionary.
                e.Generation = _generation;   // still in use: keep it past the next batches
                _cache[key] = e;
                result = e.Result;
                return true;
            }
            result = default(Result);
            return false;
        }

        private static void Store(string key, Result result)
        {
            _cache[key] = new Entry { Result = result, Generation = _generation };
        }

        /// <summary>Destroys the sprite and its texture.</summary>
        private static void Free(Result r)
        {
            if (r.Sprite == null) return;
            var tex = r.Sprite.texture;
            UnityEngine.Object.Destroy(r.Sprite);
            if (tex != null) UnityEngine.Object.Destroy(tex);
        }

        /// <summary>The size, in UI units, that the icon's own crop maps onto inside a square
        /// of <paramref name="box"/> units on its longer side: an icon wider than tall
        /// is drawn wider, never squashed.</summary>
        public static Vector2 DrawnSize(Sprite s, float box)
        {
            if (s == null) return new Vector2(box, box);
            // Worked example: a 200 x 100 crop in a box of 64 is drawn 64 x 32. The floor of 1
            // guards a zero height.
            float a = s.rect.width / Mathf.Max(s.rect.height, 1f);
            return a >= 1f ? new Vector2(box, box / a) : new Vector2(box * a, box);
        }

        /// <summary>
        /// A solid band traced around the silhouette --
        /// <paramref name="widthFraction"/> of the icon's longer side wide -- and nothing else:
        /// no corona, the icon itself stays exactly as drawn.
        /// </summary>
        public static Result Outline(Sprite icon, float widthFraction)
        {
            if (icon == null || widthFraction <= 0f) return default(Result);
            // The width is measured on a 128 long side and clamped to 1..24 texels. Width 3 on a
            // 48-unit icon gives 0.0625 * 128 = 8.
            int r = Mathf.Clamp(Mathf.RoundToInt(widthFraction * OutlineInner), 1, 24);
            // The key holds the sprite instance and the snapped radius, so close widths share one
            // texture.
            string key = "outline|" + icon.GetInstanceID() + "|" + r;
            if (TryCached(key, out var done)) return done;
            var result = default(Result);
            try { result = BuildOutline(icon, r); }   // a failure must leave a cached (null)
            catch (Exception e)                        // result, or a broken icon would keep
            {                                          // being re-synthesised every frame
                Plugin.Log.LogWarning("ValHUD: could not make the outline for icon \"" +
                    icon.name + "\" (" + e.Message + ").");
            }
            Store(key, result);
            return result;
        }

        // the longer side of the icon's footprint in the outline texture.
        const int OutlineInner = 128;

        private static Result BuildOutline(Sprite icon, int r)
        {
            var src = icon.textureRect;
            var tex = icon.texture;
            if (tex == null || src.width < 1 || src.height < 1) return default(Result);
            int w, h;
            Size(src, OutlineInner, out w, out h);
            var alpha = ReadAlpha(tex, src, w, h);
            // Worked example: r = 8 gives a pad of 9 on every side.
            int pad = r + 1;     // a texel past the radius makes the outer edge exactly 0
            int W = w + pad * 2, H = h + pad * 2;
            var spread = new float[W * H];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    spread[(y + pad) * W + x + pad] = alpha[y * w + x];

            // a disc of radius r with an anti-aliased rim: each covered texel stamps it,
            // weighted by its own alpha, and the strongest stamp wins -- a band of uniform
            // strength around the silhouette.
            var offs = new List<int>();
            var offy = new List<int>();
            var wts = new List<float>();
            for (int dy = -r; dy <= r; dy++)
                for (int dx = -r; dx <= r; dx++)
                {
                    // Full weight inside r - 0.5, falling linearly to 0 at r + 0.5, which
                    // anti-aliases the rim.
                    float wb = Mathf.Clamp01(r + 0.5f - Mathf.Sqrt(dx * dx + dy * dy));
                    if (wb > 0f) { offs.Add(dx); offy.Add(dy); wts.Add(wb); }
                }
            int M = wts.Count;
            int[] bandX = offs.ToArray(), bandY = offy.ToArray();
            float[] bandW = wts.ToArray();
            var ring = new float[W * H];
            for (int y = pad; y < pad + h; y++)
                for (int x = pad; x < pad + w; x++)
                {
                    float a = spread[y * W + x];
                    // Offsets reach at most r, and the pad is r + 1, so every stamp index stays
                    // inside the buffer.
                    if (a <= 0f) continue;   // nothing to stamp from a transparent texel
                    for (int m = 0; m < M; m++)
                    {
                        int i = (y + bandY[m]) * W + x + bandX[m];
                        float v = a * bandW[m];
                        if (v > ring[i]) ring[i] = v;
                    }
                }
            var px = new Color32[W * H];
            for (int i = 0; i < px.Length; i++)
                px[i] = new Color32(255, 255, 255, (byte)(ring[i] * 255f));
            return Finish(px, W, H, w, h, "ValHUD outline " + icon.name);
        }

        /// <summary>The (w,h) of the icon's footprint in a texture whose longer side is
        /// <paramref name="inner"/>.</summary>
        private static void Size(Rect src, int inner, out int w, out int h)
        {
            float aspect = src.width / src.height;
            // The shorter side never drops below 4 texels, even for very thin icons.
            w = aspect >= 1f ? inner : Mathf.Max(4, Mathf.RoundToInt(inner * aspect));
            h = aspect >= 1f ? Mathf.Max(4, Mathf.RoundToInt(inner / aspect)) : inner;
        }

        /// <summary>Uploads the padded RGBA32 texture and wraps it; <paramref name="w"/> and
        /// <paramref name="h"/> are the icon's own footprint inside it.</summary>
        private static Result Finish(Color32[] px, int W, int H, int w, int h, string name)
        {
            var t = new Texture2D(W, H, TextureFormat.RGBA32, false)
            {
                name = name,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.DontUnloadUnusedAsset,
            };
            t.SetPixels32(px);
            // Dropping the CPU copy saves memory, but the pixels cannot be read back from this
            // texture afterwards.
            t.Apply(updateMipmaps: false, makeNoLongerReadable: true);

            var sprite = Sprite.Create(t, new Rect(0f, 0f, W, H), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return new Result
            {
                Sprite = sprite,
                Scale = new Vector2((float)W / w, (float)H / h),
            };
        }

        /// <summary>
        /// The glow sprite for <paramref name="icon"/> at <paramref name="radiusFraction"/> of
        /// the longer side, white, alpha = blurred coverage with <paramref name="intensity"/>
        /// scaling how bright it reads -- the caller tints it and sizes the image by
        /// <see cref="Result.Scale"/>.
        /// </summary>
        public static Result For(Sprite icon, float radiusFraction, float intensity)
        {
            if (icon == null) return default(Result);

            // radius and intensity are snapped, so close settings share one cached texture.
            int r = Mathf.Clamp(Mathf.RoundToInt(radiusFraction * Inner), 1, Inner);
            int ip = Mathf.RoundToInt(Mathf.Clamp(intensity, 0f, 3f) * 20f);
            string key = icon.GetInstanceID() + "|" + r + "|" + ip;
            if (TryCached(key, out var done)) return done;

            var result = default(Result);
            try
            {
                result = Build(icon, r, ip / 20f);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("ValHUD: could not make the glow for icon \"" +
                    icon.name + "\" (" + e.Message + ").");
            }
            Store(key, result);   // a failure is cached too: never re-synthesised every frame
            return result;
        }

        private static Result Build(Sprite icon, int pad, float intensity)
        {
            var src = icon.textureRect;
            var tex = icon.texture;
            if (tex == null || src.width < 1 || src.height < 1) return default(Result);

            // the texture is sized to the icon's footprint -- same proportions, its
            // longer side Inner.
            int w, h;
            Size(src, Inner, out w, out h);

            var alpha = ReadAlpha(tex, src, w, h);

            // pad the working texture by the glow's own reach, so the corona fades out
            // inside the texture.
            int pad2 = pad * 2;
            int W = w + pad2, H = h + pad2;
            var spread = new float[W * H];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    spread[(y + pad) * W + x + pad] = alpha[y * w + x];

            // three box-blur passes, then the coverage is boosted by the intensity.
            var scratch = new float[W * H];
            // Three passes of width 2 * blurPx + 1 reach about 3 * blurPx, roughly the pad, so the
            // corona ends near the texture edge.
            int blurPx = Mathf.Max(1, pad / 3);
            for (int p = 0; p < 3; p++)
            {
                BlurRows(spread, scratch, W, H, blurPx);
                BlurColumns(scratch, spread, W, H, blurPx);
            }

            // The 0.05 floor keeps a minimum boost of 0.1, so intensity 0 still leaves a faint
            // glow. Intensity 1 doubles the coverage.
            float boost = 2f * Mathf.Max(intensity, 0.05f);
            var px = new Color32[W * H];
            for (int i = 0; i < px.Length; i++)
            {
                float a = Mathf.Clamp01(spread[i] * boost);
                px[i] = new Color32(255, 255, 255, (byte)(a * 255f));
            }

            return Finish(px, W, H, w, h, "ValHUD glow " + icon.name);
        }

        /// <summary>The alpha channel of the sprite's region of <paramref name="tex"/>,
        /// resized to <paramref name="w"/> x <paramref name="h"/> through a GPU blit.</summary>
        private static float[] ReadAlpha(Texture2D tex, Rect src, int w, int h)
        {
            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            var old = RenderTexture.active;
            var read = new Texture2D(w, h, TextureFormat.RGBA32, false);
            try
            {
                // crop the sprite's region of the page in the blit itself, so an atlas sprite
                // is not squeezed down together with the whole page.
                var scale = new Vector2(src.width / tex.width, src.height / tex.height);
                var offset = new Vector2(src.x / tex.width, src.y / tex.height);
                RenderTexture.active = rt;
                GL.Clear(true, true, Color.clear);
                Graphics.Blit(tex, rt, scale, offset);
                // Set again right before ReadPixels, which reads from whatever render texture is
                // active.
                RenderTexture.active = rt;
                read.ReadPixels(new Rect(0, 0, w, h), 0, 0, recalculateMipMaps: false);
                read.Apply(updateMipmaps: false);
                var c32 = read.GetPixels32();
                var alpha = new float[c32.Length];
                for (int i = 0; i < c32.Length; i++) alpha[i] = c32[i].a / 255f;
                return alpha;
            }
            finally
            {
                // The previous active target is restored and the temporaries are released even
                // when the read throws.
                RenderTexture.active = old;
                RenderTexture.ReleaseTemporary(rt);
                UnityEngine.Object.Destroy(read);
            }
        }

        /// <summary>Horizontal box blur, clamped at the edges.
        /// Each pass paints its full range and reads only `src`, so the buffers can be
        /// reused across the calls instead of allocating a fresh pair every pass.</summary>
        private static void BlurRows(float[] src, float[] dst, int W, int H, int r)
        {
            float inv = 1f / (r * 2 + 1);
            for (int y = 0; y < H; y++)
            {
                int row = y * W;
                float acc = 0f;
                // The starting window counts the left edge once for each offset below zero, which
                // is the edge clamp.
                for (int dx = -r; dx <= r; dx++) acc += src[row + Mathf.Clamp(dx, 0, W - 1)];
                for (int x = 0; x < W; x++)
                {
                    dst[row + x] = acc * inv;
                    // A sliding window: one add and one subtract per texel, whatever the radius.
                    acc += src[row + Mathf.Min(x + r + 1, W - 1)] - src[row + Mathf.Max(x - r, 0)];
                }
            }
        }

        /// <summary>Vertical box blur, clamped at the edges.</summary>
        private static void BlurColumns(float[] src, float[] dst, int W, int H, int r)
        {
            float inv = 1f / (r * 2 + 1);
            for (int x = 0; x < W; x++)
            {
                float acc = 0f;
                for (int dy = -r; dy <= r; dy++) acc += src[Mathf.Clamp(dy, 0, H - 1) * W + x];
                for (int y = 0; y < H; y++)
                {
                    dst[y * W + x] = acc * inv;
                    acc += src[Mathf.Min(y + r + 1, H - 1) * W + x] - src[Mathf.Max(y - r, 0) * W + x];
                }
            }
        }
    }
}
