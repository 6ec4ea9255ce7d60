/*
 * Computes default sizes and offsets for the content of bars and slots and writes them back into
 * the spec passed in. ApplyBar first derives the icon size from the value font size and then
 * places the content. PlaceBarContent can also be called on its own to re-place content around
 * whatever icon size the spec already has. ApplySlot scales a per-shape table of fractions by the
 * slot size and keeps fonts at or above fixed minimums.
 */
using UnityEngine;

namespace ValHUD
{
    // Default placement of the icon, value and labels on bars and slots.
    internal static class LayoutDefaults
    {
        // Font sizes never go below these.
        private const float MinLabel = 17f;
        private const float MinName = 13f;

        public static void ApplyBar(BarSpec s)
        {
            // At the default font size of 22 this gives an icon size of 15.4.
            s.IconSize = s.ValueFontSize * 0.7f;
            PlaceBarContent(s);
        }

        public static void PlaceBarContent(BarSpec s)
        {
            float value = s.ValueFontSize;
            // The gap is at least 4; at value 22 it is 6.6.
            float gap = Mathf.Max(4f, value * 0.3f);
            float icon = s.IconSize;

            BarPoint attach;
            float direction;
            // The icon and the value attach to the same end of the bar. That end is Top or Right
            // normally and Bottom or Left when reversed, and the sign of the offsets follows it:
            // +1 for Top or Right, -1 for Bottom or Left.
            if (s.Vertical)
            {
                attach = s.Reversed ? BarPoint.Bottom : BarPoint.Top;
                direction = s.Reversed ? -1f : 1f;
            }
            else
            {
                attach = s.Reversed ? BarPoint.Left : BarPoint.Right;
                direction = s.Reversed ? -1f : 1f;
            }
            s.IconAttach = s.ValueAttach = attach;

            if (s.Vertical)
            {
                s.IconX = 0;
                s.IconY = direction * (gap + icon * 0.5f);
                s.ValueX = 0;
                // Stacks the value past the icon. With value 22, icon 15.4 and gap 6.6, IconY is
                // 6.6 + 7.7 = 14.3 and ValueY is 6.6 + 15.4 + 5.5 + 12.1 = 39.6, both negated when
                // reversed.
                s.ValueY = direction * (gap + icon + value * 0.25f + value * 0.55f);
                s.ValueAlign = TextAlign.Center;
            }
            else
            {
                s.IconX = direction * (gap + icon * 0.5f);
                s.IconY = 0;
                // With the same numbers, IconX is 14.3 and ValueX is 6.6 + 15.4 + 6.6 = 28.6.
                s.ValueX = direction * (gap + icon + value * 0.3f);
                s.ValueY = 0;
                // Reversed bars right-align the value and others left-align it.
                s.ValueAlign = s.Reversed ? TextAlign.Right : TextAlign.Left;
            }
        }

        // Per slot shape, as fractions of the slot size: icon size and height, label font
        // and height, name font and height. A guardian that shows its name puts the label
        // just above the name.
        private struct SlotTable
        {
            public float Icon, IconY, Label, LabelY, Name, NameY;
            public SlotTable(float icon, float iconY, float label, float labelY, float name, float nameY)
            { Icon = icon; IconY = iconY; Label = label; LabelY = labelY; Name = name; NameY = nameY; }
        }

        private static readonly SlotTable Diamond = new SlotTable(0.34f, 0.12f, 0.20f, -0.20f, 0.085f, -0.25f);
        private static readonly SlotTable Square = new SlotTable(0.46f, 0.10f, 0.22f, -0.28f, 0.100f, -0.33f);
        private static readonly SlotTable Circle = new SlotTable(0.44f, 0.10f, 0.22f, -0.27f, 0.100f, -0.31f);

        public static void ApplySlot(SlotSpec s, bool guardian)
        {
            // Any shape other than Square or Circle falls back to the Diamond table.
            SlotTable t = s.Shape == SlotShape.Square ? Square
                : s.Shape == SlotShape.Circle ? Circle : Diamond;

            float size = s.Size;
            s.IconSize = size * t.Icon; s.IconX = 0; s.IconY = size * t.IconY;
            // For a Square slot of size 100: icon 46 at Y 10, label font max(17, 22) = 22 at Y
            // -28, name font max(13, 10) = 13 at Y -33. A size-50 Diamond slot gets label font 17,
            // because 10 is raised to the minimum.
            s.LabelFontSize = Mathf.Max(MinLabel, size * t.Label); s.LabelX = 0; s.LabelY = size * t.LabelY;
            s.NameFontSize = Mathf.Max(MinName, size * t.Name); s.NameX = 0; s.NameY = size * t.NameY;

            // Stacks the label 1.2 name-font heights above the name. For the Square slot of size
            // 100, that is -33 + 15.6 = -17.4.
            if (guardian && s.ShowName) s.LabelY = s.NameY + s.NameFontSize * 1.2f;
        }
    }
}
