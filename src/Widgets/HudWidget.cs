using BepInEx.Configuration;
using UnityEngine;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // Where a widget lives and how it moves. Each widget owns its own settings, which is what
    // lets the player move them independently.
    internal sealed class MoveSettings
    {
        public MoveSettings(ConfigEntry<HudAnchor> anchor, ConfigEntry<float> x, ConfigEntry<float> y,
            ConfigEntry<float> rotation)
        {
            Anchor = anchor;
            X = x;
            Y = y;
            Rotation = rotation;
        }

        public readonly ConfigEntry<HudAnchor> Anchor;
        public readonly ConfigEntry<float> X;
        public readonly ConfigEntry<float> Y;
        public readonly ConfigEntry<float> Rotation;
    }

    // One element of the HUD (the health bar, the stamina bar, ...). A widget builds its own
    // child of the HUD container, owns its settings and its position, and every frame updates
    // whatever it draws. Keeping each one self-contained means disabling a bar disables one
    // GameObject.
    internal abstract class HudWidget
    {
        protected HudWidget(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public RectTransform Root { get; private set; }

        // The widget's effect settings, also used for its text shadows.
        protected EffectSpec Fx;

        public void Create(Transform container, ResolvedHud r)
        {
            // Root starts zero-sized at the container's origin. Build sets the size and Fx, and
            // Place must come after it because it reads Fx for the shadows.
            Root = UiUtil.Rect(Name, container, Vector2.zero, Vector2.zero);
            Build(r);
            Place(r);
        }

        protected abstract void Build(ResolvedHud r);
        public abstract void Tick(Player player, float dt);
        public abstract MoveSettings Move { get; }

        // Position is separate from Build because it can change without rebuilding the widget.
        public void Place(ResolvedHud r)
        {
            GetPlacement(r, out var anchor, out var position, out float rotation);
            float scale = HudConfig.Scale.Value;

            Vector2 point = AnchorPoint(anchor);
            // Both anchors share one point, so the widget never stretches with the screen and its
            // position is measured from that point.
            Root.anchorMin = Root.anchorMax = point;
            // Only the widget's own position is scaled. At scale 1.5, position (100, 0) and
            // OffsetX 10 give x = 160.
            Root.anchoredPosition =
                position * scale + new Vector2(HudConfig.OffsetX.Value, HudConfig.OffsetY.Value);
            Root.localScale = new Vector3(scale, scale, 1f);
            Root.localEulerAngles = new Vector3(0f, 0f, rotation);
            OnPlaced(rotation);
            // Shadows and the rotation meet here: a text shadow's offset rides the canvas, so at
            // 90 degrees it would land wherever the text is turning to rather than below it.
            UiUtil.LocalizeShadows(Root, Fx);
        }

        protected abstract void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation);

        /// <summary>
        /// Called after every placement, for widgets whose contents depend on the rotation.
        /// </summary>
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
                case HudAnchor.CenterLeft: return new Vector2(0f, 0.5f);
                case HudAnchor.CenterRight: return new Vector2(1f, 0.5f);
                // BottomLeft and any unlisted value sit at the bottom-left corner.
                default: return new Vector2(0f, 0f);
            }
        }
    }
}
