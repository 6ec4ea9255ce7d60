/*
 * Keeps one HUD bar's or orb's user settings as BepInEx ConfigEntry fields and turns them into a
 * BarSpec for drawing. The constructor creates the entries, with most defaults taken from the
 * BarSpec it is given. The preview, show-when-empty, Shield and Endurance entries are created only
 * when the constructor's arguments ask for them, and they stay null otherwise. The constructor
 * then passes the entries to Present, gives the image entries a picker and registers visibility
 * rules. Resolve copies the current values into a fresh BarSpec, the placement methods write
 * computed values back into the entries, and CopyGeometry copies layout fields from one spec to
 * another.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// User-chosen bar settings: the bar or orb itself, its value and icon, and the shield and
    /// Endurance layers of Path of Valheiman.
    /// </summary>
    internal class BarConfig : ElementConfig
    {
        /// <summary>
        /// Every field is readonly and is assigned only in the constructor, so the entry objects
        /// stay fixed for the life of the config. Their Value can still change at any time, and
        /// Resolve reads each one again on every call.
        /// </summary>
        public readonly ConfigEntry<bool> ValueShowMax;
        public readonly ConfigEntry<bool> Visible;
        public readonly ConfigEntry<bool> ShowValue;
        public readonly ConfigEntry<bool> ShowIcon;
        /// <summary>
        /// Works together with ScaleFullAt. AddShowRules reveals ScaleFullAt only while this is on,
        /// and Resolve copies both into the spec side by side.
        /// </summary>
        public readonly ConfigEntry<bool> ScaleLengthWithMax;
        public readonly ConfigEntry<bool> ShineEnabled;
        /// <summary>
        /// The switch for the marks. The spacing comes from DivisionRuleText, which stays as raw
        /// text here and becomes a DivisionRule only when Resolve parses it.
        /// </summary>
        public readonly ConfigEntry<bool> Divisions;
        /// <summary>
        /// Null unless the constructor got optional = true. Present still receives the field, but
        /// Resolve never reads it, so it never reaches a BarSpec.
        /// </summary>
        public readonly ConfigEntry<bool> ForceVisible;
        /// <summary>
        /// Null unless a noneText was passed to the constructor. Like ForceVisible, Resolve leaves
        /// it out of the spec.
        /// </summary>
        public readonly ConfigEntry<bool> ShowWhenNone;
        public readonly ConfigEntry<bool> AutoHide;
        public readonly ConfigEntry<float> AutoHideDelay;
        public readonly ConfigEntry<float> FadeTime;
        /// <summary>
        /// Anchor, X, Y and Rotation are among the layout fields that CopyGeometry moves from one
        /// spec to another.
        /// </summary>
        public readonly ConfigEntry<HudAnchor> Anchor;
        public readonly ConfigEntry<float> X;
        public readonly ConfigEntry<float> Y;
        public readonly ConfigEntry<float> Rotation;
        public readonly ConfigEntry<float> Length;
        public readonly ConfigEntry<float> Thickness;
        public readonly ConfigEntry<float> StartSlant;
        public readonly ConfigEntry<float> EndSlant;
        public readonly ConfigEntry<float> ScaleFullAt;
        public readonly ConfigEntry<float> OutlineThickness;
        public readonly ConfigEntry<float> ValueFontSize;
        public readonly ConfigEntry<float> ValueX;
        public readonly ConfigEntry<float> ValueY;
        public readonly ConfigEntry<float> IconX;
        public readonly ConfigEntry<float> IconY;
        public readonly ConfigEntry<float> IconSize;
        public readonly ConfigEntry<float> ShineStrength;
        public readonly ConfigEntry<float> DivisionWidth;
        public readonly ConfigEntry<BarOrientation> Orientation;
        public readonly ConfigEntry<FillDirection> Direction;
        public readonly ConfigEntry<BarEnd> StartShape;
        public readonly ConfigEntry<BarEnd> EndShape;
        public readonly ConfigEntry<GradientDirection> Gradient;
        /// <summary>
        /// The field has the same name as UnityEngine.Color. C# resolves the identifier by context,
        /// so ConfigEntry&lt;Color&gt; in these declarations still names the Unity type, while a
        /// bare Color in member code means this field.
        /// </summary>
        public readonly ConfigEntry<Color> Color;
        public readonly ConfigEntry<Color> ColorEnd;
        public readonly ConfigEntry<Color> Background;
        public readonly ConfigEntry<Color> OutlineColor;
        public readonly ConfigEntry<Color> TrailColor;
        public readonly ConfigEntry<Color> ValueColor;
        public readonly ConfigEntry<Color> IconColor;
        public readonly ConfigEntry<Color> DivisionColor;
        public readonly ConfigEntry<string> ValueFormat;
        public readonly ConfigEntry<string> IconFile;
        /// <summary>
        /// Kept as text so that any string can be typed in. Resolve calls DivisionRule.Parse on it
        /// each time it runs, so an edit takes effect on the next Resolve.
        /// </summary>
        public readonly ConfigEntry<string> DivisionRuleText;
        /// <summary>
        /// ResetValuePlacement derives ValueX, ValueY and ValueAlign from this point.
        /// ApplyStyleDefaults overwrites all four.
        /// </summary>
        public readonly ConfigEntry<BarPoint> ValueAttach;
        public readonly ConfigEntry<BarPoint> IconAttach;
        public readonly ConfigEntry<bool> IconShadow;
        public readonly ConfigEntry<bool> IconGlow;
        public readonly ConfigEntry<Color> IconShadowColor;
        public readonly ConfigEntry<Color> IconOutlineColor;
        public readonly ConfigEntry<Color> IconGlowColor;
        /// <summary>
        /// The icon shadow offset is split into an X entry and a Y entry, seeded from
        /// d.IconShadowOffset.x and .y. Resolve joins the two back into one Vector2.
        /// </summary>
        public readonly ConfigEntry<float> IconShadowOffsetX;
        public readonly ConfigEntry<float> IconShadowOffsetY;
        public readonly ConfigEntry<float> IconOutlineWidth;
        public readonly ConfigEntry<float> IconGlowSize;
        public readonly ConfigEntry<float> IconGlowIntensity;
        public readonly ConfigEntry<TextAlign> ValueAlign;
        /// <summary>
        /// Style decides which group AddShowRules reveals: the bar geometry entries for Bar, the
        /// image entries for Orb. It also decides which branch ApplyStyleDefaults takes.
        /// </summary>
        public readonly ConfigEntry<BarStyle> Style;
        public readonly ConfigEntry<float> OrbSize;
        public readonly ConfigEntry<bool> OrbFillByArea;
        public readonly ConfigEntry<bool> OrbTintLiquid;
        public readonly ConfigEntry<string> OrbBackFile;
        public readonly ConfigEntry<string> OrbLiquidFile;
        public readonly ConfigEntry<string> OrbGlassFile;
        public readonly ConfigEntry<string> OrbFrameFile;
        public readonly ConfigEntry<float> OrbFrameScale;
        /// <summary>
        /// This field and every Shield field down to ShieldIconGlowColor are created only when the
        /// constructor gets shield = true, and they are null otherwise. AddShowRules and Resolve
        /// check ShieldShow for null before they touch any of them.
        /// </summary>
        public readonly ConfigEntry<bool> ShieldShow;
        public readonly ConfigEntry<bool> ShieldPreview;
        public readonly ConfigEntry<Color> ShieldColor;
        public readonly ConfigEntry<Color> ShieldStartColor;
        public readonly ConfigEntry<float> ShieldHeight;
        public readonly ConfigEntry<float> ShieldOpacity;
        public readonly ConfigEntry<float> ShieldStartOpacity;
        public readonly ConfigEntry<float> ShieldGradientLength;
        public readonly ConfigEntry<float> ShieldFrontSlant;
        public readonly ConfigEntry<BarEnd> ShieldFrontShape;
        public readonly ConfigEntry<BarEnd> EnduranceFrontShape;
        public readonly ConfigEntry<string> EnduranceFrameFile;
        public readonly ConfigEntry<float> EnduranceFrameScale;
        public readonly ConfigEntry<bool> ShieldValueShow;
        public readonly ConfigEntry<bool> ShieldIconShow;
        public readonly ConfigEntry<bool> ShieldTextShadow;
        public readonly ConfigEntry<bool> ShieldIconShadow;
        public readonly ConfigEntry<bool> ShieldIconGlow;
        public readonly ConfigEntry<string> ShieldValueFormat;
        public readonly ConfigEntry<string> ShieldIconFile;
        /// <summary>
        /// Uses ShieldLabelAttach rather than the BarPoint used by ValueAttach and IconAttach.
        /// Outward and the two reset methods take a BarPoint, so they never compute a placement for
        /// the shield label.
        /// </summary>
        public readonly ConfigEntry<ShieldLabelAttach> ShieldValueAttach;
        public readonly ConfigEntry<float> ShieldValueFontSize;
        public readonly ConfigEntry<float> ShieldValueX;
        public readonly ConfigEntry<float> ShieldValueY;
        public readonly ConfigEntry<float> ShieldValueSpacing;
        public readonly ConfigEntry<float> ShieldTextOutlineWidth;
        public readonly ConfigEntry<float> ShieldTextShadowOffset;
        public readonly ConfigEntry<float> ShieldTextShadowSoftness;
        public readonly ConfigEntry<float> ShieldIconSize;
        public readonly ConfigEntry<float> ShieldIconOutlineWidth;
        public readonly ConfigEntry<float> ShieldIconShadowOffsetX;
        public readonly ConfigEntry<float> ShieldIconShadowOffsetY;
        public readonly ConfigEntry<float> ShieldIconGlowSize;
        public readonly ConfigEntry<float> ShieldIconGlowIntensity;
        public readonly ConfigEntry<Color> ShieldValueColor;
        public readonly ConfigEntry<Color> ShieldTextOutlineColor;
        public readonly ConfigEntry<Color> ShieldTextShadowColor;
        public readonly ConfigEntry<Color> ShieldIconColor;
        public readonly ConfigEntry<Color> ShieldIconOutlineColor;
        public readonly ConfigEntry<Color> ShieldIconShadowColor;
        public readonly ConfigEntry<Color> ShieldIconGlowColor;
        /// <summary>
        /// The Endurance fields follow the same rule as the Shield fields: created only with shield
        /// = true and null otherwise. AddShowRules and Resolve reach them through an EnduranceShow
        /// null check, and EnduranceFrameFile has its own null check before it gets the image
        /// picker.
        /// </summary>
        public readonly ConfigEntry<bool> EnduranceShow;
        public readonly ConfigEntry<bool> EndurancePreview;
        public readonly ConfigEntry<bool> EnduranceEdge;
        public readonly ConfigEntry<bool> EnduranceShimmer;
        public readonly ConfigEntry<bool> EnduranceFlash;
        public readonly ConfigEntry<Color> EnduranceColor;
        public readonly ConfigEntry<float> EnduranceOpacity;
        public readonly ConfigEntry<float> EnduranceActiveOpacity;
        public readonly ConfigEntry<float> EnduranceStartOpacity;
        public readonly ConfigEntry<float> EnduranceGradientLength;
        public readonly ConfigEntry<float> EnduranceActiveStartOpacity;
        public readonly ConfigEntry<float> EnduranceActiveGradientLength;
        public readonly ConfigEntry<float> EnduranceFrontSlant;
        public readonly ConfigEntry<float> EnduranceFlashIntensity;
        public readonly ConfigEntry<float> EnduranceFlashTime;

        /// <param name="d">the built-in values to start from</param>
        /// <param name="optional">true to add Preview (Fake Value)</param>
        /// <param name="noneText">what the character has while this bar is empty, for Show When Empty's description; null = no Show When Empty</param>
        /// <param name="shield">adds the Shield and Endurance settings of Path of Valheiman</param>
        public BarConfig(ConfigFile cfg, string section, BarSpec d, bool optional = false, string noneText = null, bool shield = false)
            : base(cfg, section)
        {
            // Visible, ShowValue, ShowIcon, ScaleLengthWithMax, ValueFormat, ValueShowMax,
            // ShieldShow, EnduranceShow and the preview switches get fixed defaults instead of
            // values from d. Every BarSpec passed in therefore starts them the same way. The
            // description texts refer to settings by the labels handed to Present further down,
            // such as Show When Empty, so renaming a label means updating every text that cites
            // it.
            Visible = B("Visible", true,
                "Shows this bar. Eitr and adrenaline only appear while your character has some (like the vanilla bars): " +
                "Show When Empty keeps them on screen empty, and Preview (Fake Value) shows them with a fake value while you design.");
            // Seeded from d.Style. ApplyStyleDefaults reads this value to choose between centring
            // the labels on an orb and asking LayoutDefaults for a bar placement.
            Style = B("Style", d.Style,
                "Bar = a straight bar. Orb = a round orb that fills from the bottom up, like in Diablo or Path of Exile; Orb: Size sets how big it is. " +
                "The Bar and Bar/Orb settings style the orb too (colors, outline, shadow, glow, shine), except the ones marked \"Bar style only\".");
            // Skipped unless optional is true, so a bar built without that flag has no preview
            // entry and ForceVisible stays null.
            if (optional)
                ForceVisible = B("ForceVisible", false,
                    "Preview for designing your HUD: draws this bar with a fake value (75 % full) instead of your real one, even when your character has none, " +
                    "so you can place and style it. Only the drawing changes; your real values are never touched. Turn it off when you are done. " +
                    "Independent of Show When Empty. Not saved in layouts.");
            // noneText is spliced into the sentence after "while your character has", so it must
            // read as a phrase in that spot. Passing null skips the entry completely.
            if (noneText != null)
                ShowWhenNone = B("ShowWhenNone", false,
                    "Keeps this bar on screen, empty, while your character has " + noneText + ". " +
                    "Off = like the vanilla HUD: the bar only appears while your max is above 0. " +
                    "A bar that is at 0 while your max is above 0 stays on screen either way. " +
                    "Auto Hide still applies on top of this. With Bar: Grow With Max on, an empty bar is drawn at its shortest. " +
                    "Independent of Preview (Fake Value).");
            // Seeded from d.AutoHide. AutoHideDelay and FadeTime are revealed only while this is
            // on.
            AutoHide = B("AutoHide", d.AutoHide,
                "Hides this bar while it has nothing to show, like the vanilla stamina bar does. " +
                "Health, Stamina and Eitr hide when they are full and come back as soon as they drop. Adrenaline hides when it is 0 and appears as soon as you gain some. " +
                "Off = the bar is always shown. Turn it off while you place and style the bar. Not saved in layouts, so loading a layout never changes it.");
            // Both timing entries are copied into the BarSpec unchanged by Resolve. Nothing here
            // converts or combines them.
            AutoHideDelay = F("AutoHideDelay", d.AutoHideDelay, 0f, 30f,
                "Auto Hide only: seconds the bar stays after it becomes full (or empty, for adrenaline) before it starts to fade. " +
                "Example: 3 = you still see it for 3 seconds. 0 = it starts fading right away. Not saved in layouts.");
            FadeTime = F("FadeTime", d.FadeTime, 0f, 5f,
                "Auto Hide only: seconds the bar takes to fade out and back in. 0 = it disappears and reappears instantly. Not saved in layouts.");
            // Anchor, X, Y and Rotation are the only entries in this constructor that get a
            // trailing true argument after their description.
            Anchor = B("Anchor", d.Anchor,
                "The screen point this bar is positioned from: a corner, the middle of the top or bottom edge, or the Center. " +
                "X and Y move the bar away from it. " +
                "Example: BottomCenter with X = 0 and Y = 100 puts the bar's start in the middle of the screen, 100 above the bottom edge. " +
                "Picking the nearest corner or edge keeps the bar there on any screen size.", true);
            // ApplyStyleDefaults, which the Style choice triggers, leaves X and Y alone and moves
            // only the value and icon. A bar switched to Orb therefore keeps its screen position
            // entries.
            X = F("X", d.X, -4000f, 4000f,
                "Horizontal distance from Anchor to the bar's start, the end where the fill begins (positive = right). Every distance is multiplied by General > Scale. " +
                "With Bar: Fill Direction = Reversed, the start of a horizontal bar is its right end. " +
                "With Style = Orb, X and Y place the orb's center.", true);
            Y = F("Y", d.Y, -4000f, 4000f,
                "Vertical distance from Anchor to the bar's start (positive = up). " +
                "With Bar: Fill Direction = Reversed, the start of a vertical bar is its top end. " +
                "With Style = Orb, the orb's center.", true);
            Rotation = F("Rotation", d.Rotation, -180f, 180f,
                "Turns the whole bar, with its value and icon, around its start, in degrees (positive = counter-clockwise). " +
                "Example: 90 makes a horizontal bar point up; 5 or -5 gives it a slight tilt. " +
                "An orb turns around its center, and its liquid always stays level.", true);
            // ApplyStyleDefaults passes Orientation and Direction to
            // LayoutDefaults.PlaceBarContent, so changing either one affects where the next style
            // click puts the value and icon.
            Orientation = B("Orientation", d.Orientation,
                "Horizontal or Vertical. Together with Bar: Fill Direction it sets which way the bar fills: Horizontal + Normal = left to right, " +
                "Horizontal + Reversed = right to left, Vertical + Normal = bottom to top, Vertical + Reversed = top to bottom. Bar style only.");
            // The name string "FillDirection" differs from the field name Direction. The same
            // happens with BackgroundColor, DivisionRule and the Orb...Image names, so match a
            // setting to its field by the string, not by the field name.
            Direction = B("FillDirection", d.Direction,
                "Normal or Reversed: which end the bar fills from (Bar: Orientation lists the four combinations). " +
                "Bar: Start Shape is always the end where the fill begins and Bar: End Shape the far end, so a reversed bar keeps its shapes pointing the right way. Bar style only.");
            Length = F("Length", d.Length, 20f, 2000f,
                "Length of the bar along its fill direction. With Bar: Grow With Max on, this is the longest it gets. Bar style only.");
            Thickness = F("Thickness", d.Thickness, 2f, 200f,
                "How thick the bar is, across its fill direction. Bar style only.");
            StartShape = B("StartShape", d.StartShape,
                "Shape of the end where the fill starts: Flat |, Forward /, Backward \\, Notch > (cut into the bar) or Point < (a tip sticking out). " +
                "Bar: Start Slant sets how far the shape reaches into the bar. Bar style only.");
            // Revealed only for the Bar style and only while StartShape is not Flat. AddShowRules
            // names it in both of those rules.
            StartSlant = F("StartSlant", d.StartSlant, 0f, 300f,
                "How far the start shape reaches into the bar (0 = flat). For Point and Notch, about half the Bar: Thickness looks balanced. Bar style only.");
            EndShape = B("EndShape", d.EndShape,
                "Shape of the far end: Flat |, Forward /, Backward \\, Notch < (cut into the bar) or Point > (a tip sticking out). " +
                "Bar: End Slant sets how far it reaches. Examples: Forward on both ends with the same slant = a parallelogram; Point on both ends = a long hexagon. " +
                "Bar style only.");
            EndSlant = F("EndSlant", d.EndSlant, 0f, 300f,
                "How far the far-end shape reaches into the bar (0 = flat). For Point and Notch, about half the Bar: Thickness looks balanced. Bar style only.");
            // Unlike the ScaleFullAt entry after it, this default is fixed at false and not read
            // from d.
            ScaleLengthWithMax = B("ScaleLengthWithMax", false,
                "Makes the bar grow with your max value, like the vanilla bars: its length is Bar: Length x (max / Bar: Full Length At), never more than Bar: Length. " +
                "Example: length 600 and full length at 300 with 150 max health = a bar 300 long; from 300 max health on, it stays at 600. Bar style only.");
            ScaleFullAt = F("ScaleFullAt", d.ScaleFullAt, 10f, 2000f,
                "Bar: Grow With Max only: the max value at which the bar reaches its full Bar: Length. Lower = it reaches full length sooner. Bar style only.");
            // Besides the size itself, ApplyStyleDefaults reads this to place the icon. Switching
            // to Orb sets Icon Y to OrbSize × 0.27, rounded.
            OrbSize = F("OrbSize", d.OrbSize, 20f, 800f,
                "Style = Orb only: the orb's diameter. Like every size, it is multiplied by General > Scale.");
            OrbFillByArea = B("OrbFillByArea", d.OrbFillByArea,
                "Style = Orb only. Off = the liquid's height follows the value, like in Diablo: at 50 % it reaches the middle, but a round orb at 25 % looks only about 20 % full, and at 10 % about 5 %, so low values look more alarming. " +
                "On = the amount of liquid you see matches the value exactly (at low values the level sits a little higher).");
            // One of the four orb image entries that get ImagePicker.Draw as their editor right
            // after Present. The others are OrbLiquidFile, OrbGlassFile and OrbFrameFile.
            OrbBackFile = B("OrbBackImage", d.OrbBackFile,
                "Style = Orb only. A PNG in plugins/ValHUD/icons for the empty orb, behind the liquid, e.g. \"orbs/orb-back.png\" (a sample that comes with the mod). It replaces Bar: Background Color. " +
                "Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). " +
                "Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). " +
                "Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            OrbLiquidFile = B("OrbLiquidImage", d.OrbLiquidFile,
                "Style = Orb only. A PNG for the liquid, revealed from the bottom up as the value changes, like in Diablo, e.g. \"orbs/orb-fill.png\". " +
                "Crop it to the orb's circle: the level is measured on the whole image. The trail uses the same image, tinted with Bar: Trail Color. " +
                "Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). " +
                "Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). " +
                "Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            // Shown only while Has(OrbLiquidFile) holds and Style is Orb. AddShowRules puts it
            // under both conditions.
            OrbTintLiquid = B("OrbTintLiquid", d.OrbTintLiquid,
                "Orb: Liquid Image only. On = the image is multiplied by Bar: Color, so one grey image serves every bar (red health, blue eitr...). " +
                "Off = the image keeps its own colors.");
            OrbGlassFile = B("OrbGlassImage", d.OrbGlassFile,
                "Style = Orb only. A PNG drawn over the liquid for the glass: highlights, reflections, shading, e.g. \"orbs/orb-glass.png\". It replaces Bar: Shine. " +
                "Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). " +
                "Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). " +
                "Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            OrbFrameFile = B("OrbFrameImage", d.OrbFrameFile,
                "Style = Orb only. A PNG drawn over the orb (under the value and icon): a frame or ornament around it, e.g. \"orbs/orb-frame.png\". Orb: Frame Size sets its size. " +
                "Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). " +
                "Keep it at 512 px or less (video memory). Empty = no frame; a missing file is skipped (the log says so).");
            OrbFrameScale = F("OrbFrameScale", d.OrbFrameScale, 0.5f, 3f,
                "Orb: Frame Image only: its size as a multiple of Orb: Size. 1 = the size of the orb; 1.25 = a quarter bigger, so a ring around the orb fits outside it.");
            // Color is always copied into the spec. ColorEnd, just below, is revealed only while
            // Gradient is not None.
            Color = B("Color", d.Color,
                "Fill color. With a Bar: Gradient, the color the gradient starts from (Bar: End Color is where it ends). " +
                "On an orb with Orb: Liquid Image, it tints the image while Orb: Tint Liquid Image is on.");
            ColorEnd = B("ColorEnd", d.ColorEnd,
                "Second fill color, only used when Bar: Gradient is not None.");
            Gradient = B("Gradient", d.Gradient,
                "How Bar: Color and Bar: End Color blend. None = solid Bar: Color. Horizontal = along the bar: Bar: Color at the start, Bar: End Color at the far end (it follows Bar: Fill Direction). " +
                "Vertical = across the bar's thickness: Bar: Color on one edge, Bar: End Color on the other. " +
                "On an orb: Vertical = Bar: Color at the top, Bar: End Color at the bottom; Horizontal = Bar: Color on the left, Bar: End Color on the right.");
            Background = B("BackgroundColor", d.Background,
                "Color of the empty part of the bar, behind the fill. Colors are RRGGBBAA: the last two digits are the opacity, " +
                "e.g. 0000008C = black at 55 %, 00000000 = invisible. On an orb, Orb: Back Image replaces it.");
            OutlineThickness = F("OutlineThickness", d.OutlineThickness, 0f, 30f,
                "A solid line around the whole bar, drawn outside its edge so it never covers the fill (0 = none). Bar: Outline Color sets its color.");
            OutlineColor = B("OutlineColor", d.OutlineColor,
                "Color of the outline (see Bar: Outline Width).");
            TrailColor = B("TrailColor", d.TrailColor,
                "When you lose health or use stamina, the part you lost stays visible in this color for about half a second, then slides down to the new value (like the vanilla bars). " +
                "A low alpha makes it subtle; alpha 00 turns it off.");
            Divisions = B("Divisions", d.Divisions,
                "Draws marks across the bar every N points, like a ruler, so you can read the value at a glance. Bar: Division Rule picks N from the max value. Bar style only.");
            // Its default is DivisionRule.DefaultText, not a value from d, so every bar starts
            // with the same rule no matter which BarSpec seeded it.
            DivisionRuleText = B("DivisionRule", DivisionRule.DefaultText,
                "How far apart the marks are, depending on the bar's max value. Format: limit:step pairs, then one step for anything above. " +
                "Example \"100:10, 200:20, 25\": max up to 100 = a mark every 10, up to 200 = every 20, above 200 = every 25. " +
                "The order of the pairs does not matter. A rule that can't be read falls back to the default (the log says so). Bar style only.");
            DivisionColor = B("DivisionColor", d.DivisionColor,
                "Color of the division marks (see Bar: Divisions). Bar style only.");
            DivisionWidth = F("DivisionWidth", d.DivisionWidth, 0.5f, 10f,
                "Width of each division mark. Bar style only.");

            // Turning this off hides the whole value group in AddShowRules, including the
            // inherited text outline and shadow entries.
            ShowValue = B("ShowValue", true,
                "Shows the bar's number. Value: Format sets what it says; Value: Attach To, Value: Align, Value: X and Value: Y where it sits.");
            ValueFormat = B("ValueFormat", "{0}",
                "What the number says: {0} = current value, {1} = max. Examples: \"{0}\" shows 85, \"{0}/{1}\" shows 85/120, \"{0} HP\" shows 85 HP. " +
                "Any other text is shown as written. A format that can't be used falls back to {0} (the log says so).");
            ValueFontSize = F("ValueFontSize", d.ValueFontSize, 6f, 96f,
                "Size of the number. The font is General > Numbers: Font.");
            // Seeded from d.Text.Color. Resolve hands this color to ResolveText, which returns the
            // complete TextStyle for the value.
            ValueColor = B("ValueColor", d.Text.Color,
                "Color of the number.");

            // ResetValuePlacement computes ValueX, ValueY and ValueAlign from this point. Left,
            // Right, Top and Bottom give an outward offset, and Center gives zero offsets with
            // Center alignment.
            ValueAttach = B("ValueAttach", d.ValueAttach,
                "Which point of the bar the number is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; " +
                "Center = the middle of the bar, on top of the fill. It follows the bar as its length changes. " +
                "Picking one puts the number just outside that side and sets Value: Align to match; Value: X and Value: Y then fine-tune it.");
            ValueAlign = B("ValueAlign", d.ValueAlign,
                "Which part of the number sits on its point: Left = it starts there and grows to the right, Right = it ends there and grows to the left, Center = centered on it. " +
                "Example: a number to the right of the bar reads best with Left, one to its left with Right.");
            ValueX = F("ValueX", d.ValueX, -2000f, 2000f,
                "Moves the number sideways from its Value: Attach To point (positive = right). It turns with the bar's Rotation.");
            ValueY = F("ValueY", d.ValueY, -2000f, 2000f,
                "Moves the number up or down from its Value: Attach To point (positive = up). It turns with the bar's Rotation.");

            ShowIcon = B("ShowIcon", true,
                "Shows the bar's icon: the PNG in Icon: File, or the built-in one.");
            // Seeded from d.IconFile and copied unchanged into spec.IconFile by Resolve.
            IconFile = B("IconFile", d.IconFile,
                "A PNG in plugins/ValHUD/icons, e.g. \"first-aid.png\" (.png can be left out; subfolders work, e.g. \"mine/heart.png\"). " +
                "Draw it white on a transparent background: Icon: Color tints it. Empty = the built-in icon (a cross, a bolt or a ring). " +
                "A missing file also falls back to the built-in icon (the log says so).");
            IconSize = F("IconSize", d.IconSize, 2f, 200f,
                "Size of the icon.");
            IconColor = B("IconColor", d.IconColor,
                "Color the icon is tinted with. White keeps a PNG's own colors.");
            IconAttach = B("IconAttach", d.IconAttach,
                "Which point of the bar the icon is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = the middle of the bar. " +
                "Picking one puts the icon just outside that side; Icon: X and Icon: Y then fine-tune it.");
            IconX = F("IconX", d.IconX, -2000f, 2000f,
                "Moves the icon sideways from its Icon: Attach To point (positive = right).");
            IconY = F("IconY", d.IconY, -2000f, 2000f,
                "Moves the icon up or down from its Icon: Attach To point (positive = up).");
            IconShadow = B("IconShadow", d.IconShadow,
                "Drop shadow under the icon, separate from the bar's own shadow.");
            IconShadowColor = B("IconShadowColor", d.IconShadowColor,
                "Color of the icon's drop shadow.");
            // The X and Y parts of d.IconShadowOffset become separate float entries here. Resolve
            // rebuilds the Vector2 from both.
            IconShadowOffsetX = F("IconShadowOffsetX", d.IconShadowOffset.x, -20f, 20f,
                "How far the icon's shadow falls sideways (positive = right).");
            IconShadowOffsetY = F("IconShadowOffsetY", d.IconShadowOffset.y, -20f, 20f,
                "How far the icon's shadow falls up or down (negative = down).");
            IconOutlineWidth = F("IconOutlineWidth", d.IconOutlineWidth, 0f, 10f,
                "A solid line around the icon's own shape (it follows the drawing, not a box). 0 = none. PNG icons only.");
            IconOutlineColor = B("IconOutlineColor", d.IconOutlineColor,
                "Color of the icon's outline.");
            IconGlow = B("IconGlow", d.IconGlow,
                "A soft glow around the icon's own shape, separate from the bar's glow. PNG icons only.");
            IconGlowColor = B("IconGlowColor", d.IconGlowColor,
                "Color of the icon's glow; its alpha (the last two digits) is how strong it is.");
            IconGlowSize = F("IconGlowSize", d.IconGlowSize, 1f, 40f,
                "How far the icon's glow spreads.");
            IconGlowIntensity = F("IconGlowIntensity", d.IconGlowIntensity, 0f, 3f,
                "How the icon's glow fades: 1 = soft; up to 3 = brighter and more solid near the icon; below 1 = fainter.");
            // The inherited text entries that Present lists under Value, such as TextOutlineWidth
            // and TextShadow, are not declared in this class. d.Text supplies the defaults passed
            // here, and "Value" is the prefix those labels carry.
            BindText("the value", d.Text, "Value");
            // d.Fx is passed here. The shine entries that follow take their defaults from the same
            // d.Fx, so the effect and shine defaults for a bar always come from one source.
            BindEffects(d.Fx, "Bar/Orb", "Value");
            // Shine is part of d.Fx but gets its own entry here. Resolve writes spec.Fx.Shine and
            // ShineStrength after ResolveEffects returns, so these two entries win over whatever
            // that call filled in.
            ShineEnabled = B("ShineEnabled", d.Fx.Shine,
                "A glossy look on the fill: a light band across the top and a soft shade along the bottom, like glass. On an orb: a highlight over its upper part and a soft shade around its rim, which stay still while the liquid moves. Orb: Glass Image replaces it.");
            ShineStrength = F("ShineStrength", d.Fx.ShineStrength, 0f, 1f,
                "How strong the shine is: 0 = none, 1 = strongest.");

            // Shield: Path of Valheiman, shown as a thin layer along the bar or a second liquid in the orb's.
            if (shield)
            {
                // Fixed default true, so with shield = true the layer is on until the user turns
                // it off.
                ShieldShow = B("ShieldShow", true,
                    "Shows the Rune Shield of the mod Path of Valheiman over this bar or orb: a layer that takes damage before your health does, and recharges. " +
                    "It is measured against its own maximum: a full shield fills the whole bar or orb, half a shield fills half. " +
                    "Nothing is drawn while you have no shield, or if that mod isn't installed. " +
                    "Not an extra bar: it covers part of the health, so Shield: Height (bars), its colors and the Shield opacities decide how much of the health stays visible. " +
                    "On an orb it is a second liquid over the health, rising from the bottom like it.");
                // Present shows it as "Shield: End Color", the name the other shield descriptions
                // use for it. Resolve copies it into spec.ShieldColor.
                ShieldColor = B("ShieldColor", d.ShieldColor,
                    "The marked end of the shield's gradient: the far end of a bar, the top of an orb's liquid. Only its RGB matters (the alpha digits are ignored): how solid it is comes from Shield: End Opacity. " +
                    "The gradient goes from Shield: Start Color to this one along the shield itself, so it looks the same however full the shield is.  " +
                    "On an orb with Orb: Liquid Image, the shield uses that image too, with the same gradient. " +
                    "When it takes a hit, the part it lost stays visible in Bar: Trail Color for a moment, like health.");
                ShieldOpacity = F("ShieldOpacity", d.ShieldOpacity, 0f, 1f,
                    "How solid the END of the shield's gradient is (the far end of a bar, the top of an orb's liquid), on bars and orbs: 1 = fully solid, 0 = invisible. It is independent of the alpha digits of the color, which are ignored. " +
                    "It also scales the part of the shield that was just lost (Bar: Trail Color).");
                // Listed in AddShowRules' Bar-style rule, so it is hidden for an orb.
                ShieldHeight = F("ShieldHeight", d.ShieldHeight, 0.1f, 1f,
                    "How much of the bar's thickness the shield covers, as a strip along its lower edge: 0.4 = the lower 40 %, so your health stays readable above it. 1 = the whole bar. Bar style only.");
                // Not copied by Resolve, so the preview never reaches a BarSpec through this
                // class.
                ShieldPreview = B("ShieldPreview", false,
                    "Preview for designing your HUD: draws the shield at 60 % even if you have none, " +
                    "or if Path of Valheiman isn't installed, so you can style it. Only the drawing changes. Turn it off when you are done. Not saved in layouts.");
                ShieldStartColor = B("ShieldStartColor", d.ShieldStartColor,
                    "The start of the shield's gradient: the start of a bar, the bottom of an orb's liquid. By default the same blue as Shield: End Color but almost transparent, so the shield fades in and your health shows through at its start. Make it equal to the end color for a flat shield. Only its RGB matters: how solid it is comes from Shield: Start Opacity.");
                ShieldStartOpacity = F("ShieldStartOpacity", d.ShieldStartOpacity, 0f, 1f,
                    "How solid the START of the shield's gradient is (the start of a bar, the bottom of an orb's liquid): 0 = fully transparent, 1 = fully solid. Independent of the color's alpha digits, which are ignored. Put it equal to Shield: End Opacity for a flat shield.");
                ShieldGradientLength = F("ShieldGradientLength", d.ShieldGradientLength, 0.05f, 1f,
                    "How much of the shield the gradient takes up, counted from its far end (a bar's end, an orb's liquid surface): " +
                    "1 = the whole shield fades from the start color to the end color; 0.2 = only the last 20 % changes and the other 80 % stays the start color (near transparent by default), so the color shows just near the edge.");
                ShieldFrontShape = B("ShieldFrontShape", d.ShieldFrontShape,
                    "Shape of the line where the shield ends (and where its trail starts): Flat | is a straight cut; Point > an arrow tip like a bar's end; Forward / and Backward \\ lean; Notch < cuts inward. " +
                    "Bar style only.");
                ShieldFrontSlant = F("ShieldFrontSlant", d.ShieldFrontSlant, 0f, 100f,
                    "How far the shield's front shape reaches back from its tip, in px (0 = straight). The shield is a thin strip, so a small value (3 to 10) looks right. " +
                    "Bar style only.");

                // A new ShieldLabelSpec with only Text set from d. Its other members keep the
                // type's own initial values, and those become the defaults for the shield label
                // and icon entries below. The shield text outline and shadow defaults come from
                // d.Text directly.
                ShieldLabelSpec shieldDefaults = new ShieldLabelSpec { Text = d.Text };
                ShieldValueShow = B("ShieldValueShow", shieldDefaults.ShowText,
                    "Shows the shield's number next to its icon, outside the bar or orb (Shield Value: Attach To says where). Only while you have a shield, or with Shield: Preview. Shield Icon: Show turns the icon on or off.");
                ShieldValueFormat = B("ShieldValueFormat", shieldDefaults.Format,
                    "What the shield's number says: {0} = shield left, {1} = its max. Examples: \"{0}\" shows 35, \"{0} / {1}\" shows 35 / 70. Any other text is shown as written.");
                ShieldValueFontSize = F("ShieldValueFontSize", shieldDefaults.FontSize, 6f, 96f,
                    "Size of the shield's number. The font is General > Numbers: Font.");
                // Seeded from d.Text.Color, the same default as ValueColor, so both numbers start
                // in the same color. After that they are separate entries.
                ShieldValueColor = B("ShieldValueColor", d.Text.Color,
                    "Color of the shield's number.");
                ShieldValueAttach = B("ShieldValueAttach", shieldDefaults.Attach,
                    "Where the shield's icon and number sit, just outside the element: Auto = above an orb (and above its frame), past the far end of a bar (the end its fill grows toward). Left, Right, Top or Bottom = outside that side, as seen on screen; Center = on top of it. " +
                    "Shield Value: X and Shield Value: Y then fine-tune it.");
                ShieldValueX = F("ShieldValueX", shieldDefaults.X, -2000f, 2000f,
                    "Moves the shield's icon and number sideways from their place (positive = right).");
                ShieldValueY = F("ShieldValueY", shieldDefaults.Y, -2000f, 2000f,
                    "Moves the shield's icon and number up or down from their place (positive = up).");
                ShieldValueSpacing = F("ShieldValueSpacing", shieldDefaults.Spacing, 0f, 50f,
                    "Gap between the shield's icon and its number.");
                // These six shield text entries are separate from the inherited value-text
                // entries, even though they start from the same d.Text values. Resolve builds a
                // separate TextStyle from them, so changing one label's look leaves the other
                // alone.
                ShieldTextOutlineWidth = F("ShieldTextOutlineWidth", d.Text.OutlineWidth, 0f, 1f,
                    "Dark outline around the shield's number. 0 = none, 0.2 = thin, 0.5 = thick.");
                ShieldTextOutlineColor = B("ShieldTextOutlineColor", d.Text.OutlineColor,
                    "Color of the outline around the shield's number.");
                ShieldTextShadow = B("ShieldTextShadow", d.Text.Shadow,
                    "Drop shadow under the shield's number.");
                ShieldTextShadowColor = B("ShieldTextShadowColor", d.Text.ShadowColor,
                    "Color of the shadow under the shield's number; its alpha (the last two digits) is how dark it is.");
                ShieldTextShadowOffset = F("ShieldTextShadowOffset", d.Text.ShadowOffset, 0f, 1f,
                    "How far the shadow of the shield's number falls, down and to the right.");
                ShieldTextShadowSoftness = F("ShieldTextShadowSoftness", d.Text.ShadowSoftness, 0f, 1f,
                    "Blur of the shadow under the shield's number: 0 = sharp, 1 = very soft.");

                // The shield icon defaults come from shieldDefaults.Icon, not from the bar's own
                // icon fields in d.
                IconLook shieldIconDefaults = shieldDefaults.Icon;
                ShieldIconShow = B("ShieldIconShow", shieldIconDefaults.Show,
                    "Shows the shield's icon next to its number.");
                ShieldIconFile = B("ShieldIconFile", shieldIconDefaults.File,
                    "A PNG in plugins/ValHUD/icons for the shield's icon (default shield-star.png). " +
                    "Draw it white on a transparent background: Shield Icon: Color tints it. A missing file falls back to a small diamond (the log says so).");
                ShieldIconSize = F("ShieldIconSize", shieldIconDefaults.Size, 2f, 200f,
                    "Size of the shield's icon.");
                ShieldIconColor = B("ShieldIconColor", shieldIconDefaults.Color,
                    "Color the shield's icon is tinted with. White keeps a PNG's own colors.");
                ShieldIconOutlineWidth = F("ShieldIconOutlineWidth", shieldIconDefaults.OutlineWidth, 0f, 10f,
                    "A solid line around the shield icon's own shape. 0 = none.");
                ShieldIconOutlineColor = B("ShieldIconOutlineColor", shieldIconDefaults.OutlineColor,
                    "Color of the shield icon's outline.");
                ShieldIconShadow = B("ShieldIconShadow", shieldIconDefaults.Shadow,
                    "Drop shadow under the shield's icon.");
                ShieldIconShadowColor = B("ShieldIconShadowColor", shieldIconDefaults.ShadowColor,
                    "Color of the shield icon's drop shadow.");
                ShieldIconShadowOffsetX = F("ShieldIconShadowOffsetX", shieldIconDefaults.ShadowOffset.x, -20f, 20f,
                    "How far the shield icon's shadow falls sideways (positive = right).");
                ShieldIconShadowOffsetY = F("ShieldIconShadowOffsetY", shieldIconDefaults.ShadowOffset.y, -20f, 20f,
                    "How far the shield icon's shadow falls up or down (negative = down).");
                ShieldIconGlow = B("ShieldIconGlow", shieldIconDefaults.Glow,
                    "A soft glow around the shield icon's own shape.");
                ShieldIconGlowColor = B("ShieldIconGlowColor", shieldIconDefaults.GlowColor,
                    "Color of the shield icon's glow; its alpha (the last two digits) is how strong it is.");
                ShieldIconGlowSize = F("ShieldIconGlowSize", shieldIconDefaults.GlowSize, 1f, 40f,
                    "How far the shield icon's glow spreads.");
                ShieldIconGlowIntensity = F("ShieldIconGlowIntensity", shieldIconDefaults.GlowIntensity, 0f, 3f,
                    "How the shield icon's glow fades: 1 = soft; up to 3 = brighter; below 1 = fainter.");
            }

            // Created after the Shield block, but Present places it next to Value: Format, so
            // where an entry is created here does not set its place in the list.
            ValueShowMax = B("ValueShowMax", false,
                "Also shows the max after the value: 23 / 140 instead of 23. It is added to Value: Format right after {0}, so \"{0} HP\" becomes \"23 / 140 HP\". " +
                "A Value: Format that already has {1} is left as it is.");

            // Endurance (Path of Valheiman): a layer as long as the threshold is of max health.
            if (shield)
            {
                // Created under the same shield flag as the Shield group, so a bar has the
                // settings for both layers or for neither.
                EnduranceShow = B("EnduranceShow", true,
                    "Shows the Endurance of the mod Path of Valheiman over this bar or orb: a layer that starts where the bar starts and is as long as your Endurance threshold is of your max health. " +
                    "While your health is under that point, part of each hit is prevented. " +
                    "It only appears while you have a threshold (from nodes like Fortitude, strength or carry weight given up); with no such node, or without that mod, nothing is drawn. " +
                    "It covers part of the health, so Endurance: Opacity decides how much of it stays visible. On an orb it is a second liquid in the same amber.");
                EnduranceColor = B("EnduranceColor", d.EnduranceColor,
                    "Color of the Endurance layer. Only its RGB matters: how solid it is comes from Endurance: Start Opacity, End Opacity and Active Opacity. " +
                    "The default is the amber that Path of Valheiman itself uses.");
                // The plain name holds the idle end opacity. The Active variants are separate
                // entries, and Present labels the two sets "Endurance Idle" and "Endurance
                // Active".
                EnduranceOpacity = F("EnduranceOpacity", d.EnduranceOpacity, 0f, 1f,
                    "IDLE look: how solid the layer is at its far end (the top of an orb's liquid) while your health is above the threshold (it is not acting yet). 0 = invisible, 1 = solid. The gradient goes from Endurance: Idle Start Opacity to this one along the layer itself.");
                EnduranceActiveOpacity = F("EnduranceActiveOpacity", d.EnduranceActiveOpacity, 0f, 1f,
                    "ACTIVE look: how solid the layer is at its far end while it is acting (your health is under the threshold, or your rune shield under it if that talent is taken). Put it above the idle End Opacity and the layer gets stronger exactly when it is protecting you.");
                EnduranceActiveStartOpacity = F("EnduranceActiveStartOpacity", d.EnduranceActiveStartOpacity, 0f, 1f,
                    "ACTIVE look: how solid the layer is at its start (the start of a bar, the bottom of an orb's liquid) while it is acting.");
                EnduranceActiveGradientLength = F("EnduranceActiveGradientLength", d.EnduranceActiveGradientLength, 0.05f, 1f,
                    "ACTIVE look: the gradient length while it is acting (see the idle Gradient Length). Different from the idle one and the layer's shape changes when it kicks in.");
                EnduranceStartOpacity = F("EnduranceStartOpacity", d.EnduranceStartOpacity, 0f, 1f,
                    "IDLE look: how solid the layer is at its start (the start of a bar, the bottom of an orb's liquid) while it is not acting. Equal to the idle End Opacity gives a flat layer; lower makes it fade in along its length, like the shield.");
                EnduranceGradientLength = F("EnduranceGradientLength", d.EnduranceGradientLength, 0.05f, 1f,
                    "IDLE look: how much of the layer, counted from its far end, takes the change of opacity from the start's to the end's; the rest stays at the start's. 1 = the whole layer; 0.2 = it changes in the last 20 % and the other 80 % is flat.");
                EnduranceEdge = B("EnduranceEdge", d.EnduranceEdge,
                    "A thin bright line at the end of the layer, so the threshold reads even over a bright fill.");
                EnduranceShimmer = B("EnduranceShimmer", d.EnduranceShimmer,
                    "The layer's brightness swells and fades slowly, like a shimmer. Turn it off for a still layer.");
                EnduranceFrontShape = B("EnduranceFrontShape", d.EnduranceFrontShape,
                    "Shape of the line where the Endurance layer ends (the threshold): Flat | is a straight cut; Point > an arrow tip like a bar's end; Forward / and Backward \\ lean; Notch < cuts inward. The edge line and the flash follow it. Bar style only.");
                EnduranceFrontSlant = F("EnduranceFrontSlant", d.EnduranceFrontSlant, 0f, 300f,
                    "How far the Endurance front shape reaches back from its tip, in px (0 = straight). About half the Bar: Thickness looks balanced. Bar style only.");
                // The only Endurance entry that gets ImagePicker.Draw, and only after the null
                // check near the end of the constructor.
                EnduranceFrameFile = B("EnduranceFrameImage", d.EnduranceFrameFile,
                    "Style = Orb only. A PNG that replaces the orb's frame (Orb: Frame Image) while Endurance is acting, i.e. while your health is under the threshold, e.g. \"orbs/orb-frame-endurance.png\". " +
                    "When it stops acting the normal frame comes back. If the orb has no normal frame, this one simply appears while it acts. Empty = the frame never changes. " +
                    "Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). " +
                    "Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). " +
                    "Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
                EnduranceFrameScale = F("EnduranceFrameScale", d.EnduranceFrameScale, 0f, 3f,
                    "Size of the Endurance frame as a multiple of Orb: Size (like Orb: Frame Size). 0 = the same size as the normal frame.");
                EnduranceFlash = B("EnduranceFlash", d.EnduranceFlash,
                    "A flash over the layer when a hit takes health while the threshold is acting. Endurance: Flash Intensity and Flash Time shape it.");
                EnduranceFlashIntensity = F("EnduranceFlashIntensity", d.EnduranceFlashIntensity, 0f, 1f,
                    "How bright the flash is at its start: 0 = none, 1 = the layer turns almost white for an instant. Path of Valheiman's own flash is very faint (about 0.14); the default here is easier to see.");
                EnduranceFlashTime = F("EnduranceFlashTime", d.EnduranceFlashTime, 0.05f, 2f,
                    "How long the flash takes to fade out, in seconds.");
                // Like ShieldPreview, Resolve does not copy it into the spec.
                EndurancePreview = B("EndurancePreview", false,
                    "Draws the Endurance layer with a fake threshold (45 % of your max health), so you can style it without the mod or a node. Not saved in layouts.");
            }

            //Put them in presentation order: fill, colors, value formatting and look, value
            //placement, icon, rest.
            Present((Visible, "Visible"), (Style, "Style"), (ShowWhenNone, "Show When Empty"), (ForceVisible, "Preview (Fake Value)"),
                (AutoHide, "Auto Hide"), (AutoHideDelay, "Auto Hide: Delay"), (FadeTime, "Auto Hide: Fade Time"),
                (Anchor, "Anchor"), (X, "X"), (Y, "Y"), (Rotation, "Rotation"),
                (Length, "Bar: Length"), (Thickness, "Bar: Thickness"), (Orientation, "Bar: Orientation"), (Direction, "Bar: Fill Direction"),
                (StartShape, "Bar: Start Shape"), (StartSlant, "Bar: Start Slant"), (EndShape, "Bar: End Shape"), (EndSlant, "Bar: End Slant"),
                (ScaleLengthWithMax, "Bar: Grow With Max"), (ScaleFullAt, "Bar: Full Length At"), (OrbSize, "Orb: Size"), (OrbFillByArea, "Orb: Fill By Area"),
                (OrbBackFile, "Orb: Back Image"), (OrbLiquidFile, "Orb: Liquid Image"), (OrbTintLiquid, "Orb: Tint Liquid Image"), (OrbGlassFile, "Orb: Glass Image"),
                (OrbFrameFile, "Orb: Frame Image"), (OrbFrameScale, "Orb: Frame Size"),
                (Color, "Bar: Color"), (ColorEnd, "Bar: End Color"), (Gradient, "Bar: Gradient"), (Background, "Bar: Background Color"), (TrailColor, "Bar: Trail Color"),
                (OutlineThickness, "Bar: Outline Width"), (OutlineColor, "Bar: Outline Color"),
                (Divisions, "Bar: Divisions"), (DivisionRuleText, "Bar: Division Rule"), (DivisionColor, "Bar: Division Color"), (DivisionWidth, "Bar: Division Width"),
                (ShadowEnabled, "Bar: Shadow"), (ShadowColor, "Bar: Shadow Color"), (ShadowOffsetX, "Bar: Shadow Offset X"), (ShadowOffsetY, "Bar: Shadow Offset Y"),
                (GlowEnabled, "Bar/Orb: Glow"), (GlowColor, "Bar/Orb: Glow Color"), (GlowSize, "Bar/Orb: Glow Size"), (GlowIntensity, "Bar/Orb: Glow Intensity"),
                (ShineEnabled, "Bar: Shine"), (ShineStrength, "Bar: Shine Strength"),
                (ShieldShow, "Shield: Show"), (ShieldStartColor, "Shield: Start Color"), (ShieldColor, "Shield: End Color"), (ShieldStartOpacity, "Shield: Start Opacity"),
                (ShieldOpacity, "Shield: End Opacity"), (ShieldGradientLength, "Shield: Gradient Length"), (ShieldFrontShape, "Shield: Front Shape"),
                (ShieldFrontSlant, "Shield: Front Slant"), (ShieldHeight, "Shield: Height"), (ShieldPreview, "Shield: Preview (Fake Value)"),
                (ShieldValueShow, "Shield Value: Show"), (ShieldValueFormat, "Shield Value: Format"), (ShieldValueFontSize, "Shield Value: Font Size"),
                (ShieldValueAttach, "Shield Value: Attach To"), (ShieldValueX, "Shield Value: X"), (ShieldValueY, "Shield Value: Y"),
                (ShieldValueSpacing, "Shield Value: Icon Gap"), (ShieldValueColor, "Shield Value: Color"),
                (ShieldTextOutlineWidth, "Shield Value: Outline Width"), (ShieldTextOutlineColor, "Shield Value: Outline Color"), (ShieldTextShadow, "Shield Value: Shadow"),
                (ShieldTextShadowColor, "Shield Value: Shadow Color"), (ShieldTextShadowOffset, "Shield Value: Shadow Offset"), (ShieldTextShadowSoftness, "Shield Value: Shadow Softness"),
                (ShieldIconShow, "Shield Icon: Show"), (ShieldIconFile, "Shield Icon: File"), (ShieldIconSize, "Shield Icon: Size"), (ShieldIconColor, "Shield Icon: Color"),
                (ShieldIconOutlineWidth, "Shield Icon: Outline Width"), (ShieldIconOutlineColor, "Shield Icon: Outline Color"),
                (ShieldIconShadow, "Shield Icon: Shadow"), (ShieldIconShadowColor, "Shield Icon: Shadow Color"), (ShieldIconShadowOffsetX, "Shield Icon: Shadow Offset X"),
                (ShieldIconShadowOffsetY, "Shield Icon: Shadow Offset Y"), (ShieldIconGlow, "Shield Icon: Glow"), (ShieldIconGlowColor, "Shield Icon: Glow Color"),
                (ShieldIconGlowSize, "Shield Icon: Glow Size"), (ShieldIconGlowIntensity, "Shield Icon: Glow Intensity"),
                (EnduranceShow, "Endurance: Show"), (EnduranceColor, "Endurance: Color"), (EnduranceStartOpacity, "Endurance Idle: Start Opacity"),
                (EnduranceOpacity, "Endurance Idle: End Opacity"), (EnduranceGradientLength, "Endurance Idle: Gradient Length"),
                (EnduranceActiveStartOpacity, "Endurance Active: Start Opacity"), (EnduranceActiveOpacity, "Endurance Active: End Opacity"),
                (EnduranceActiveGradientLength, "Endurance Active: Gradient Length"),
                (EnduranceFrontShape, "Endurance: Front Shape"), (EnduranceFrontSlant, "Endurance: Front Slant"), (EnduranceFrameFile, "Endurance: Active Frame Image"),
                (EnduranceFrameScale, "Endurance: Active Frame Size"), (EnduranceEdge, "Endurance: Edge Line"), (EnduranceShimmer, "Endurance: Shimmer"),
                (EnduranceFlash, "Endurance: Flash"), (EnduranceFlashIntensity, "Endurance: Flash Intensity"), (EnduranceFlashTime, "Endurance: Flash Time"),
                (EndurancePreview, "Endurance: Preview"),
                (ShowValue, "Value: Show"), (ValueFormat, "Value: Format"), (ValueShowMax, "Value: Show Max"), (ValueFontSize, "Value: Font Size"),
                (ValueAttach, "Value: Attach To"), (ValueAlign, "Value: Align"), (ValueX, "Value: X"), (ValueY, "Value: Y"),
                (ValueColor, "Value: Color"), (TextOutlineWidth, "Value: Outline Width"), (TextOutlineColor, "Value: Outline Color"),
                (TextShadow, "Value: Shadow"), (TextShadowColor, "Value: Shadow Color"), (TextShadowOffset, "Value: Shadow Offset"), (TextShadowSoftness, "Value: Shadow Softness"),
                (ShowIcon, "Icon: Show"), (IconFile, "Icon: File"), (IconSize, "Icon: Size"), (IconAttach, "Icon: Attach To"), (IconX, "Icon: X"), (IconY, "Icon: Y"), (IconColor, "Icon: Color"),
                (IconOutlineWidth, "Icon: Outline Width"), (IconOutlineColor, "Icon: Outline Color"), (IconShadow, "Icon: Shadow"), (IconShadowColor, "Icon: Shadow Color"),
                (IconShadowOffsetX, "Icon: Shadow Offset X"), (IconShadowOffsetY, "Icon: Shadow Offset Y"),
                (IconGlow, "Icon: Glow"), (IconGlowColor, "Icon: Glow Color"), (IconGlowSize, "Icon: Glow Size"), (IconGlowIntensity, "Icon: Glow Intensity"));
            // The four orb image entries always exist, so they get the picker without a check.
            // EnduranceFrameFile exists only with shield = true and gets it behind the null check
            // below.
            foreach (ConfigEntryBase f in new ConfigEntryBase[] { OrbBackFile, OrbLiquidFile, OrbGlassFile, OrbFrameFile })
                UseEditor(f, ImagePicker.Draw);
            if (EnduranceFrameFile != null)
                UseEditor(EnduranceFrameFile, ImagePicker.Draw);
            // Runs last because ShowWhen receives the entry objects themselves, so every entry
            // must already be assigned. The conditions are lambdas that read Value whenever they
            // are evaluated, not once here.
            AddShowRules();
        }

        /// <summary>
        /// Registers visibility rules through the inherited ShowWhen. Each call pairs a condition
        /// on current entry values with the entries it governs. One entry can appear in several
        /// calls: StartSlant is under both the Bar-style rule and the StartShape rule, and
        /// IconShadowColor is under ShowIcon and again under IconShadow.
        /// </summary>
        private void AddShowRules()
        {
            ShowWhen(() => Visible.Value, AllBut(Visible));
            ShowWhen(() => AutoHide.Value, AutoHideDelay, FadeTime);
            // Besides the bar geometry, this list carries ShieldHeight and the Shield and
            // Endurance front-shape entries. Those are null when the constructor got shield =
            // false.
            ShowWhen(() => Style.Value == BarStyle.Bar, Orientation, Direction, Length, Thickness, StartShape, StartSlant, EndShape,
                EndSlant, ScaleLengthWithMax, ScaleFullAt, Divisions, DivisionRuleText, DivisionColor, DivisionWidth, ShieldHeight,
                ShieldFrontShape, ShieldFrontSlant, EnduranceFrontShape, EnduranceFrontSlant);
            // EnduranceFrameFile and EnduranceFrameScale are in the orb list next to the orb image
            // entries. Like the Shield entries above, they are null without shield.
            ShowWhen(() => Style.Value == BarStyle.Orb, OrbSize, OrbFillByArea, OrbBackFile, OrbLiquidFile, OrbTintLiquid, OrbGlassFile, OrbFrameFile, OrbFrameScale, EnduranceFrameFile, EnduranceFrameScale);
            ShowWhen(() => StartShape.Value != BarEnd.Flat, StartSlant);
            ShowWhen(() => EndShape.Value != BarEnd.Flat, EndSlant);
            ShowWhen(() => ScaleLengthWithMax.Value, ScaleFullAt);
            ShowWhen(() => Has(OrbLiquidFile), OrbTintLiquid);
            ShowWhen(() => Has(OrbFrameFile), OrbFrameScale);
            // The second gradient color only matters once a gradient direction is chosen.
            ShowWhen(() => Gradient.Value != GradientDirection.None, ColorEnd);
            ShowWhen(() => Divisions.Value, DivisionRuleText, DivisionColor, DivisionWidth);
            ShowEffectRules();
            // GlowEnabled, GlowColor, GlowSize and GlowIntensity are inherited entries. Present
            // shows them under the Bar/Orb prefix.
            ShowWhen(() => GlowEnabled.Value, GlowColor, GlowSize, GlowIntensity);
            ShowWhen(() => ShineEnabled.Value, ShineStrength);
            // The list mixes this class's value entries with inherited text entries, so hiding the
            // number also hides its outline and shadow settings.
            ShowWhen(() => ShowValue.Value, ValueFormat, ValueShowMax, ValueFontSize, ValueAttach, ValueAlign, ValueX, ValueY, ValueColor,
                TextOutlineWidth, TextOutlineColor, TextShadow, TextShadowColor, TextShadowOffset, TextShadowSoftness);
            ShowTextRules();
            ShowWhen(() => ShowIcon.Value, IconFile, IconSize, IconAttach, IconX, IconY, IconColor,
                IconOutlineWidth, IconOutlineColor, IconShadow, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY,
                IconGlow, IconGlowColor, IconGlowSize, IconGlowIntensity);
            // Nested under the ShowIcon rule above. The shadow details appear only when the icon
            // and its shadow are both switched on.
            ShowWhen(() => IconShadow.Value, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY);
            ShowWhen(() => IconGlow.Value, IconGlowColor, IconGlowSize, IconGlowIntensity);
            // Every Shield entry is created in the same block, so ShieldShow is null exactly when
            // the constructor got shield = false. Checking it alone is enough for the whole group.
            if (ShieldShow != null)
            {
                ShowWhen(() => ShieldShow.Value, ShieldStartColor, ShieldColor, ShieldStartOpacity, ShieldOpacity, ShieldGradientLength, ShieldFrontShape, ShieldFrontSlant, ShieldHeight, ShieldPreview,
                    ShieldValueShow, ShieldValueFormat, ShieldValueFontSize, ShieldValueAttach, ShieldValueX, ShieldValueY, ShieldValueSpacing, ShieldValueColor,
                    ShieldTextOutlineWidth, ShieldTextOutlineColor, ShieldTextShadow, ShieldTextShadowColor, ShieldTextShadowOffset, ShieldTextShadowSoftness,
                    ShieldIconShow, ShieldIconFile, ShieldIconSize, ShieldIconColor, ShieldIconOutlineWidth, ShieldIconOutlineColor,
                    ShieldIconShadow, ShieldIconShadowColor, ShieldIconShadowOffsetX, ShieldIconShadowOffsetY, ShieldIconGlow, ShieldIconGlowColor, ShieldIconGlowSize, ShieldIconGlowIntensity);
                ShowWhen(() => ShieldFrontShape.Value != BarEnd.Flat, ShieldFrontSlant);
                // The attach point and offsets move the icon and the number together, so they stay
                // visible while either one is shown. The spacing on the next line is the gap
                // between the two and needs both.
                ShowWhen(() => ShieldValueShow.Value || ShieldIconShow.Value, ShieldValueAttach, ShieldValueX, ShieldValueY);
                ShowWhen(() => ShieldValueShow.Value && ShieldIconShow.Value, ShieldValueSpacing);
                ShowWhen(() => ShieldValueShow.Value, ShieldValueFormat, ShieldValueFontSize, ShieldValueColor,
                    ShieldTextOutlineWidth, ShieldTextOutlineColor, ShieldTextShadow, ShieldTextShadowColor, ShieldTextShadowOffset, ShieldTextShadowSoftness);
                // Nested under ShieldValueShow in the line above, the same pattern the bar icon
                // uses for its shadow.
                ShowWhen(() => ShieldTextShadow.Value, ShieldTextShadowColor, ShieldTextShadowOffset, ShieldTextShadowSoftness);
                ShowWhen(() => ShieldIconShow.Value, ShieldIconFile, ShieldIconSize, ShieldIconColor,
                    ShieldIconOutlineWidth, ShieldIconOutlineColor, ShieldIconShadow, ShieldIconShadowColor, ShieldIconShadowOffsetX, ShieldIconShadowOffsetY,
                    ShieldIconGlow, ShieldIconGlowColor, ShieldIconGlowSize, ShieldIconGlowIntensity);
                ShowWhen(() => ShieldIconShadow.Value, ShieldIconShadowColor, ShieldIconShadowOffsetX, ShieldIconShadowOffsetY);
                ShowWhen(() => ShieldIconGlow.Value, ShieldIconGlowColor, ShieldIconGlowSize, ShieldIconGlowIntensity);
            }
            // Set under the same flag as ShieldShow, so this check matches the one above.
            if (EnduranceShow != null)
            {
                ShowWhen(() => EnduranceShow.Value, EnduranceColor, EnduranceStartOpacity, EnduranceOpacity, EnduranceGradientLength, EnduranceActiveStartOpacity, EnduranceActiveOpacity, EnduranceActiveGradientLength,
                    EnduranceFrontShape, EnduranceFrontSlant, EnduranceFrameFile, EnduranceFrameScale, EnduranceEdge, EnduranceShimmer, EnduranceFlash, EnduranceFlashIntensity, EnduranceFlashTime, EndurancePreview);
                ShowWhen(() => EnduranceFrontShape.Value != BarEnd.Flat, EnduranceFrontSlant);
                // The active frame size only matters once an active frame image is set.
                ShowWhen(() => Has(EnduranceFrameFile), EnduranceFrameScale);
                ShowWhen(() => EnduranceFlash.Value, EnduranceFlashIntensity, EnduranceFlashTime);
            }
        }

        /// <summary>Reads what the sliders and dropdowns are set to now.</summary>
        public BarSpec Resolve()
        {
            // Builds a new BarSpec on every call, so callers get a snapshot: later edits to the
            // entries do not change a spec already returned. ForceVisible, ShowWhenNone,
            // ShieldPreview and EndurancePreview are never copied. A bar built without shield
            // leaves every Shield and Endurance field at BarSpec's own initial value.
            BarSpec spec = new BarSpec
            {
                Visible = Visible.Value, ShowValue = ShowValue.Value, ShowIcon = ShowIcon.Value,
                AutoHide = AutoHide.Value, AutoHideDelay = AutoHideDelay.Value, FadeTime = FadeTime.Value,
                ValueFormat = ValueFormat.Value, ValueShowMax = ValueShowMax.Value,
                ScaleLengthWithMax = ScaleLengthWithMax.Value, ScaleFullAt = ScaleFullAt.Value,
                Gradient = Gradient.Value, TrailColor = TrailColor.Value,
                IconFile = IconFile.Value,
                Divisions = Divisions.Value, DivisionRule = DivisionRule.Parse(DivisionRuleText.Value),
                IconShadow = IconShadow.Value, IconShadowColor = IconShadowColor.Value,
                IconShadowOffset = new Vector2(IconShadowOffsetX.Value, IconShadowOffsetY.Value),
                IconOutlineWidth = IconOutlineWidth.Value, IconOutlineColor = IconOutlineColor.Value,
                IconGlow = IconGlow.Value, IconGlowColor = IconGlowColor.Value,
                IconGlowSize = IconGlowSize.Value, IconGlowIntensity = IconGlowIntensity.Value,
                DivisionColor = DivisionColor.Value, DivisionWidth = DivisionWidth.Value
            };
            // ResolveEffects supplies the Fx object. The two shine assignments after it replace
            // whatever Shine and ShineStrength it holds with this class's entries.
            spec.Fx = ResolveEffects();
            spec.Fx.Shine = ShineEnabled.Value;
            spec.Fx.ShineStrength = ShineStrength.Value;
            spec.Anchor = Anchor.Value; spec.X = X.Value; spec.Y = Y.Value;
            spec.Rotation = Rotation.Value;
            spec.Orientation = Orientation.Value; spec.Direction = Direction.Value;
            spec.Length = Length.Value; spec.Thickness = Thickness.Value;
            spec.StartShape = StartShape.Value; spec.StartSlant = StartSlant.Value;
            spec.EndShape = EndShape.Value; spec.EndSlant = EndSlant.Value;
            spec.ValueFontSize = ValueFontSize.Value;
            spec.Color = Color.Value; spec.ColorEnd = ColorEnd.Value; spec.Background = Background.Value;
            spec.OutlineColor = OutlineColor.Value; spec.OutlineThickness = OutlineThickness.Value;
            // The value color comes from this class's ValueColor entry. ResolveText combines it
            // with the inherited text settings into spec.Text.
            spec.Text = ResolveText(ValueColor.Value);
            spec.IconColor = IconColor.Value; spec.IconSize = IconSize.Value;
            spec.ValueAttach = ValueAttach.Value;
            spec.ValueAlign = ValueAlign.Value; spec.ValueX = ValueX.Value;
            spec.ValueY = ValueY.Value;
            spec.IconAttach = IconAttach.Value; spec.IconX = IconX.Value; spec.IconY = IconY.Value;
            spec.Style = Style.Value;
            spec.OrbSize = OrbSize.Value; spec.OrbFillByArea = OrbFillByArea.Value;
            spec.OrbBackFile = OrbBackFile.Value; spec.OrbLiquidFile = OrbLiquidFile.Value;
            spec.OrbTintLiquid = OrbTintLiquid.Value;
            spec.OrbGlassFile = OrbGlassFile.Value;
            spec.OrbFrameFile = OrbFrameFile.Value; spec.OrbFrameScale = OrbFrameScale.Value;
            // Skipped when the bar has no Shield entries, which leaves spec.ShieldLabel and the
            // shield fields as BarSpec initialises them.
            if (ShieldShow != null)
            {
                spec.ShieldShow = ShieldShow.Value;
                spec.ShieldColor = ShieldColor.Value;
                spec.ShieldStartColor = ShieldStartColor.Value;
                spec.ShieldHeight = ShieldHeight.Value;
                spec.ShieldOpacity = ShieldOpacity.Value;
                spec.ShieldStartOpacity = ShieldStartOpacity.Value;
                spec.ShieldGradientLength = ShieldGradientLength.Value;
                spec.ShieldFrontShape = ShieldFrontShape.Value;
                spec.ShieldFrontSlant = ShieldFrontSlant.Value;
                // The label, its TextStyle and its IconLook are all new objects on each call. The
                // two shadow offset entries are joined into a Vector2 the same way as for the bar
                // icon.
                spec.ShieldLabel = new ShieldLabelSpec
                {
                    ShowText = ShieldValueShow.Value, Format = ShieldValueFormat.Value,
                    FontSize = ShieldValueFontSize.Value, Attach = ShieldValueAttach.Value,
                    X = ShieldValueX.Value, Y = ShieldValueY.Value, Spacing = ShieldValueSpacing.Value,
                    Text = new TextStyle { Color = ShieldValueColor.Value,
                        OutlineWidth = ShieldTextOutlineWidth.Value, OutlineColor = ShieldTextOutlineColor.Value,
                        Shadow = ShieldTextShadow.Value, ShadowColor = ShieldTextShadowColor.Value,
                        ShadowOffset = ShieldTextShadowOffset.Value, ShadowSoftness = ShieldTextShadowSoftness.Value },
                    Icon = new IconLook
                    {
                        Show = ShieldIconShow.Value, File = ShieldIconFile.Value, Size = ShieldIconSize.Value,
                        Color = ShieldIconColor.Value,
                        OutlineWidth = ShieldIconOutlineWidth.Value, OutlineColor = ShieldIconOutlineColor.Value,
                        Shadow = ShieldIconShadow.Value, ShadowColor = ShieldIconShadowColor.Value,
                        ShadowOffset = new Vector2(ShieldIconShadowOffsetX.Value, ShieldIconShadowOffsetY.Value),
                        Glow = ShieldIconGlow.Value, GlowColor = ShieldIconGlowColor.Value,
                        GlowSize = ShieldIconGlowSize.Value, GlowIntensity = ShieldIconGlowIntensity.Value
                    }
                };
            }
            // Same guard pattern as the shield block. EnduranceShow is non-null exactly when
            // ShieldShow is.
            if (EnduranceShow != null)
            {
                spec.EnduranceShow = EnduranceShow.Value;
                spec.EnduranceColor = EnduranceColor.Value;
                spec.EnduranceOpacity = EnduranceOpacity.Value;
                spec.EnduranceActiveOpacity = EnduranceActiveOpacity.Value;
                spec.EnduranceStartOpacity = EnduranceStartOpacity.Value;
                spec.EnduranceGradientLength = EnduranceGradientLength.Value;
                spec.EnduranceFrameFile = EnduranceFrameFile.Value;
                spec.EnduranceFrameScale = EnduranceFrameScale.Value;
                spec.EnduranceFrontShape = EnduranceFrontShape.Value;
                spec.EnduranceFrontSlant = EnduranceFrontSlant.Value;
                spec.EnduranceActiveStartOpacity = EnduranceActiveStartOpacity.Value;
                spec.EnduranceActiveGradientLength = EnduranceActiveGradientLength.Value;
                spec.EnduranceEdge = EnduranceEdge.Value;
                spec.EnduranceShimmer = EnduranceShimmer.Value;
                spec.EnduranceFlash = EnduranceFlash.Value;
                spec.EnduranceFlashIntensity = EnduranceFlashIntensity.Value;
                spec.EnduranceFlashTime = EnduranceFlashTime.Value;
            }
            // The spec is not cached. A caller that needs fresh values after an edit calls Resolve
            // again.
            return spec;
        }

        /// <summary>Puts the number just outside its attach point and aligns it to read away from the bar.</summary>
        public void ResetValuePlacement()
        {
            // The gap is 30 % of the font size with a floor of 4. With font 20 the gap is max(4,
            // 6) = 6, and with font 10 it is max(4, 3) = 4.
            float gap = Mathf.Max(4f, ValueFontSize.Value * 0.3f);
            // Outward gives a unit vector for Left, Right, Top and Bottom and zero for Center.
            // Center therefore ends with ValueX = ValueY = 0 and Center alignment.
            Vector2 dir = Outward(ValueAttach.Value);
            ValueX.Value = dir.x * gap;
            // Vertical placement adds half the font size so the text clears the bar. With font 20
            // and Top: Y = 1 × (6 + 10) = 16, X = 0. With Right: X = 6, Y = 0.
            ValueY.Value = dir.y * (gap + ValueFontSize.Value * 0.5f);
            // The number reads away from the bar. A number on the right starts at its point (Left
            // alignment), one on the left ends there (Right alignment), and Top, Bottom or Center
            // are centred.
            ValueAlign.Value = dir.x > 0f ? TextAlign.Left : dir.x < 0f ? TextAlign.Right : TextAlign.Center;
        }

        /// <summary>Puts the icon just outside its attach point.</summary>
        public void ResetIconPlacement()
        {
            // Uses the value font size for the base gap, then adds half the icon so the icon's
            // edge, not its center, sits outside. With font 20 and icon 24: max(4, 6) + 12 = 18.
            float gap = Mathf.Max(4f, ValueFontSize.Value * 0.3f) + IconSize.Value * 0.5f;
            // The Bottom case gives IconX = 0 and IconY = -18 for those numbers. Center gives a
            // zero offset, putting the icon on the point itself.
            Vector2 dir = Outward(IconAttach.Value);
            IconX.Value = dir.x * gap;
            IconY.Value = dir.y * gap;
        }

        /// <summary>The value and icon placement a style click applies.</summary>
        public void ApplyStyleDefaults()
        {
            // Each assignment to an entry's Value goes through the BepInEx ConfigEntry setter,
            // which raises SettingChanged for that entry.
            if (Style.Value == BarStyle.Orb)
            {
                ValueAttach.Value = BarPoint.Center;
                ValueAlign.Value = TextAlign.Center;
                ValueX.Value = 0f;
                ValueY.Value = 0f;
                IconAttach.Value = BarPoint.Center;
                IconX.Value = 0f;
                // Lifts the icon by 27 % of the orb's size, rounded. With OrbSize 200 the icon
                // sits at Y = 54 above the centred value.
                IconY.Value = Mathf.Round(OrbSize.Value * 0.27f);
                return;
            }
            // PlaceBarContent gets a throwaway BarSpec holding only orientation, direction and the
            // two sizes. The seven placement fields are read back from it afterwards, and this
            // class's entries change only through the assignments below.
            BarSpec d = new BarSpec { Orientation = Orientation.Value, Direction = Direction.Value,
                ValueFontSize = ValueFontSize.Value, IconSize = IconSize.Value };
            LayoutDefaults.PlaceBarContent(d);
            ValueAttach.Value = d.ValueAttach;
            ValueAlign.Value = d.ValueAlign;
            ValueX.Value = d.ValueX;
            ValueY.Value = d.ValueY;
            IconAttach.Value = d.IconAttach;
            IconX.Value = d.IconX;
            IconY.Value = d.IconY;
        }

        /// <summary>
        /// Maps an attach side to the unit vector that points away from the bar on screen. Center,
        /// and any value not listed, gives Vector2.zero.
        /// </summary>
        private static Vector2 Outward(BarPoint p)
        {
            switch (p)
            {
                case BarPoint.Left: return Vector2.left;
                case BarPoint.Right: return Vector2.right;
                case BarPoint.Top: return Vector2.up;
                case BarPoint.Bottom: return Vector2.down;
                default: return Vector2.zero;
            }
        }

        /// <summary>Copies position, shape and the value and icon placement from one spec to another.</summary>
        public static void CopyGeometry(BarSpec from, BarSpec to)
        {
            // Copies exactly these twenty-one fields and nothing else. Style, colors, orb size,
            // text style and visibility stay as they were on the target. Both specs are changed in
            // place, from is only read, and a null argument throws NullReferenceException at the
            // first access.
            to.Anchor = from.Anchor;
            to.X = from.X;
            to.Y = from.Y;
            to.Rotation = from.Rotation;
            to.Orientation = from.Orientation;
            to.Direction = from.Direction;
            to.Length = from.Length;
            to.Thickness = from.Thickness;
            to.StartShape = from.StartShape;
            to.StartSlant = from.StartSlant;
            to.EndShape = from.EndShape;
            to.EndSlant = from.EndSlant;
            to.ValueFontSize = from.ValueFontSize;
            to.ValueAttach = from.ValueAttach;
            to.ValueAlign = from.ValueAlign;
            to.ValueX = from.ValueX;
            to.ValueY = from.ValueY;
            to.IconAttach = from.IconAttach;
            to.IconX = from.IconX;
            to.IconY = from.IconY;
            // The sizes travel with the positions because the reset methods derive placement
            // offsets from ValueFontSize and IconSize. Copying them keeps a later reset on the
            // target consistent.
            to.IconSize = from.IconSize;
        }
    }
}
