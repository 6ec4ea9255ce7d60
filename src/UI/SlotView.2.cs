/*
 * Builds and updates one HUD item slot. The constructor stacks its layers under a stretched root
 * in draw order: an optional slot-shaped halo, the background fill, the border, the empty marker,
 * an optional icon halo and icon outline, the icon, and then the quantity label and optional name
 * label. After that, SetIcon is the per-update entry point: it swaps the sprite only when it
 * changes, shows the empty marker when there is no sprite, and drives the outline and icon halo.
 * Those two are regenerated through IconGlow only when the sprite differs from the one they were
 * built for. SetGlowStyle and SetOutlineStyle clear that record so the next rebuild uses the new
 * sizes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValHUD.UI
{
    // One item slot: a shape tinted with its fill colours, a border, an icon and a
    // quantity label. Everything is parented to a single root so the whole slot can
    // move or scale as one.
    internal class SlotView
    {
        public readonly RectTransform Root;
        public readonly Image Icon;
        public readonly TextMeshProUGUI Label;
        public readonly TextMeshProUGUI Name;
        /// <summary>
        /// Either the slot-shaped halo or the icon halo image, never both, chosen by GlowAround;
        /// null when neither Glow nor GlowWhenReady is set.
        /// </summary>
        public readonly Graphic Glow;
        private readonly Image _iconGlow;
        private readonly float _iconSize;
        private float _glowRadius;
        private float _glowIntensity;
        /// <summary>
        /// The sprite the icon halo was last built for; a different sprite in SetIcon triggers
        /// FitIconGlow.
        /// </summary>
        private Sprite _glowFor;
        /// <summary>
        /// The sprite the icon outline was last built for; null forces RefreshOutline to rebuild
        /// it.
        /// </summary>
        private Sprite _outlineFor;
        private Image _iconOutline;
        private Color _outlineColor;
        private float _outlineWidth;
        /// <summary>
        /// Read by SetIcon only for the icon halo. It starts from fx.Glow alone, so a halo built
        /// just for GlowWhenReady stays hidden until SetGlow(true).
        /// </summary>
        private bool _glowOn;
        private readonly ShapeGraphic _empty;
        private readonly bool _showEmptyMarker;
        private Sprite _lastSprite;
        // The icon alpha last set; the outline follows it.
        private float _lastAlpha = 1f;

        public SlotView(Transform parent, SlotSpec spec, bool withName, bool showEmptyMarker = true,
            bool withOutline = false)
        {
            float size = spec.Size;
            ShapeKind kind = KindFor(spec.Shape);
            EffectSpec fx = spec.Fx;
            _showEmptyMarker = showEmptyMarker;

            // Root
            Root = UiUtil.Rect("Slot", parent, Vector2.zero, new Vector2(size, size));
            UiUtil.Stretch(Root);

            Vector2 shapeSize = new Vector2(size, size);
            // Either flag builds a halo; GlowWhenReady alone builds it without showing it.
            bool glowOn = fx.Glow || spec.GlowWhenReady;
            bool glowIcon = glowOn && spec.GlowAround == GlowAround.Icon;
            _glowOn = fx.Glow;
            // The slot halo is created first so it draws beneath every other layer.
            if (glowOn && !glowIcon)
            {
                ShapeGraphic glow = UiUtil.Shape("Glow", Root, kind, Vector2.zero, shapeSize, fx.GlowColor);
                glow.Mode = ShapeMode.Halo;
                glow.Thickness = fx.GlowSize;
                glow.Intensity = fx.GlowIntensity;
                Glow = glow;
            }

            // A border only counts when the background is shown.
            float border = spec.ShowBackground ? spec.BorderWidth : 0f;
            if (spec.ShowBackground)
            {
                ShapeGraphic fill = UiUtil.Shape("Fill", Root, kind, Vector2.zero, shapeSize, spec.Color);
                // The fill is inset by the border width so it sits inside the border line.
                fill.Inset = border;
                fill.Gradient = spec.Gradient;
                fill.Color2 = spec.ColorEnd;
                // The shadow goes on the outermost drawn layer: the fill when there is no border,
                // otherwise the border.
                if (border <= 0f) UiUtil.AddShadow(fill, fx);
            }
            if (border > 0f)
            {
                ShapeGraphic line = UiUtil.Shape("Border", Root, kind, Vector2.zero, shapeSize, spec.BorderColor);
                line.Mode = ShapeMode.Border;
                line.Thickness = border;
                UiUtil.AddShadow(line, fx);
            }

            // The "empty" marker, shown when the slot has no item.
            Vector2 center = new Vector2(spec.IconX, spec.IconY);
            float isize = spec.IconSize;
            // A ring at 80% of the icon size; for example, a 32-unit icon gives a 25.6-unit
            // marker.
            _empty = UiUtil.Shape("Empty", Root, ShapeKind.Annulus, center,
                new Vector2(isize * 0.8f, isize * 0.8f), spec.EmptyMarkerColor);
            _empty.RelativeThickness = 0.12f;

            _iconSize = isize;
            _glowRadius = fx.GlowSize;
            _glowIntensity = fx.GlowIntensity;
            if (glowIcon)
            {
                _iconGlow = UiUtil.Img("IconGlow", Root, center,
                    new Vector2(isize, isize), fx.GlowColor);
                _iconGlow.preserveAspect = false;
                // Stays hidden until SetIcon has built a halo sprite for a real icon.
                _iconGlow.enabled = false;
                Glow = _iconGlow;
            }
            // Created before the icon so the outline draws behind it.
            if (withOutline)
            {
                _iconOutline = UiUtil.Img("IconOutline", Root, center,
                    new Vector2(isize, isize), Color.white);
                _iconOutline.preserveAspect = false;
                _iconOutline.enabled = false;
            }
            Icon = UiUtil.Img("Icon", Root, center, new Vector2(isize, isize), Color.white);
            UiUtil.AddShadow(Icon, fx);

            float labelSize = spec.LabelFontSize;
            // The width is the larger of the slot size and five font sizes. For example, slot 40
            // and font 12 give a 60 by 16.8 box.
            Label = UiUtil.Text("Label", Root, new Vector2(spec.LabelX, spec.LabelY),
                new Vector2(Mathf.Max(size, labelSize * 5f), labelSize * 1.4f), labelSize,
                TextAlignmentOptions.Center, true, spec.Text);
            if (withName)
            {
                float nameSize = spec.NameFontSize;
                Name = UiUtil.Text("Name", Root, new Vector2(spec.NameX, spec.NameY),
                    new Vector2(Mathf.Max(size * 2f, nameSize * 14f), nameSize * 1.4f),
                    nameSize, TextAlignmentOptions.Center, false, spec.Text);
            }
        }

        public void SetIcon(Sprite s, float alpha)
        {
            bool has = s != null;
            // The sprite is only reassigned when it changes.
            if (s != _lastSprite)
            {
                Icon.sprite = s;
                _lastSprite = s;
            }
            Icon.enabled = has;
            if (has) Icon.color = new Color(1f, 1f, 1f, alpha);
            // The marker shows only for an empty slot, and only when the marker is enabled.
            _empty.enabled = !has && _showEmptyMarker;
            // Stored before RefreshOutline, which multiplies the outline alpha by this value.
            _lastAlpha = alpha;
            if (_iconOutline != null) RefreshOutline(s, has);
            if (_iconGlow != null)
            {
                // The halo follows the item shape, so it is rebuilt when the item
                // changes — not on every frame's alpha.
                if (s != _glowFor) FitIconGlow(s);
                // Shown only when glow is on, an icon is present, and IconGlow produced a halo
                // sprite.
                _iconGlow.enabled = _glowOn && has && _iconGlow.sprite != null;
            }
        }

        // Sizes and shapes the icon halo to the current icon and strength. The size is
        // the icon's drawn size — an aspect-preserving icon is smaller than the box it
        // is drawn on, and the halo has to keep the same distance around whatever is
        // actually drawn.
        private void FitIconGlow(Sprite s)
        {
            _glowFor = s;
            // A null sprite clears the halo and skips sizing.
            if (s == null)
            {
                _iconGlow.sprite = null;
                return;
            }
            // The softness is measured relative to the icon size.
            IconGlow.Result halo = IconGlow.For(s, _glowRadius / Mathf.Max(_iconSize, 1f),
                _glowIntensity);
            _iconGlow.sprite = halo.Sprite;
            if (halo.Sprite == null) return;
            // For example, a 64 by 32 sprite has aspect 2, so a 32-unit icon draws at 32 by 16,
            // and that is scaled by halo.Scale.
            float aspect = s.rect.width / Mathf.Max(s.rect.height, 1f);
            Vector2 drawn = aspect >= 1f
                ? new Vector2(_iconSize, _iconSize / aspect)
                : new Vector2(_iconSize * aspect, _iconSize);
            _iconGlow.rectTransform.sizeDelta = Vector2.Scale(drawn, halo.Scale);
        }

        // Restyles the glow; an icon halo is rebuilt for the current sprite.
        public void SetGlowStyle(Color color, float radius, float intensity)
        {
            if (Glow == null) return;
            _glowRadius = radius;
            _glowIntensity = intensity;
            Glow.color = color;
            if (_iconGlow != null)
            {
                // Clearing the record forces FitIconGlow to rebuild for the current sprite with
                // the new radius and intensity.
                _glowFor = null;
                if (_lastSprite != null) FitIconGlow(_lastSprite);
                _glowFor = _lastSprite;
            }
            else if (Glow is ShapeGraphic shape)
            {
                // A slot-shaped halo is restyled in place, with no rebuild.
                shape.Thickness = radius;
                shape.Intensity = intensity;
            }
        }

        public void SetOutlineStyle(Color color, float width)
        {
            if (_iconOutline == null) return;
            _outlineColor = color;
            _outlineWidth = width;
            // Forces the outline to be rebuilt at the new width.
            _outlineFor = null;
            RefreshOutline(_lastSprite, _lastSprite != null);
        }

        private void RefreshOutline(Sprite s, bool has)
        {
            if (s != _outlineFor)
            {
                _outlineFor = s;
                _iconOutline.sprite = null;
                // A zero width leaves no outline sprite, so the outline stays hidden.
                if (s != null && _outlineWidth > 0f)
                {
                    IconGlow.Result o = IconGlow.Outline(s, _outlineWidth / Mathf.Max(_iconSize, 1f));
                    _iconOutline.sprite = o.Sprite;
                    if (o.Sprite != null)
                        _iconOutline.rectTransform.sizeDelta =
                            Vector2.Scale(IconGlow.DrawnSize(s, _iconSize), o.Scale);
                }
            }
            _iconOutline.enabled = has && _outlineWidth > 0f && _iconOutline.sprite != null;
            // The outline fades with the icon, because its alpha is scaled by the last icon alpha.
            _iconOutline.color = new Color(_outlineColor.r, _outlineColor.g, _outlineColor.b,
                _outlineColor.a * _lastAlpha);
        }

        public void SetLabel(string text)
        {
            // Assigned only when it differs, so an unchanged count does not mark the text for
            // rebuilding.
            if (Label.text != text) Label.text = text;
        }

        public void SetGlow(bool on, float alpha)
        {
            if (Glow == null) return;
            _glowOn = on;
            // A slot halo is always ready; an icon halo also needs a visible icon and a built halo
            // sprite.
            bool iconReady = _iconGlow == null || (Icon.enabled && _iconGlow.sprite != null);
            bool show = on && iconReady;
            if (Glow.enabled != show) Glow.enabled = show;
            // The alpha goes through the canvas renderer, so the style colour set on Glow.color is
            // left unchanged.
            if (show) Glow.canvasRenderer.SetAlpha(alpha);
        }

        public void SetName(string text)
        {
            if (Name != null && Name.text != text) Name.text = text;
        }

        public static ShapeKind KindFor(SlotShape s)
        {
            switch (s)
            {
                case SlotShape.Square: return ShapeKind.Square;
                case SlotShape.Circle: return ShapeKind.Circle;
                default: return ShapeKind.Diamond;
            }
        }
    }
}
