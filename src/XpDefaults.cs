using UnityEngine;

namespace ValHUD
{
    /// <summary>The defaults that belong to XP and its arrows together.</summary>
    internal static class XpDefaults
    {
        /// <summary>
        /// The experience bar as it ships: gold, horizontal, near the bottom center, level text and an icon, both
        /// placed just outside their edges of the bar.
        /// </summary>
        public static BarSpec Bar()
        {
            var bar = new BarSpec
            {
                Visible = true,
                Anchor = HudAnchor.BottomCenter, X = -100f, Y = 70f, Rotation = 0f, Length = 550f, Thickness = 10f,
                Orientation = BarOrientation.Horizontal,
                Direction = FillDirection.Normal,
                StartShape = BarEnd.Flat, EndShape = BarEnd.Flat,
                StartSlant = 0f, EndSlant = 0f,
                Color = new Color(0.95f, 0.78f, 0.25f, 1f),
                ColorEnd = new Color(0.62f, 0.45f, 0.1f, 1f),
                Gradient = GradientDirection.Vertical,
                Background = new Color(0f, 0f, 0f, 0.55f),
                OutlineThickness = 2f, OutlineColor = Color.black,
                TrailColor = new Color(1f, 0.95f, 0.85f, 0.5f),
                Fx = new EffectSpec { Shadow = false, Glow = false, Shine = false, GlowColor = new Color(0.95f, 0.78f, 0.25f, 0.45f) },
                ShowValue = true, ValueFormat = "Level {0}", ValueFontSize = 16f, ValueAttach = BarPoint.Bottom, ValueAlign = TextAlign.Center,
                ShowIcon = true, IconFile = "level-up.png", IconSize = 20f, IconAttach = BarPoint.Left, IconGlow = true,
                IconGlowColor = new Color(1f, 0.82f, 0.3f, 0.7f)
            };
            // Places the level text and icon just outside their edges of the bar. With font 16 and
            // icon 20: gap = 4.8, ValueY = -(4.8 + 8) = -12.8, IconX = -(4.8 + 10) = -14.8, and
            // ValueX and IconY are 0.
            Vector2 valueDir = Outward(bar.ValueAttach);
            Vector2 iconDir = Outward(bar.IconAttach);
            // The 4 floor applies to fonts below about 13.3, where 0.3 × size would be smaller.
            float gap = Mathf.Max(4f, bar.ValueFontSize * 0.3f);
            bar.ValueX = valueDir.x * gap;
            bar.ValueY = valueDir.y * (gap + bar.ValueFontSize * 0.5f);
            bar.IconX = iconDir.x * (gap + bar.IconSize * 0.5f);
            bar.IconY = iconDir.y * (gap + bar.IconSize * 0.5f);
            return bar;
        }

        /// <summary>
        /// How far a piece of the given size sits off a bar edge, pushed further out when the arrow is shown on
        /// that same edge.
        /// </summary>
        public static Vector2 TalentOffset(BarPoint attach, float size, BarPoint arrowAttach, float arrowSize, bool arrowShown, float fontSize)
        {
            float gap = Mathf.Max(4f, fontSize * 0.3f);
            float depth = gap + size * 0.5f;
            // When the arrow sits on the same edge, the piece moves past it plus one more gap.
            // Size 20, font 16, arrow 12: depth goes from 14.8 to 31.6.
            if (arrowShown && attach == arrowAttach) depth += arrowSize + gap;
            return Outward(attach) * depth;
        }

        /// <summary>A bar edge's outward direction (0 for the middle, which is only ever a text's alignment).</summary>
        public static Vector2 Outward(BarPoint p)
        {
            switch (p)
            {
                case BarPoint.Left: return Vector2.left;
                case BarPoint.Right: return Vector2.right;
                case BarPoint.Top: return Vector2.up;
                case BarPoint.Bottom: return Vector2.down;
                // Middle and any other point give zero, so offsets built from it collapse to 0 on
                // both axes.
                default: return Vector2.zero;
            }
        }
    }
}
