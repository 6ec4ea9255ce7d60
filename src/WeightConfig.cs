/*
 * Binds the carry weight section: the text showing carried and max weight, its warning and at-max
 * colors, and the threshold below which it hides. It also binds the icon beside the text, with its
 * outline, shadow and glow. The constructor seeds each entry from a WeightSpec, hooks a dropdown
 * editor to the icon file entry, and lists the entries with labels. It then adds visibility rules
 * so that dependent settings only show while their switch is on. Resolve turns the current values
 * back into a WeightSpec, regrouping the icon entries into an IconLook.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// The carry weight's section (09.): an icon and the carried / max weight as text, with a warning color
    /// near the max and another once the max is reached.
    /// </summary>
    internal class WeightConfig : ElementConfig
    {
        /// <summary>
        /// Given to the base constructor along with the config file. Because it is public and
        /// const, other code can name this section without an instance.
        /// </summary>
        public const string SectionName = "09. Weight";

        public readonly ConfigEntry<bool> Visible, IconShow, IconShadow, IconGlow;
        public readonly ConfigEntry<HudAnchor> Anchor;
        public readonly ConfigEntry<WeightTextSide> TextSide;
        /// <summary>
        /// ShowAbove and WarnAbove hold percentages of the max carry weight, not fractions. Resolve
        /// copies them unchanged into ShowAbovePercent and WarnAbovePercent, so 75 stays 75.
        /// </summary>
        public readonly ConfigEntry<float> X, Y, Rotation, FontSize, Spacing, ShowAbove, WarnAbove;
        /// <summary>
        /// The icon's shadow offset is a single Vector2 in the spec but two float entries here, one
        /// per axis.
        /// </summary>
        public readonly ConfigEntry<float> IconSize, IconOutlineWidth, IconShadowOffsetX, IconShadowOffsetY, IconGlowSize;
        public readonly ConfigEntry<float> IconGlowIntensity;
        /// <summary>
        /// Format is a composite format string with {0} for the carried and {1} for the max weight.
        /// IconFile holds a PNG file name, edited through ImagePicker's dropdown.
        /// </summary>
        public readonly ConfigEntry<string> Format, IconFile;
        public readonly ConfigEntry<Color> TextColor, OverColor, WarnColor, IconColor, IconOutlineColor, IconShadowColor, IconGlowColor;

        /// <summary>
        /// Defaults come from the WeightSpec argument. The text color and icon settings are read
        /// from its nested Text and Icon members, and the two thresholds come from WarnAbovePercent
        /// and ShowAbovePercent, whose names differ from the entries here.
        /// </summary>
        public WeightConfig(ConfigFile cfg, WeightSpec d) : base(cfg, SectionName)
        {
            Visible = B("Visible", d.Visible, "Shows the carry weight: an icon and the weight you carry / your max carry weight.", false);
            Anchor = B("Anchor", d.Anchor, "The screen point the weight is positioned from: a corner, the middle of the top or bottom edge, or the Center. X and Y move its center away from it.", true);
            X = F("X", d.X, -4000f, 4000f, "Horizontal distance from Anchor to the weight's center (positive = right). "
                + "Every distance is multiplied by General > Scale.", true);
            Y = F("Y", d.Y, -4000f, 4000f, "Vertical distance from Anchor to the weight's center (positive = up).", true);
            Rotation = F("Rotation", d.Rotation, -180f, 180f,
                "Turns the icon and number around their center, in degrees (positive = counter-clockwise).", true);
            Format = B("Format", d.Format, "What the text says. {0} = the weight you carry, {1} = your max carry weight "
                + "(Megingjord and similar included). Examples: \"{0} / {1}\" (123 / 300), \"{0}\" (123 only), \"{0}/{1} kg\".", false);
            FontSize = F("FontSize", d.FontSize, 6f, 96f, "Size of the text. The font is General > Numbers: Font.", false);
            TextColor = B("TextColor", d.Text.Color, "Color of the text.", false);
            // OverColor is never hidden by any rule below, while WarnColor is hidden once
            // WarnAbove is 0. Setting either equal to TextColor leaves the color unchanged across
            // that threshold.
            OverColor = B("OverColor", d.OverColor, "Color of the text once you carry your max or more (you are slowed down). "
                + "Set it equal to Text: Color to turn this off.", false);
            WarnColor = B("WarnColor", d.WarnColor, "Color of the text while you are close to your max: from Text: Warning Starts At "
                + "(% Of Max) up to the max. Below that the text uses Text: Color. Set it equal to Text: Color to turn this off.", false);
            // Example: with 75 and a max carry weight of 300, the warning starts at three
            // quarters, 225 carried. At 0 the warning is off, and the rule further down also hides
            // WarnColor.
            WarnAbove = F("WarnAbove", d.WarnAbovePercent, 0f, 100f, "The percent of your max carry weight where the text turns "
                + "to Text: Warning Color. 75 = at three quarters. 0 = no warning color.", false);
            Spacing = F("Spacing", d.Spacing, 0f, 50f, "Gap between the icon and the text.", false);
            // Like WarnAbove, this is a percent of the max, so 70 with a max of 300 means hidden
            // below 210 carried. At 0 the weight is always shown.
            ShowAbove = F("ShowAbove", d.ShowAbovePercent, 0f, 100f, "Hides the weight while you carry less than this percent of your max. "
                + "0 = always shown. Example: 70 = it appears once you are at 70 % of your capacity. Edit mode always shows it.", false);
            BindText("the weight", d.Text, "Text");

            IconShow = B("IconShow", d.Icon.Show, "Shows the icon next to the text.", false);
            IconFile = B("IconFile", d.Icon.File, "A PNG in plugins/ValHUD/icons. Pick one from the list: weight-gold, -steel, -iron and several backpacks "
                + "(colored; keep Icon: Color white to keep their colors). Your own PNGs in the icons folder show up in the list too: white on transparent, "
                + "then Icon: Color tints them. A missing file falls back to a small diamond (the log says so).", false);
            IconSize = F("IconSize", d.Icon.Size, 2f, 200f, "Size of the icon.", false);
            IconColor = B("IconColor", d.Icon.Color, "Color the icon is tinted with. White keeps a PNG's own colors.", false);
            IconOutlineWidth = F("IconOutlineWidth", d.Icon.OutlineWidth, 0f, 10f, "A solid line around the icon's own shape. 0 = none.", false);
            IconOutlineColor = B("IconOutlineColor", d.Icon.OutlineColor, "Color of the icon's outline.", false);
            IconShadow = B("IconShadow", d.Icon.Shadow, "Drop shadow under the icon.", false);
            IconShadowColor = B("IconShadowColor", d.Icon.ShadowColor, "Color of the icon's drop shadow.", false);
            // The spec's ShadowOffset Vector2 is split into x and y entries here and rebuilt from
            // them in Resolve.
            IconShadowOffsetX = F("IconShadowOffsetX", d.Icon.ShadowOffset.x, -20f, 20f, "How far the icon's shadow falls sideways (positive = right).", false);
            IconShadowOffsetY = F("IconShadowOffsetY", d.Icon.ShadowOffset.y, -20f, 20f, "How far the icon's shadow falls up or down (negative = down).", false);
            IconGlow = B("IconGlow", d.Icon.Glow, "A soft glow around the icon's own shape.", false);
            IconGlowColor = B("IconGlowColor", d.Icon.GlowColor, "Color of the icon's glow; its alpha (the last two digits) is how strong it is.", false);
            IconGlowSize = F("IconGlowSize", d.Icon.GlowSize, 1f, 40f, "How far the icon's glow spreads.", false);
            IconGlowIntensity = F("IconGlowIntensity", d.Icon.GlowIntensity, 0f, 3f, "How the glow fades: 1 = soft; up to 3 = brighter; below 1 = fainter.", false);
            TextSide = B("TextSide", d.TextSide, "Where the text sits relative to the icon: Right, Left, Top or Bottom of it.", false);

            // Hooks ImagePicker.DrawIconDropdown to IconFile as its editor before the section's
            // entries are presented.
            UseEditor(IconFile, ImagePicker.DrawIconDropdown);
            Present(
                (Visible, "Visible"), (Anchor, "Anchor"), (X, "X"), (Y, "Y"), (Rotation, "Rotation"),
                (ShowAbove, "Show Only Above (% Of Max)"),
                (Format, "Text: Format"), (FontSize, "Text: Size"), (TextColor, "Text: Color"), (WarnColor, "Text: Warning Color"),
                (WarnAbove, "Text: Warning Starts At (% Of Max)"), (OverColor, "Text: Color When At Max"), (TextSide, "Text: Position"), (Spacing, "Text: Gap To Icon"),
                (TextOutlineWidth, "Text: Outline Width"), (TextOutlineColor, "Text: Outline Color"),
                (TextShadow, "Text: Shadow"), (TextShadowColor, "Text: Shadow Color"), (TextShadowOffset, "Text: Shadow Offset"),
                (TextShadowSoftness, "Text: Shadow Softness"),
                (IconShow, "Icon: Show"), (IconFile, "Icon: File"), (IconSize, "Icon: Size"), (IconColor, "Icon: Color"), (IconOutlineWidth, "Icon: Outline Width"),
                (IconOutlineColor, "Icon: Outline Color"), (IconShadow, "Icon: Shadow"), (IconShadowColor, "Icon: Shadow Color"),
                (IconShadowOffsetX, "Icon: Shadow Offset X"), (IconShadowOffsetY, "Icon: Shadow Offset Y"),
                (IconGlow, "Icon: Glow"), (IconGlowColor, "Icon: Glow Color"), (IconGlowSize, "Icon: Glow Size"),
                (IconGlowIntensity, "Icon: Glow Intensity"));
            // Visible is left out of its own rule so the element can be turned back on from the
            // list.
            ShowWhen(() => Visible.Value, AllBut(Visible));
            // WarnColor has no effect when WarnAbove is 0, the value its description gives for no
            // warning color.
            ShowWhen(() => WarnAbove.Value > 0f, WarnColor);
            ShowTextRules();
            // IconShow gates every icon setting. The shadow and glow entries listed here also fall
            // under the narrower IconShadow and IconGlow rules that follow, so each is tied to two
            // switches.
            ShowWhen(() => IconShow.Value, IconFile, IconSize, IconColor, IconOutlineWidth, IconOutlineColor,
                IconShadow, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY, IconGlow, IconGlowColor,
                IconGlowSize, IconGlowIntensity);
            ShowWhen(() => IconShadow.Value, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY);
            ShowWhen(() => IconGlow.Value, IconGlowColor, IconGlowSize, IconGlowIntensity);
        }

        /// <summary>
        /// Returns a new WeightSpec from the current values on every call. The icon entries go into
        /// a new IconLook, the two shadow offset entries become one Vector2, and the text look
        /// comes from ResolveText with TextColor.
        /// </summary>
        public WeightSpec Resolve() => new WeightSpec
        {
            Visible = Visible.Value,
            Anchor = Anchor.Value,
            X = X.Value,
            Y = Y.Value,
            Rotation = Rotation.Value,
            TextSide = TextSide.Value,
            Format = Format.Value,
            FontSize = FontSize.Value,
            Spacing = Spacing.Value,
            ShowAbovePercent = ShowAbove.Value,
            OverColor = OverColor.Value,
            WarnColor = WarnColor.Value,
            WarnAbovePercent = WarnAbove.Value,
            Text = ResolveText(TextColor.Value),
            Icon = new IconLook
            {
                Show = IconShow.Value,
                File = IconFile.Value,
                Size = IconSize.Value,
                Color = IconColor.Value,
                OutlineWidth = IconOutlineWidth.Value,
                OutlineColor = IconOutlineColor.Value,
                Shadow = IconShadow.Value,
                ShadowColor = IconShadowColor.Value,
                ShadowOffset = new Vector2(IconShadowOffsetX.Value, IconShadowOffsetY.Value),
                Glow = IconGlow.Value,
                GlowColor = IconGlowColor.Value,
                GlowSize = IconGlowSize.Value,
                GlowIntensity = IconGlowIntensity.Value
            }
        };
    }
}
