/*
 * Builds one slot's UI under a parent, then updates it as values change. The constructor creates
 * children in draw order, so later ones draw over earlier ones: a shape glow, fill and border, the
 * empty marker, an icon glow, an icon outline, the icon, the label and an optional name. SetIcon
 * is the per-update call. It records the last sprite and alpha, which SetGlowStyle,
 * SetOutlineStyle and the outline refresh reuse. The glow and outline sprites are rebuilt only
 * when the sprite or style changes, tracked through _glowFor and _outlineFor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI {
    /// <summary>One slot's visuals: an optional shaped background with fill,
    /// border and shadow, an optional glow, the icon over it, a count label
    /// and an optional name.</summary>
    internal class SlotView {
        public readonly RectTransform Root;
        public readonly Image Icon;
        public readonly TMPro.TextMeshProUGUI Label;
        public readonly TMPro.TextMeshProUGUI Name;
        public readonly Graphic Glow;
        /// <summary>
        /// Set only when the glow goes around the icon, and then Glow is this same image. A
        /// non-null value selects the sprite-based glow paths in SetIcon, SetGlowStyle and SetGlow.
        /// </summary>
        private readonly Image _iconGlow;
        private readonly float _iconSize;
        private float _glowRadius;
        private float _glowIntensity;
        /// <summary>
        /// The sprite the icon glow was last built for, so SetIcon rebuilds the glow only when the
        /// sprite changes.
        /// </summary>
        private Sprite _glowFor;
        /// <summary>
        /// Does the same for the outline. SetOutlineStyle clears it to force a rebuild.
        /// </summary>
        private Sprite _outlineFor;
        private Image _iconOutline;
        private Color _outlineColor;
        private float _outlineWidth;
        private bool _glowOn;
        private readonly ShapeGraphic _empty;
        private readonly bool _showEmptyMarker;
        private Sprite _lastSprite;
        /// <summary>
        /// The alpha passed to the last SetIcon. It multiplies the outline colour's alpha and
        /// starts at 1, so an outline styled before any SetIcon keeps its full alpha.
        /// </summary>
        private float _lastAlpha = 1f;

        public SlotView(Transform parent, SlotSpec spec, bool withName, bool showEmptyMarker = true, bool withOutline = false) {
            float s = spec.Size;
            var kind = KindFor(spec.Shape);
            var fx = spec.Fx;
            _showEmptyMarker = showEmptyMarker;

            Root = UiUtil.Rect("Slot", parent, Vector2.zero, new Vector2(s, s));
            UiUtil.Stretch(Root);
            Vector2 box = new Vector2(s, s);
            // A glow element is built if the glow is on now or may be switched on when ready.
            // GlowAround chooses between a shape halo behind the background and an image fitted to
            // the icon.
            bool mayGlow = fx.Glow || spec.GlowWhenReady;
            bool iconGlow = mayGlow && spec.GlowAround == GlowAround.Icon;

            // Only fx.Glow sets the starting state; SetGlow changes it later.
            _glowOn = fx.Glow;
            if (mayGlow && !iconGlow) {
                var glow = UiUtil.Shape("Glow", Root, kind, Vector2.zero, box, fx.GlowColor);
                glow.Mode = ShapeMode.Halo;
                glow.Thickness = fx.GlowSize;
                glow.Intensity = fx.GlowIntensity;
                Glow = glow;
            }

            // Without a background the border width counts as 0, so no border is drawn either.
            // With one, the fill is inset by the border width and is shadowed only when there is
            // no border; otherwise the border carries the shadow, so at most one of them has it.
            float borderWidth = spec.ShowBackground ? spec.BorderWidth : 0f;
            if (spec.ShowBackground) {
                var fill = UiUtil.Shape("Fill", Root, kind, Vector2.zero, box, spec.Color);
                fill.Inset = borderWidth;
                fill.Gradient = spec.Gradient;
                fill.Color2 = spec.ColorEnd;
                if (borderWidth <= 0f) { UiUtil.AddShadow(fill, fx); }
            }
            if (borderWidth > 0f) {
                var border = UiUtil.Shape("Border", Root, kind, Vector2.zero, box, spec.BorderColor);
                border.Mode = ShapeMode.Border;
                border.Thickness = borderWidth;
                UiUtil.AddShadow(border, fx);
            }

            // Empty marker, drawn under the icon by draw order.
            Vector2 iconPos = new Vector2(spec.IconX, spec.IconY);
            float iconSize = spec.IconSize;
            // The ring is 80% of the icon size, e.g. 40 for a 50 icon.
            _empty = UiUtil.Shape("Empty", Root, ShapeKind.Annulus, iconPos,
                new Vector2(iconSize * 0.8f, iconSize * 0.8f), spec.EmptyMarkerColor);
            _empty.RelativeThickness = 0.12f;
            _iconSize = iconSize;
            _glowRadius = fx.GlowSize;
            _glowIntensity = fx.GlowIntensity;

            // Starts disabled and without a sprite; SetIcon builds its sprite and turns it on.
            if (iconGlow) {
                _iconGlow = UiUtil.Img("IconGlow", Root, iconPos, new Vector2(iconSize, iconSize), fx.GlowColor);
                _iconGlow.preserveAspect = false;
                _iconGlow.enabled = false;
                Glow = _iconGlow;
            }
            if (withOutline) {
                _iconOutline = UiUtil.Img("IconOutline", Root, iconPos, new Vector2(iconSize, iconSize), Color.white);
                _iconOutline.preserveAspect = false;
                _iconOutline.enabled = false;
            }
            Icon = UiUtil.Img("Icon", Root, iconPos, new Vector2(iconSize, iconSize), Color.white);
            UiUtil.AddShadow(Icon, fx);

            float fs = spec.LabelFontSize;
            // The label box is at least five font sizes wide and 1.4 tall, e.g. a 40 slot with
            // font 12 gets 60 by 16.8.
            Label = UiUtil.Text("Label", Root,
                new Vector2(spec.LabelX, spec.LabelY),
                new Vector2(Mathf.Max(s, fs * 5f), fs * 1.4f),
                fs, TMPro.TextAlignmentOptions.Center, true, spec.Text);

            if (withName) {
                float ns = spec.NameFontSize;
                // The name box is at least twice the slot and fourteen font sizes wide, e.g. slot
                // 40 with font 10 gives max(80, 140) = 140 by 14.
                Name = UiUtil.Text("Name", Root,
                    new Vector2(spec.NameX, spec.NameY),
                    new Vector2(Mathf.Max(s * 2f, ns * 14f), ns * 1.4f),
                    ns, TMPro.TextAlignmentOptions.Center, false, spec.Text);
            }
        }

        /// <summary>Shows the sprite, or the empty marker when there is none, and
        /// keeps the outline and the icon glow in step with it.</summary>
        public void SetIcon(Sprite s, float alpha) {
            bool has = s != null;
            // The sprite is assigned only on change. Enabling and colour are still set on every
            // call.
            if (s != _lastSprite) { Icon.sprite = s; _lastSprite = s; }
            Icon.enabled = has;
            if (has) { Icon.color = new Color(1f, 1f, 1f, alpha); }
            // The marker shows only when there is no sprite and the view was built to show it.
            _empty.enabled = !has && _showEmptyMarker;
            _lastAlpha = alpha;
            if (_iconOutline != null) { RefreshOutline(s, has); }
            if (_iconGlow == null) { return; }
            if (s != _glowFor) { FitIconGlow(s); }
            // Needs the glow switched on, an icon present and a built glow sprite, since
            // IconGlow.For may return none.
            _iconGlow.enabled = _glowOn && has && _iconGlow.sprite != null;
        }

        /// <summary>Builds the glow for the sprite and sizes it to the icon's
        /// drawn size, scaled by the glow's own scale.</summary>
        private void FitIconGlow(Sprite s) {
            _glowFor = s;
            if (s == null) {
                _iconGlow.sprite = null;
                return;
            }
            // The radius goes in as a share of the icon size, e.g. radius 8 on a 64 icon gives
            // 0.125. The Max keeps sizes below 1 from dividing by a tiny number.
            var r = IconGlow.For(s, _glowRadius / Mathf.Max(_iconSize, 1f), _glowIntensity);
            _iconGlow.sprite = r.Sprite;
            if (r.Sprite == null) { return; }
            // The icon keeps its aspect inside the square. A 128x64 sprite (ar 2) on a 64 icon
            // draws as 64x32, and the glow is that size times the scale IconGlow returns.
            float ar = s.rect.width / Mathf.Max(s.rect.height, 1f);
            Vector2 drawn = ar >= 1f
                ? new Vector2(_iconSize, _iconSize / ar)
                : new Vector2(_iconSize * ar, _iconSize);
            _iconGlow.rectTransform.sizeDelta = Vector2.Scale(drawn, r.Scale);
        }

        /// <summary>Re-tints the glow and applies the new radius and intensity:
        /// an icon glow is rebuilt for the current sprite, a shape glow takes
        /// them directly.</summary>
        public void SetGlowStyle(Color color, float radius, float intensity) {
            if (Glow == null) { return; }
            _glowRadius = radius;
            _glowIntensity = intensity;
            Glow.color = color;
            if (_iconGlow != null) {
                // Clearing _glowFor makes FitIconGlow rebuild for the unchanged sprite. With no
                // sprite it stays null, so the next SetIcon with a sprite builds the glow.
                _glowFor = null;
                if (_lastSprite != null) { FitIconGlow(_lastSprite); }
                _glowFor = _lastSprite;
            } else if (Glow is ShapeGraphic sg) {
                sg.Thickness = radius;
                sg.Intensity = intensity;
            }
        }

        /// <summary>Sets the outline colour and width and rebuilds the outline
        /// for the current sprite.</summary>
        public void SetOutlineStyle(Color color, float width) {
            if (_iconOutline == null) { return; }
            _outlineColor = color;
            _outlineWidth = width;
            _outlineFor = null;
            RefreshOutline(_lastSprite, _lastSprite != null);
        }

        /// <summary>
        /// Rebuilds only when the sprite differs from the one last built for. No sprite or a width
        /// of 0 leaves the outline without a sprite and hidden. Visibility and tint are reapplied
        /// on every call so they follow the current alpha.
        /// </summary>
        private void RefreshOutline(Sprite s, bool has) {
            if (s != _outlineFor) {
                _outlineFor = s;
                _iconOutline.sprite = null;
                if (s != null && _outlineWidth > 0f) {
                    var r = IconGlow.Outline(s, _outlineWidth / Mathf.Max(_iconSize, 1f));
                    _iconOutline.sprite = r.Sprite;
                    if (r.Sprite != null) {
                        _iconOutline.rectTransform.sizeDelta =
                            Vector2.Scale(IconGlow.DrawnSize(s, _iconSize), r.Scale);
                    }
                }
            }
            _iconOutline.enabled = has && _outlineWidth > 0f && _iconOutline.sprite != null;
            _iconOutline.color = new Color(_outlineColor.r, _outlineColor.g, _outlineColor.b, _outlineColor.a * _lastAlpha);
        }

        public void SetLabel(string text) { if (Label.text != text) { Label.text = text; } }

        /// <summary>An icon glow hides with the icon itself. The alpha is driven
        /// through the canvas renderer.</summary>
        public void SetGlow(bool on, float alpha) {
            if (Glow == null) { return; }
            _glowOn = on;
            // A shape glow follows on alone. An icon glow also needs the icon shown and a built
            // glow sprite, so it stays hidden with no icon even when on. Alpha is set only while
            // shown.
            bool want = on && (_iconGlow == null || (Icon.enabled && _iconGlow.sprite != null));
            if (Glow.enabled != want) { Glow.enabled = want; }
            if (want) { Glow.canvasRenderer.SetAlpha(alpha); }
        }
        public void SetName(string text) {
            if (Name != null && Name.text != text) { Name.text = text; }
        }

        /// <summary>
        /// Any shape other than Square or Circle maps to a diamond.
        /// </summary>
        public static ShapeKind KindFor(SlotShape s) {
            switch (s) {
                case SlotShape.Square: return ShapeKind.Square;
                case SlotShape.Circle: return ShapeKind.Circle;
                default: return ShapeKind.Diamond;
            }
        }
    }
}
