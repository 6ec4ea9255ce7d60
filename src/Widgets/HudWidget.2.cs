using UnityEngine;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    /// <summary>One movable piece of the HUD (chip, stats window, message block, ...).</summary>
    internal abstract class HudWidget
    {
        /// <summary>Shadow styling of this widget's own text, handed on when the widget is
        /// placed.</summary>
        protected EffectSpec Fx;

        protected HudWidget(string name)
        {
            Name = name;
        }

        /// <summary>Build the widget's UI under <see cref="Root"/>.</summary>
        protected abstract void Build(ResolvedHud r);

        /// <summary>Update UI content or visibility.</summary>
        public abstract void Tick(Player player, float dt);

        /// <summary>The arrangement settings of this widget.</summary>
        public abstract MoveSettings Move { get; }

        /// <summary>Where the widget attaches on screen right now: an anchor corner, a local
        /// offset from it and the tilt in degrees.</summary>
        protected abstract void GetPlacement(ResolvedHud r, out HudAnchor anchor,
                                             out Vector2 position, out float rotation);

        public string Name { get; }
        public RectTransform Root { get; private set; }

        /// <summary>Create the root rect and build content. Call once.</summary>
        public void Create(Transform container, ResolvedHud r)
        {
            // The root is a zero-size rect at the container's lower-left corner. Build runs before
            // Place, so OnPlaced and the shadow pass see the finished children.
            Root = UiUtil.Rect(Name, container, Vector2.zero, Vector2.zero);
            Build(r);
            Place(r);
        }

        /// <summary>Re-attach + re-scale + re-rotate root (cheap; call when config/layout change).</summary>
        public void Place(ResolvedHud r)
        {
            GetPlacement(r, out HudAnchor anchor, out Vector2 pos, out float rotation);
            // Worked example: pos (100, -40), scale 1.5 and global offset (10, 0) give an anchored
            // position of (160, -60).
            float scale = HudConfig.Scale.Value;
            Vector2 pt = AnchorPoint(anchor);
            // Equal min and max make a point anchor, so the root keeps its own size instead of
            // stretching with the container.
            Root.anchorMin = Root.anchorMax = pt;
            // The scale applies to the offset; the global offset is added unscaled.
            Root.anchoredPosition = pos * scale + new Vector2(HudConfig.OffsetX.Value, HudConfig.OffsetY.Value);
            Root.localScale = new Vector3(scale, scale, 1f);
            Root.localEulerAngles = new Vector3(0f, 0f, rotation);
            // Runs after the rotation is set, so subclasses can counter-rotate or align children
            // against the final tilt.
            OnPlaced(rotation);
            UiUtil.LocalizeShadows(Root, Fx);
        }

        /// <summary>Hook for subclasses after placement (e.g. align children vertically).</summary>
        protected virtual void OnPlaced(float rotation) { }

        public static Vector2 AnchorPoint(HudAnchor a)
        {
            switch (a)
            {
                case HudAnchor.TopLeft: return new Vector2(0f, 1f);
                case HudAnchor.BottomRight: return new Vector2(1f, 0f);
                case HudAnchor.TopRight: return new Vector2(1f, 1f);
                case HudAnchor.BottomCenter: return new Vector2(0.5f, 0f);
                case HudAnchor.TopCenter: return new Vector2(0.5f, 1f);
                case HudAnchor.Center: return new Vector2(0.5f, 0.5f);
                // Any anchor not listed here attaches to the lower-left corner.
                default: return new Vector2(0f, 0f);
            }
        }
    }
}
