using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI {
    /// <summary>
    /// A round orb HUD element: a circular body whose liquid level sinks as the value drops,
    /// with a slower trailing level behind it.
    ///
    ///   root        the actual canvas element (translated/scaled by the registry)
    ///   ├ Body      keeps itself upright when the element is laid out horizontally
    ///   │   ├ Glow, Outline, Background/Back    silhouette treatment
    ///   │   ├ Trail, Liquid                     level filled from the bottom (fill images or vector)
    ///   │   ├ Glass                             optional glass cap over the liquid
    ///   │   └ Frame                             optional PNG on top (ring/reflection)
    ///   └ Value, Icon                           text and glyph
    /// </summary>
    internal class OrbBar : IResourceView {
        private readonly RectTransform _body;
        private readonly BarSpec _spec;
        private readonly ShapeGraphic _liquidShape, _trailShape;
        private readonly Image _liquidImage, _trailImage;
        private readonly ValueLabel _label;
        private readonly AutoHider _hider;
        private readonly TrailFollower _trailValue = new TrailFollower();

        /// <summary>
        /// Starts at -1, which no clamped percentage can equal, so the first UpdateValue always
        /// writes both levels.
        /// </summary>
        private float _liquidPct = -1, _trailPct = -1;

        public OrbBar(RectTransform root, BarSpec spec, ShapeKind fallbackIcon, bool hideWhenEmpty = false) {
            _spec = spec;
            if (spec.AutoHide) _hider = new AutoHider(root.gameObject, spec, hideWhenEmpty);
            EffectSpec fx = spec.Fx;
            // Sizes below 10 are raised to 10 so the orb and its offsets never collapse.
            float size = Mathf.Max(spec.OrbSize, 10f);

            root.pivot = new Vector2(0.5f, 0.5f);
            root.sizeDelta = new Vector2(size, size);
            _body = UiUtil.Rect("Body", root, Vector2.zero, new Vector2(size, size));

            Sprite backPng = Png(spec.OrbBackFile);
            Sprite liquidPng = Png(spec.OrbLiquidFile);
            Sprite glassPng = Png(spec.OrbGlassFile);
            Sprite framePng = Png(spec.OrbFrameFile);

            // Halo extends only outward; adding the outline thickness keeps the ring of
            // light reaching past the outline rather than ending under it
            if (fx.Glow) {
                ShapeGraphic glow = Circle("Glow", _body, fx.GlowColor);
                glow.Mode = ShapeMode.Halo;
                glow.Thickness = fx.GlowSize + spec.OutlineThickness;
                glow.Intensity = fx.GlowIntensity;
            }
            // The Outline renders outside the background circle, so the shadow goes on the
            // outline; the background only gets it when there is no outline
            ShapeGraphic outline = null;
            if (spec.OutlineThickness > 0f) {
                outline = Circle("Outline", _body, spec.OutlineColor);
                outline.Mode = ShapeMode.Outline;
                outline.Thickness = spec.OutlineThickness;
                UiUtil.AddShadow(outline, fx);
            }
            // A back PNG replaces the vector background circle and is drawn untinted.
            Graphic back = backPng != null ? (Graphic)Picture("Back", backPng, Color.white, false) : Circle("Background", _body, spec.Background);
            if (outline == null) UiUtil.AddShadow(back, fx);

            if (liquidPng != null) {
                _trailImage = Picture("Trail", liquidPng, spec.TrailColor, true);
                // Without OrbTintLiquid, the PNG keeps its own colours under a white tint.
                _liquidImage = Picture("Liquid", liquidPng, spec.OrbTintLiquid ? spec.Color : Color.white, true);
            } else {
                _trailShape = Circle("Trail", _body, spec.TrailColor);
                _trailShape.FillFromBottom = true;
                _liquidShape = Circle("Liquid", _body, spec.Color);
                _liquidShape.FillFromBottom = true;
                _liquidShape.Gradient = spec.Gradient;
                _liquidShape.Color2 = spec.ColorEnd;
            }

            if (glassPng != null) Picture("Glass", glassPng, Color.white, false);
            // A shine strength of 0 disables the built-in glass
            else if (fx.Shine && fx.ShineStrength > 0f) AddGlass(size, fx.ShineStrength);

            if (framePng != null) {
                // The frame is sized from the orb size with a floor of 0.1×, so a zero or negative
                // scale still leaves it visible.
                float scale = Mathf.Max(spec.OrbFrameScale, 0.1f) * size;
                Image frame = UiUtil.Img("Frame", _body, Vector2.zero, new Vector2(scale, scale), Color.white);
                frame.sprite = framePng; // sprite tint must be white or the PNG's own colour is lost
            }

            TextMeshProUGUI value = BarParts.CreateValue(root, spec, new Vector2(0.5f, 0.5f));
            value.rectTransform.anchoredPosition = BarParts.AttachPoint(root, spec.ValueAttach) + new Vector2(spec.ValueX, spec.ValueY);
            _label = new ValueLabel(value, spec.ValueFormat);
            BarParts.CreateIcon(root, spec, new Vector2(0.5f, 0.5f), fallbackIcon).anchoredPosition = BarParts.AttachPoint(root, spec.IconAttach) + new Vector2(spec.IconX, spec.IconY);
        }

        // Counter-rotates the body so the top of the orb stays up even when the element
        // is turned around for a horizontal layout
        public void KeepUpright(float elementRotation) => _body.localEulerAngles = new Vector3(0f, 0f, -elementRotation);

        public void UpdateValue(float current, float max, float dt) {
            // A max of zero or less shows an empty orb instead of dividing by zero. The value is
            // clamped so overflow above max stays full.
            float pct = max > 0 ? Mathf.Clamp01(current / max) : 0;
            // The level is only pushed when it changes, so a steady value does not dirty the mesh
            // or image every frame.
            if (!Mathf.Approximately(pct, _liquidPct)) {
                _liquidPct = pct;
                SetLevel(_liquidShape, _liquidImage, Level(pct));
            }
            // The trail is advanced every frame even when the liquid is unchanged, because it
            // keeps easing towards the current level over dt.
            float trail = _trailValue.Update(pct, dt);
            if (!Mathf.Approximately(trail, _trailPct)) {
                _trailPct = trail;
                SetLevel(_trailShape, _trailImage, Level(trail));
            }
            _hider?.Update(current, max, dt);
            _label.Set(current, max);
        }

        /// <summary>
        /// Only one of shape or image is ever set for a layer, depending on whether a liquid PNG
        /// was supplied; with neither, nothing happens.
        /// </summary>
        private static void SetLevel(ShapeGraphic shape, Image image, float level) {
            if (shape != null) shape.Fill = level; else if (image != null) image.fillAmount = level;
        }

        // Circular segment: the filled region's area as a fraction of the disc's equals the
        // value fraction. The matching height is solved numerically by bisection
        private float Level(float pct) => _spec.OrbFillByArea ? HeightForArea(pct) : pct;

        /// <summary>
        /// The area of a segment of height h (as a fraction of the diameter) rises monotonically
        /// from 0 to 1, so bisection converges. The 24 halvings narrow the interval to about 6e-8,
        /// below float resolution near 1. For example, an area of 0.5 gives a height of 0.5, while
        /// an area of 0.1 gives roughly 0.16 because the bottom of the disc is narrow.
        /// </summary>
        internal static float HeightForArea(float area) {
            // Inputs at or outside the ends return directly, so the loop only runs for values
            // strictly inside 0..1.
            if (area <= 0f) return 0f;
            if (area >= 1f) return 1f;
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 24; i++) {
                float h = (lo + hi) * 0.5f;
                // The chord at height h subtends the angle theta = 2*acos(1-2h), and the segment
                // area divided by the disc area is (theta - sin theta) / 2π.
                float theta = 2f * Mathf.Acos(1f - 2f * h);
                if ((theta - Mathf.Sin(theta)) / (2f * Mathf.PI) < area) lo = h; else hi = h;
            }
            return (lo + hi) * 0.5f;
        }

        private static Sprite Png(string file) => string.IsNullOrWhiteSpace(file) ? null : IconLoader.Get(file, true);

        // filled draws Liquid/Trail with an Image instead: a vertical fill from the bottom,
        // so its edge follows the sprite's own silhouette rather than a geometric chord
        private Image Picture(string name, Sprite sprite, Color tint, bool filled) {
            Image img = UiUtil.Img(name, _body, Vector2.zero, Vector2.zero, tint);
            UiUtil.Stretch(img.rectTransform);
            img.sprite = sprite;
            if (filled) {
                img.type = Image.Type.Filled;
                img.fillMethod = Image.FillMethod.Vertical;
                img.fillOrigin = (int)Image.OriginVertical.Bottom;
                img.fillAmount = 1f;
            }
            return img;
        }

        // Dark halo pointing inward = inner shadow; a bright highlight on the upper half,
        // fading out towards the bottom, gives the glassy-sphere look
        private void AddGlass(float d, float strength) {
            ShapeGraphic shade = Circle("Shade", _body, new Color(0f, 0f, 0f, 0.45f * strength));
            shade.Mode = ShapeMode.Halo;
            // A negative thickness makes the halo offset point inward, giving a shadow band about
            // 14% of the diameter wide inside the rim.
            shade.Thickness = -d * 0.14f;

            var hi = UiUtil.Rect("HighlightArea", _body, Vector2.zero, Vector2.zero);
            // The highlight sits in the upper part of the body, from 20% to 80% across and from
            // 50% to 93% up, so the shine never reaches the liquid's lower half.
            hi.anchorMin = new Vector2(0.2f, 0.5f);
            hi.anchorMax = new Vector2(0.8f, 0.93f);
            hi.offsetMin = hi.offsetMax = Vector2.zero;
            ShapeGraphic highlight = UiUtil.Shape("Highlight", hi, ShapeKind.Circle, Vector2.zero, Vector2.zero, new Color(1f, 1f, 1f, 0.5f * strength));
            UiUtil.Stretch(highlight.rectTransform);
            highlight.Gradient = GradientDirection.Vertical;
            highlight.Color2 = new Color(1f, 1f, 1f, 0f);
        }

        private static ShapeGraphic Circle(string name, RectTransform parent, Color c) {
            ShapeGraphic g = UiUtil.Shape(name, parent, ShapeKind.Circle, Vector2.zero, Vector2.zero, c);
            UiUtil.Stretch(g.rectTransform);
            return g;
        }
    }
}
