using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI
{
    /// <summary>
    /// The round orb bar. Several sprites compose it: the back globe, the fill liquid (a vertical
    /// fill), the glass layer and the frame drawn in front.
    /// Any picture that is missing falls back to a flat shape, so a theme still shows up without
    /// picture files. Without a liquid picture the liquid is a circle shape filled from the bottom.
    /// </summary>
    internal class OrbBar : IResourceView
    {
        private readonly RectTransform _body;
        private readonly BarSpec _spec;
        private readonly ShapeGraphic _liquidShape;   // the fallback fill, used when there's no liquid picture
        private readonly ShapeGraphic _trailShape;
        private readonly ShapeGraphic _shieldShape;
        private readonly ShapeGraphic _shieldTrailShape;
        private readonly Image _shieldImage;
        private readonly Image _shieldTrailImage;
        private readonly LevelFloor _shieldTrailFloor;
        private bool _shieldStarted;
        private readonly Image _liquidImage;
        private readonly Image _trailImage;
        private readonly TrailFollower _shieldTrailValue = new TrailFollower();
        /// <summary>
        /// -1 lies outside the 0..1 range these hold, so the first update always writes the level.
        /// </summary>
        private float _shieldPct = -1f;
        private float _shieldTrailPct = -1f;
        private readonly AutoHider _hider;

        // Endurance meter: a layer in the endurance colour over the liquid, with an optional thin
        // bright edge line at the current level and an optional flash layer.
        private EndLayer _endLayer;
        private EndLayer _endEdge;
        private EndLayer _endFlash;
        private EnduranceFx _endFx;
        private Image _frameIdle;
        private Image _frameActive;
        private bool _frameShowsActive;
        private float _endStartAlpha = -1f, _endAlpha = -1f, _endEdgeAlpha = -1f, _endFlashAlpha = -1f;
        private float _endPct = -1f;
        private float _endRamp = -1f;

        private readonly ValueLabel _label;
        private readonly ShieldLabel _shieldLabel;
        private readonly TrailFollower _trailValue = new TrailFollower();
        private float _liquidPct = -1f;
        private float _trailPct = -1f;

        // One layer of the endurance pass: a filled version of the liquid picture in the endurance colour,
        // or, without the picture, a circle shape in the same role.
        private sealed class EndLayer
        {
            public ShapeGraphic Shape;
            public Image Image;
            public LevelFloor Floor;
            public VertexGradient Grad;
            public bool Edge;

            /// <summary>
            /// NewEndLayer always sets exactly one of Shape and Image.
            /// </summary>
            public GameObject Go => Shape != null ? Shape.gameObject : Image.gameObject;

            public void Set(float level, float floor)
            {
                // For shapes the Edge flag gates the floor. For images, only the edge layer has a
                // LevelFloor.
                if (Shape != null) { Shape.Fill = level; if (Edge) Shape.FillFloor = floor; }
                else { Image.fillAmount = level; if (Floor != null) Floor.Floor = floor; }
            }

            public void SetColor(Color c)
            {
                if (Shape != null) Shape.color = c; else Image.color = c;
            }

            public void SetRamp(float ramp)
            {
                // A shape takes the ramp only if it was given a gradient, which NewEndLayer does
                // only when ramp > 0.
                if (Shape != null) { if (Shape.Gradient != GradientDirection.None) Shape.GradientRamp = ramp; }
                else if (Grad != null) { Grad.Ramp = ramp; Image.SetVerticesDirty(); }
            }

            public void SetGradient(Color start, Color end)
            {
                // Color2 carries the start colour on shapes, matching the shield shape's setup.
                if (Shape != null) { Shape.color = end; Shape.Color2 = start; return; }
                Image.color = end;
                // Without a VertexGradient (ramp was 0), the image takes only the end colour.
                if (Grad == null) return;
                Grad.Bottom = start;
                Grad.Top = end;
                Image.SetVerticesDirty();
            }
        }

        public OrbBar(RectTransform root, BarSpec spec, ShapeKind fallbackIcon, bool hideWhenEmpty = false)
        {
            _spec = spec;
            if (spec.AutoHide) _hider = new AutoHider(root.gameObject, spec, hideWhenEmpty);
            var fx = spec.Fx;
            // The orb is at least 10 units across, whatever the setting.
            float d = Mathf.Max(spec.OrbSize, 10f);

            // Built on the middle of the element, so moving, rotating and stretching it turn the whole bar.
            var c = new Vector2(0.5f, 0.5f);
            root.pivot = c;
            root.sizeDelta = new Vector2(d, d);
            _body = UiUtil.Rect("Body", root, Vector2.zero, new Vector2(d, d));   // full-size fill area for the orb pictures

            var backFile = Png(spec.OrbBackFile);
            var liquidFile = Png(spec.OrbLiquidFile);
            var glassFile = Png(spec.OrbGlassFile);
            var frameFile = Png(spec.OrbFrameFile);

            if (fx.Glow)
            {
                var halo = Circle("Glow", _body, fx.GlowColor);
                halo.Mode = ShapeMode.Halo;
                // The glow thickness adds the outline thickness to the glow size.
                halo.Thickness = fx.GlowSize + spec.OutlineThickness;
                halo.Intensity = fx.GlowIntensity;
            }

            ShapeGraphic outline = null;
            if (spec.OutlineThickness > 0f)
            {
                outline = Circle("Outline", _body, spec.OutlineColor);
                outline.Mode = ShapeMode.Outline;
                outline.Thickness = spec.OutlineThickness;
                UiUtil.AddShadow(outline, fx);
            }

            Graphic back = backFile != null
                ? (Graphic)Picture("Back", backFile, Color.white, false)
                : Circle("Background", _body, spec.Background);
            // Only one shadow is added: on the outline when there is one, otherwise on the
            // background.
            if (outline == null) UiUtil.AddShadow(back, fx);

            // Trail first, then the fill on top of it, so the trail shows above the current level
            // while the value drops.
            if (liquidFile != null)
            {
                _trailImage = Picture("Trail", liquidFile, spec.TrailColor, true);
                _liquidImage = Picture("Liquid", liquidFile,
                    spec.OrbTintLiquid ? spec.Color : Color.white, true);
            }
            else
            {
                _trailShape = Circle("Trail", _body, spec.TrailColor);
                _trailShape.FillFromBottom = true;
                _liquidShape = Circle("Liquid", _body, spec.Color);
                _liquidShape.FillFromBottom = true;
                _liquidShape.Gradient = spec.Gradient;
                _liquidShape.Color2 = spec.ColorEnd;
            }

            // Endurance meter layers over the liquid; they start hidden and empty.
            if (spec.EnduranceShow)
            {
                _endFx = new EnduranceFx(spec);
                var c0 = spec.EnduranceColor;
                var zero = new Color(c0.r, c0.g, c0.b, 0f);
                // The layers start fully transparent in the endurance colour. Only the main layer
                // gets the ramp, so only it can carry a gradient.
                _endLayer = NewEndLayer("Endurance", liquidFile, zero, false, spec.EnduranceGradientLength);
                if (spec.EnduranceEdge) _endEdge = NewEndLayer("EnduranceEdge", liquidFile, zero, true);
                if (spec.EnduranceFlash)
                    _endFlash = NewEndLayer("EnduranceFlash", liquidFile, new Color(1f, 0.9f, 0.7f, 0f), false);
                SetEnduranceActive(false);
            }

            // the shield fill, with its own trail behind it
            if (spec.ShieldShow)
            {
                var sc = BarParts.WithAlpha(spec.ShieldColor, spec.ShieldOpacity);
                // The start colour has its own opacity, separate from the shield colour's.
                var startColor = BarParts.WithAlpha(spec.ShieldStartColor, spec.ShieldStartOpacity);
                // Trail colour scaled by the shield opacity.
                var stc = BarParts.WithOpacity(spec.TrailColor, spec.ShieldOpacity);
                if (liquidFile != null)
                {
                    _shieldTrailImage = Picture("ShieldTrail", liquidFile, stc, true);
                    _shieldImage = Picture("Shield", liquidFile, sc, true);
                    // The shield starts empty, because Picture creates fills at full.
                    _shieldTrailImage.fillAmount = _shieldImage.fillAmount = 0f;
                    _shieldTrailFloor = _shieldTrailImage.gameObject.AddComponent<LevelFloor>();
                    // gradient from the start colour at the bottom to the shield colour, over the ramp length
                    var vg = _shieldImage.gameObject.AddComponent<VertexGradient>();
                    vg.Bottom = startColor;
                    vg.Top = sc;
                    vg.Ramp = spec.ShieldGradientLength;
                }
                else
                {
                    _shieldTrailShape = Circle("ShieldTrail", _body, stc);
                    _shieldTrailShape.FillFromBottom = true;
                    _shieldShape = Circle("Shield", _body, sc);
                    _shieldShape.FillFromBottom = true;
                    // Vertical gradient from the start colour (below) to the shield colour (above),
                    // following the fill over the ramp length.
                    _shieldShape.Gradient = GradientDirection.Vertical;
                    _shieldShape.Color2 = startColor;
                    _shieldShape.GradientFollowsFill = true;
                    _shieldShape.GradientRamp = spec.ShieldGradientLength;
                    _shieldShape.GradientRampAtStart = true;
                    // Start empty.
                    _shieldTrailShape.Fill = _shieldShape.Fill = 0f;
                }
            }

            // glass drawn closer than frame, so the frame hides its edge
            if (glassFile != null) Picture("Glass", glassFile, Color.white, false);
            else if (fx.Shine && fx.ShineStrength > 0f) AddGlass(d, fx.ShineStrength);

            // frame last, so it covers the glass edge and the fill; the endurance version of the frame
            // is swapped in over it while the meter works
            if (frameFile != null)
            {
                // The scale is floored at 0.1, so a zero or negative setting still leaves a
                // visible frame.
                float frameSize = d * Mathf.Max(spec.OrbFrameScale, 0.1f);
                _frameIdle = UiUtil.Img("Frame", _body, Vector2.zero, new Vector2(frameSize, frameSize),
                    Color.white);
                _frameIdle.sprite = frameFile;
            }
            var activeFile = spec.EnduranceShow ? Png(spec.EnduranceFrameFile) : null;
            if (activeFile != null)
            {
                // A scale of 0.01 or less means the endurance frame uses the normal frame scale.
                float activeScale = spec.EnduranceFrameScale > 0.01f ? spec.EnduranceFrameScale : spec.OrbFrameScale;
                float activeFrameSize = d * Mathf.Max(activeScale, 0.1f);
                _frameActive = UiUtil.Img("FrameEndurance", _body, Vector2.zero, new Vector2(activeFrameSize, activeFrameSize),
                    Color.white);
                _frameActive.sprite = activeFile;
                _frameActive.gameObject.SetActive(false);
                // From here on frameFile only feeds the shield label offset. That offset still
                // uses OrbFrameScale.
                if (frameFile == null) frameFile = activeFile;   // active frame alone, still sets the shield label offset
            }

            // The label and icon hang off root, not _body, so KeepUpright does not turn them.
            var label = BarParts.CreateValue(root, spec, c);
            label.rectTransform.anchoredPosition = BarParts.AttachPoint(root, spec.ValueAttach) +
                                                   new Vector2(spec.ValueX, spec.ValueY);
            _label = new ValueLabel(label, spec.ValueFormatShown);
            var icon = BarParts.CreateIcon(root, spec, c, fallbackIcon);
            icon.anchoredPosition = BarParts.AttachPoint(root, spec.IconAttach) +
                                         new Vector2(spec.IconX, spec.IconY);
            // the shield label hangs off the side of the orb that the label points at, past the frame
            if (spec.ShieldLabel != null && spec.ShieldLabel.Any)
            {
                // This is how far the frame reaches past the orb edge on each side. Example: d =
                // 100 and scale 1.2 give 100 · 0.2 · 0.5 = 10, so the label sits 6 + max(10,
                // outline) out.
                float frameOver = frameFile != null
                    ? d * Mathf.Max(spec.OrbFrameScale - 1f, 0f) * 0.5f : 0f;
                _shieldLabel = new ShieldLabel(root, spec.ShieldLabel,
                    ShieldLabel.OrbSide(spec.ShieldLabel.Attach),
                    6f + Mathf.Max(frameOver, spec.OutlineThickness));
            }
        }

        // Keeps the pictures upright while the element is rotated.
        public void KeepUpright(float elementRotation)
        {
            // This counter-rotates the body by the element's angle, so the two cancel out.
            _body.localEulerAngles = new Vector3(0f, 0f, -elementRotation);
        }

        public void UpdateValue(float current, float max, float dt)
        {
            // A max of zero or less reads as empty. Other values are clamped to 0..1, so overflow
            // never overfills.
            float pct = max > 0f ? Mathf.Clamp01(current / max) : 0f;
            // The level is rewritten only when it has actually moved.
            if (!Mathf.Approximately(pct, _liquidPct))
            {
                _liquidPct = pct;
                SetLevel(_liquidShape, _liquidImage, Level(pct));
            }

            float trail = _trailValue.Update(pct, dt);
            if (!Mathf.Approximately(trail, _trailPct))
            {
                _trailPct = trail;
                SetLevel(_trailShape, _trailImage, Level(trail));
            }

            _hider?.Update(current, max, dt);
            _label.Set(current, max);
        }

        // One endurance layer. With a picture that is an Image filled in the endurance colour;
        // without one, a round shape in the same role.
        private EndLayer NewEndLayer(string name, Sprite liquidPng, Color color, bool edge, float ramp = 0f)
        {
            var l = new EndLayer();
            if (liquidPng != null)
            {
                l.Image = Picture(name, liquidPng, color, true);
                l.Image.fillAmount = 0f;
                if (edge) l.Floor = l.Image.gameObject.AddComponent<LevelFloor>();
                if (ramp > 0f)
                {
                    l.Grad = l.Image.gameObject.AddComponent<VertexGradient>();
                    // Both ends start equal. SetGradient supplies the real start and end colours
                    // later.
                    l.Grad.Bottom = l.Grad.Top = color;
                    l.Grad.Ramp = ramp;
                }
            }
            else
            {
                l.Shape = Circle(name, _body, color);
                l.Shape.FillFromBottom = true;
                l.Shape.Fill = 0f;
                if (ramp > 0f)
                {
                    l.Shape.Gradient = GradientDirection.Vertical;
                    l.Shape.Color2 = color;
                    l.Shape.GradientFollowsFill = true;
                    l.Shape.GradientRamp = ramp;
                    l.Shape.GradientRampAtStart = true;
                }
            }
            l.Edge = edge;
            return l;
        }

        // The endurance frame picture over the orb while the meter works; the normal frame picture
        // takes over afterwards.
        private void SwapFrame(bool active)
        {
            // This does nothing without an endurance frame or when the state is unchanged.
            // _frameShowsActive starts false, which matches the active frame being hidden at
            // construction.
            if (_frameActive == null || active == _frameShowsActive) return;
            _frameShowsActive = active;
            _frameActive.gameObject.SetActive(active);
            if (_frameIdle != null) _frameIdle.gameObject.SetActive(!active);
        }

        private void SetEnduranceActive(bool on)
        {
            var layers = new[] { _endLayer, _endEdge, _endFlash };
            foreach (var l in layers)
            {
                // Only layers that exist and whose state differs are toggled.
                if (l != null && l.Go.activeSelf != on) l.Go.SetActive(on);
            }
        }

        // Shows, fills and tints the endurance meter from its effect state.
        public void UpdateEndurance(float threshold, float current, float max, bool? active)
        {
            // _endLayer and _endFx are created together, so _endFx is set past this check.
            if (_endLayer == null) return;
            _endFx.Update(threshold, current, max, active);
            bool shownOnScreen = _endFx.Visible;
            SetEnduranceActive(shownOnScreen);
            SwapFrame(shownOnScreen && _endFx.Active);
            // While hidden, the layers and cached values are left as they were. The cached values
            // still match the layers, so they stay valid when the meter shows again.
            if (!shownOnScreen) return;

            if (!Mathf.Approximately(_endFx.Pct, _endPct))
            {
                _endPct = _endFx.Pct;
                float lvl = Level(_endPct);
                _endLayer.Set(lvl, 0f);
                if (_endFlash != null) _endFlash.Set(lvl, 0f);
                // The edge layer's floor sits 3 points below the level, so it draws only a thin
                // band. Example: pct 0.60 draws from Level(0.57) to Level(0.60). The Max keeps the
                // floor from going below zero when pct is under 0.03.
                if (_endEdge != null) _endEdge.Set(lvl, Level(Mathf.Max(0f, _endPct - 0.03f)));
            }
            // gradient length of the fill, with the ramp option
            if (Mathf.Abs(_endFx.Ramp - _endRamp) > 0.001f)
            {
                _endRamp = _endFx.Ramp;
                _endLayer.SetRamp(_endRamp);
            }

            // The gradient is rebuilt only when either alpha moves by more than 0.002. The -1
            // start values force the first rebuild.
            if (Mathf.Abs(_endFx.LayerAlpha - _endAlpha) > 0.002f || Mathf.Abs(_endFx.StartAlpha - _endStartAlpha) > 0.002f)
            {
                _endAlpha = _endFx.LayerAlpha;
                _endStartAlpha = _endFx.StartAlpha;
                var c = _spec.EnduranceColor;
                _endLayer.SetGradient(new Color(c.r, c.g, c.b, _endStartAlpha), new Color(c.r, c.g, c.b, _endAlpha));
            }
            if (_endEdge != null && Mathf.Abs(_endFx.EdgeAlpha - _endEdgeAlpha) > 0.002f)
            {
                _endEdgeAlpha = _endFx.EdgeAlpha;
                // The edge is the endurance colour pushed 35% of the way toward white.
                var c = Color.Lerp(_spec.EnduranceColor, Color.white, 0.35f);
                _endEdge.SetColor(new Color(c.r, c.g, c.b, _endEdgeAlpha));
            }
            if (_endFlash != null && Mathf.Abs(_endFx.FlashAlpha - _endFlashAlpha) > 0.002f)
            {
                _endFlashAlpha = _endFx.FlashAlpha;
                _endFlash.SetColor(new Color(1f, 0.9f, 0.7f, _endFlashAlpha));
            }
        }

        public void UpdateShield(float current, float max, float dt)
        {
            _shieldLabel?.Update(current, max);
            // The shield label updates even when no shield fill was built.
            if (_shieldShape == null && _shieldImage == null) return;
            float pct = max > 0f ? Mathf.Clamp01(current / max) : 0f;
            // First sample this run: catch up instantly, so the trail does not animate from the floor.
            if (!_shieldStarted)
            {
                _shieldStarted = true;
                _shieldTrailValue.Snap(pct);
            }
            if (!Mathf.Approximately(pct, _shieldPct))
            {
                _shieldPct = pct;
                float lvl = Level(pct);
                SetLevel(_shieldShape, _shieldImage, lvl);
                // The trail starts at the shield's level, not below it.
                if (_shieldTrailShape != null) _shieldTrailShape.FillFloor = lvl;
                if (_shieldTrailFloor != null) _shieldTrailFloor.Floor = lvl;
            }
            float trail = _shieldTrailValue.Update(pct, dt);
            if (!Mathf.Approximately(trail, _shieldTrailPct))
            {
                _shieldTrailPct = trail;
                SetLevel(_shieldTrailShape, _shieldTrailImage, Level(trail));
            }
        }

        private static void SetLevel(ShapeGraphic shape, Image image, float level)
        {
            if (shape != null) shape.Fill = level;
            else if (image != null) image.fillAmount = level;
        }

        // With OrbFillByArea the value is read as the filled share of the circle's area and turned
        // into the fill height; otherwise the value is the height itself.
        private float Level(float pct)
        {
            return _spec.OrbFillByArea ? HeightForArea(pct) : pct;
        }

        // The height, as a fraction of the orb (floor = 0, full = 1), where the filled circle segment
        // holds the given share of the circle's area, found by bisection.
        internal static float HeightForArea(float area)
        {
            // Area and height map one to one here, so this returns 0 or 1 directly. Only values
            // strictly between them go through the search.
            if (area <= 0f) return 0f;
            if (area >= 1f) return 1f;
            float lo = 0f, hi = 1f;
            // 24 halvings shrink the interval to 2^-24 of the orb, which is finer than float
            // precision near 1.
            for (int i = 0; i < 24; i++)
            {
                // In a circle of radius 0.5, a segment of height h spans the angle theta =
                // 2·acos(1 − 2h). Its share of the area is (theta − sin theta) / 2π, which rises
                // steadily with h, so bisection converges. Example: h = 0.25 gives theta ≈ 2.094
                // and a share ≈ (2.094 − 0.866) / 6.283 ≈ 0.195. h = 0.5 gives exactly 0.5.
                float h = (lo + hi) / 2f;
                float theta = 2f * Mathf.Acos(1f - 2f * h);
                if ((theta - Mathf.Sin(theta)) / (2f * Mathf.PI) < area) lo = h; else hi = h;
            }
            return (lo + hi) / 2f;
        }

        private static Sprite Png(string file)
        {
            // A blank name yields no sprite, so the caller falls back to a flat shape.
            return string.IsNullOrWhiteSpace(file) ? null : IconLoader.Get(file, true);
        }

        private Image Picture(string name, Sprite sprite, Color tint, bool filled)
        {
            var image = UiUtil.Img(name, _body, Vector2.zero, Vector2.zero, tint);
            UiUtil.Stretch(image.rectTransform);
            image.sprite = sprite;
            if (filled)
            {
                image.type = Image.Type.Filled;
                image.fillMethod = Image.FillMethod.Vertical;
                image.fillOrigin = (int)Image.OriginVertical.Bottom;
                // Filled pictures start full. Callers that need them empty set fillAmount
                // afterwards.
                image.fillAmount = 1f;
            }
            return image;
        }

        // Fallback for a theme without a glass picture: a darkening around the rim and a highlight
        // across the top. Drawn over the fill, so it shows through regardless of the current level.
        private void AddGlass(float d, float strength)
        {
            var shade = Circle("Shade", _body, new Color(0f, 0f, 0f, 0.45f * strength));
            shade.Mode = ShapeMode.Halo;
            // The rim shade is sized at 14% of the diameter, e.g. 14 for d = 100, with the sign as
            // ShapeGraphic takes it.
            shade.Thickness = -d * 0.14f;

            var area = UiUtil.Rect("HighlightArea", _body, Vector2.zero, Vector2.zero);
            // The highlight box spans 20–80% of the width and 50–93% of the height, so it stays in
            // the upper half.
            area.anchorMin = new Vector2(0.2f, 0.5f);
            area.anchorMax = new Vector2(0.8f, 0.93f);
            area.offsetMin = area.offsetMax = Vector2.zero;
            var hl = UiUtil.Shape("Highlight", area, ShapeKind.Circle, Vector2.zero, Vector2.zero,
                new Color(1f, 1f, 1f, 0.5f * strength));
            UiUtil.Stretch(hl.rectTransform);
            hl.Gradient = GradientDirection.Vertical;
            // The highlight fades to fully transparent along its vertical gradient.
            hl.Color2 = new Color(1f, 1f, 1f, 0f);
        }

        private static ShapeGraphic Circle(string name, RectTransform parent, Color c)
        {
            var s = UiUtil.Shape(name, parent, ShapeKind.Circle, Vector2.zero, Vector2.zero, c);
            UiUtil.Stretch(s.rectTransform);
            return s;
        }
    }
}
