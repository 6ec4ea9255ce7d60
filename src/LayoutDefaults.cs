/*
 * Computes default placement for bar and slot contents from sizes the user sets. For bars, the
 * icon and the value text are pinned to the fill-end point and offset outward along the bar,
 * spaced from the value font size. For slots, a per-shape table of fractions is scaled by the slot
 * size, with minimum font sizes. The computed values are written straight into the given spec
 * objects.
 */
using UnityEngine;

namespace ValHUD
{
    internal static class LayoutDefaults
    {
        /// <summary>
        /// Fractions of the slot size; the Y entries are signed offsets, positive for the icon and
        /// negative for the label and name.
        /// </summary>
        private struct SlotTable
        {
            public float Icon, IconY, Label, LabelY, Name, NameY;
            public SlotTable(float icon, float iconY, float label, float labelY, float name, float nameY)
            {
                Icon = icon; IconY = iconY; Label = label; LabelY = labelY; Name = name; NameY = nameY;
            }
        }

        /// <summary>
        /// Also the fallback for any shape that is neither square nor circle.
        /// </summary>
        private static readonly SlotTable Diamond = new SlotTable(0.34f, 0.12f, 0.20f, -0.20f, 0.085f, -0.25f);
        private static readonly SlotTable Square = new SlotTable(0.46f, 0.10f, 0.22f, -0.28f, 0.100f, -0.33f);
        private static readonly SlotTable Circle = new SlotTable(0.44f, 0.10f, 0.22f, -0.27f, 0.100f, -0.31f);

        /// <summary>
        /// Floors for the label and name fonts so small slots keep readable text.
        /// </summary>
        private const float MinLabel = 17f;
        private const float MinName = 13f;

        /// <summary>Sizes the icon off the value font and places both off a bar's fill end.</summary>
        public static void ApplyBar(BarSpec s)
        {
            // Overwrites any icon size set before; PlaceBarContent alone keeps the current one.
            // Example: font 22 gives icon 15.4.
            s.IconSize = s.ValueFontSize * 0.7f;
            PlaceBarContent(s);
        }

        /// <summary>
        /// Places the icon and the value off the fill end, outward along the bar. Off a
        /// vertical bar the value is centered.
        /// </summary>
        public static void PlaceBarContent(BarSpec s)
        {
            float font = s.ValueFontSize;
            // Example: font 22 gives gap 6.6; font 10 gives 3, so the 4-pixel floor applies.
            float gap = Mathf.Max(4f, font * 0.3f);
            float icon = s.IconSize;
            s.ValueAttach = s.IconAttach =
                s.Vertical ? (s.Reversed ? BarPoint.Bottom : BarPoint.Top) : (s.Reversed ? BarPoint.Left : BarPoint.Right);
            float outward = s.Reversed ? -1f : 1f;
            if (s.Vertical)
            {
                s.IconX = 0f;
                s.IconY = outward * (gap + icon * 0.5f);
                s.ValueX = 0f;
                // Worked with font 22, icon 15.4, gap 6.6: IconY = 14.3 and ValueY = 6.6 + 15.4 +
                // 5.5 + 12.1 = 39.6, both negated on a reversed bar.
                s.ValueY = outward * (gap + icon + font * 0.25f + font * 0.55f);
                s.ValueAlign = TextAlign.Center;
            }
            else
            {
                s.IconX = outward * (gap + icon * 0.5f);
                s.IconY = 0f;
                // Same numbers: IconX = 14.3, ValueX = 6.6 + 15.4 + 6.6 = 28.6; the text aligns
                // away from the icon.
                s.ValueX = outward * (gap + icon + font * 0.3f);
                s.ValueY = 0f;
                s.ValueAlign = s.Reversed ? TextAlign.Right : TextAlign.Left;
            }
        }

        public static void ApplySlot(SlotSpec s, bool guardian)
        {
            SlotTable t = s.Shape == SlotShape.Square ? Square : s.Shape == SlotShape.Circle ? Circle : Diamond;
            float size = s.Size;
            // Example: a square of size 100 gives icon 46 at Y 10, label font max(17, 22) = 22 at
            // Y -28, name font max(13, 10) = 13 at Y -33.
            s.IconSize = size * t.Icon;
            s.IconX = 0f;
            s.IconY = size * t.IconY;
            s.LabelFontSize = Mathf.Max(MinLabel, size * t.Label);
            s.LabelX = 0f;
            s.LabelY = size * t.LabelY;
            s.NameFontSize = Mathf.Max(MinName, size * t.Name);
            s.NameX = 0f;
            s.NameY = size * t.NameY;

            if (guardian && s.ShowName)
                s.LabelY = s.NameY + s.NameFontSize * 1.2f;
        }
    }
}
