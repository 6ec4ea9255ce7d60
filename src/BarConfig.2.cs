/*
 * Holds one bar's settings as BepInEx config entries in a single section and turns them back into
 * a BarSpec. The constructor creates every entry from a BarSpec of starting values. It then pairs
 * each entry with a readable label for Present, and gives the four orb image entries an
 * image-picker editor. Resolve reads every current value into a new BarSpec, parsing the division
 * rule text and merging the shine switches into the effects. The Reset and ApplyStyleDefaults
 * methods write placement values back into the entries, while CopyGeometry copies layout fields
 * between two specs without touching the config.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// The config entries of one bar (health, stamina, eitr, adrenaline), with the same names,
    /// ranges and descriptions in every section.
    /// </summary>
    internal class BarConfig : ElementConfig
    {
        /// <summary>
        /// Master switch for the bar; the constructor passes it the literal true rather than a
        /// value from the given spec.
        /// </summary>
        public readonly ConfigEntry<bool> Visible;
        /// <summary>
        /// ShineEnabled is declared here, but Resolve writes it into the spec's Fx rather than a
        /// top-level field. ScaleLengthWithMax is passed false whatever the spec says, while its
        /// partner ScaleFullAt does take the spec's value.
        /// </summary>
        public readonly ConfigEntry<bool> ShowValue, ShowIcon, ScaleLengthWithMax, ShineEnabled, Divisions;
        /// <summary>ForceVisible exists only for optional bars and ShowWhenNone only when a none text is given; otherwise they are null.</summary>
        public readonly ConfigEntry<bool> ForceVisible, ShowWhenNone, AutoHide;
        public readonly ConfigEntry<float> AutoHideDelay, FadeTime;
        public readonly ConfigEntry<HudAnchor> Anchor;
        /// <summary>
        /// Most of these are screen geometry, with X and Y measured from Anchor. CopyGeometry
        /// copies the BarSpec counterparts of most of them, but not ScaleFullAt, OutlineThickness,
        /// ShineStrength or DivisionWidth.
        /// </summary>
        public readonly ConfigEntry<float> X, Y, Rotation, Length, Thickness, StartSlant, EndSlant,
                                           ScaleFullAt, OutlineThickness, ValueFontSize, ValueX, ValueY,
                                           IconX, IconY, IconSize, ShineStrength, DivisionWidth;
        /// <summary>
        /// Orientation and Direction are copied together by CopyGeometry. With the font and icon
        /// sizes, they are the inputs ApplyStyleDefaults gives LayoutDefaults.PlaceBarContent.
        /// </summary>
        public readonly ConfigEntry<BarOrientation> Orientation;
        public readonly ConfigEntry<FillDirection> Direction;
        public readonly ConfigEntry<BarEnd> StartShape, EndShape;
        public readonly ConfigEntry<GradientDirection> Gradient;
        /// <summary>
        /// Unity Color values, shown to the user as RRGGBBAA hex, so the alpha controls opacity; a
        /// TrailColor alpha of 0 leaves no visible trail.
        /// </summary>
        public readonly ConfigEntry<Color> Color, ColorEnd, Background, OutlineColor, TrailColor, ValueColor, IconColor, DivisionColor;
        /// <summary>
        /// DivisionRuleText stays a raw string here, and Resolve turns it into a DivisionRule
        /// through DivisionRule.Parse each time it runs. ValueFormat holds {0} and {1}
        /// placeholders, and IconFile is a file name under the icons folder.
        /// </summary>
        public readonly ConfigEntry<string> ValueFormat, IconFile, DivisionRuleText;
        /// <summary>
        /// BarPoint values that Outward maps to a unit direction; Center, or any value other than
        /// the four sides, maps to zero.
        /// </summary>
        public readonly ConfigEntry<BarPoint> ValueAttach, IconAttach;
        public readonly ConfigEntry<bool> IconShadow;
        public readonly ConfigEntry<Color> IconShadowColor;
        /// <summary>
        /// Stored as two floats because the spec's IconShadowOffset is a Vector2: the constructor
        /// splits d.IconShadowOffset into x and y, and Resolve joins them again.
        /// </summary>
        public readonly ConfigEntry<float> IconShadowOffsetX, IconShadowOffsetY;
        public readonly ConfigEntry<float> IconOutlineWidth;
        public readonly ConfigEntry<Color> IconOutlineColor;
        public readonly ConfigEntry<bool> IconGlow;
        public readonly ConfigEntry<Color> IconGlowColor;
        public readonly ConfigEntry<float> IconGlowSize, IconGlowIntensity;
        /// <summary>
        /// Besides the user, ResetValuePlacement and ApplyStyleDefaults also write this entry.
        /// </summary>
        public readonly ConfigEntry<TextAlign> ValueAlign;
        /// <summary>
        /// Chooses between bar and orb drawing; ApplyStyleDefaults branches on it to decide where
        /// the value and icon go.
        /// </summary>
        public readonly ConfigEntry<BarStyle> Style;
        public readonly ConfigEntry<float> OrbSize;
        public readonly ConfigEntry<bool> OrbFillByArea, OrbTintLiquid;
        /// <summary>
        /// File names for the orb's image layers. These four, and not IconFile, get the ImagePicker
        /// editor at the end of the constructor.
        /// </summary>
        public readonly ConfigEntry<string> OrbBackFile, OrbLiquidFile, OrbGlassFile, OrbFrameFile;
        /// <summary>
        /// A multiple of OrbSize, not an absolute size.
        /// </summary>
        public readonly ConfigEntry<float> OrbFrameScale;

        /// <summary>
        /// Builds every entry in the given section from the starting values in d. optional and
        /// noneText only decide whether ForceVisible and ShowWhenNone are created. When they are
        /// not, those readonly fields keep the null the language gives unassigned reference fields,
        /// yet Present still receives them in its list, so anything reading these two has to check
        /// for null first.
        /// </summary>
        public BarConfig(ConfigFile cfg, string section, BarSpec d, bool optional = false, string noneText = null) : base(cfg, section)
        {
            Visible = B("Visible", true,
                "Shows this bar. Eitr and adrenaline only appear while your character has some (like the vanilla bars): Show When Empty keeps them on screen empty, and Preview (Fake Value) shows them with a fake value while you design.");
            Style = B("Style", d.Style,
                "Bar = a straight bar. Orb = a round orb that fills from the bottom up, like in Diablo or Path of Exile; Orb: Size sets how big it is. The Bar and Bar/Orb settings style the orb too (colors, outline, shadow, glow, shine), except the ones marked \"Bar style only\".");
            // Only optional bars get a preview switch, and it is passed false rather than a value
            // from d.
            if (optional)
                ForceVisible = B("ForceVisible", false,
                    "Preview for designing your HUD: draws this bar with a fake value (75 % full) instead of your real one, even when your character has none, so you can place and style it. Only the drawing changes; your real values are never touched. Turn it off when you are done. Independent of Show When Empty. Not saved in layouts.");
            // A null noneText skips this entry entirely; otherwise noneText is spliced into the
            // description, so the help text names what the character lacks.
            if (noneText != null)
                ShowWhenNone = B("ShowWhenNone", false,
                    "Keeps this bar on screen, empty, while your character has " + noneText +
                    ". Off = like the vanilla HUD: the bar only appears while your max is above 0. A bar that is at 0 while your max is above 0 stays on screen either way. Auto Hide still applies on top of this. With Bar: Grow With Max on, an empty bar is drawn at its shortest. Independent of Preview (Fake Value).");
            // From here on, most calls take their second argument from d. The exceptions are
            // ScaleLengthWithMax (false), DivisionRule (a fixed rule string), ShowValue and
            // ShowIcon (true) and ValueFormat ("{0}").
            AutoHide = B("AutoHide", d.AutoHide, "Hides this bar while it has nothing to show, like the vanilla stamina bar does. Health, Stamina and Eitr hide when they are full and come back as soon as they drop. Adrenaline hides when it is 0 and appears as soon as you gain some. Off = the bar is always shown. Turn it off while you place and style the bar. Not saved in layouts, so loading a layout never changes it.");
            AutoHideDelay = F("AutoHideDelay", d.AutoHideDelay, 0f, 30f,
                "Auto Hide only: seconds the bar stays after it becomes full (or empty, for adrenaline) before it starts to fade. Example: 3 = you still see it for 3 seconds. 0 = it starts fading right away. Not saved in layouts.");
            FadeTime = F("FadeTime", d.FadeTime, 0f, 5f,
                "Auto Hide only: seconds the bar takes to fade out and back in. 0 = it disappears and reappears instantly. Not saved in layouts.");
            Anchor = B("Anchor", d.Anchor,
                "The screen point this bar is positioned from: a corner, the middle of the top or bottom edge, or the Center. X and Y move the bar away from it. Example: BottomCenter with X = 0 and Y = 100 puts the bar's start in the middle of the screen, 100 above the bottom edge. Picking the nearest corner or edge keeps the bar there on any screen size.", advanced: true);
            X = F("X", d.X, -4000f, 4000f, "Horizontal distance from Anchor to the bar's start, the end where the fill begins (positive = right). Every distance is multiplied by General > Scale. With Bar: Fill Direction = Reversed, the start of a horizontal bar is its right end. With Style = Orb, X and Y place the orb's center.", advanced: true);
            Y = F("Y", d.Y, -4000f, 4000f, "Vertical distance from Anchor to the bar's start (positive = up). With Bar: Fill Direction = Reversed, the start of a vertical bar is its top end. With Style = Orb, the orb's center.", advanced: true);
            Rotation = F("Rotation", d.Rotation, -180f, 180f, "Turns the whole bar, with its value and icon, around its start, in degrees (positive = counter-clockwise). Example: 90 makes a horizontal bar point up; 5 or -5 gives it a slight tilt. An orb turns around its center, and its liquid always stays level.", advanced: true);
            Orientation = B("Orientation", d.Orientation, "Horizontal or Vertical. Together with Bar: Fill Direction it sets which way the bar fills: Horizontal + Normal = left to right, Horizontal + Reversed = right to left, Vertical + Normal = bottom to top, Vertical + Reversed = top to bottom. Bar style only.");
            Direction = B("FillDirection", d.Direction, "Normal or Reversed: which end the bar fills from (Bar: Orientation lists the four combinations). Bar: Start Shape is always the end where the fill begins and Bar: End Shape the far end, so a reversed bar keeps its shapes pointing the right way. Bar style only.");
            Length = F("Length", d.Length, 20f, 2000f, "Length of the bar along its fill direction. With Bar: Grow With Max on, this is the longest it gets. Bar style only.");
            Thickness = F("Thickness", d.Thickness, 2f, 200f, "How thick the bar is, across its fill direction. Bar style only.");
            StartShape = B("StartShape", d.StartShape, "Shape of the end where the fill starts: Flat |, Forward /, Backward \\, Notch > (cut into the bar) or Point < (a tip sticking out). Bar: Start Slant sets how far the shape reaches into the bar. Bar style only.");
            StartSlant = F("StartSlant", d.StartSlant, 0f, 300f, "How far the start shape reaches into the bar (0 = flat). For Point and Notch, about half the Bar: Thickness looks balanced. Bar style only.");
            EndShape = B("EndShape", d.EndShape, "Shape of the far end: Flat |, Forward /, Backward \\, Notch < (cut into the bar) or Point > (a tip sticking out). Bar: End Slant sets how far it reaches. Examples: Forward on both ends with the same slant = a parallelogram; Point on both ends = a long hexagon. Bar style only.");
            EndSlant = F("EndSlant", d.EndSlant, 0f, 300f, "How far the far-end shape reaches into the bar (0 = flat). For Point and Notch, about half the Bar: Thickness looks balanced. Bar style only.");
            ScaleLengthWithMax = B("ScaleLengthWithMax", false,
                "Makes the bar grow with your max value, like the vanilla bars: its length is Bar: Length x (max / Bar: Full Length At), never more than Bar: Length. Example: length 600 and full length at 300 with 150 max health = a bar 300 long; from 300 max health on, it stays at 600. Bar style only.");
            ScaleFullAt = F("ScaleFullAt", d.ScaleFullAt, 10f, 2000f,
                "Bar: Grow With Max only: the max value at which the bar reaches its full Bar: Length. Lower = it reaches full length sooner. Bar style only.");

            OrbSize = F("OrbSize", d.OrbSize, 20f, 800f, "Style = Orb only: the orb's diameter. Like every size, it is multiplied by General > Scale.");
            OrbFillByArea = B("OrbFillByArea", d.OrbFillByArea,
                "Style = Orb only. Off = the liquid's height follows the value, like in Diablo: at 50 % it reaches the middle, but a round orb at 25 % looks only about 20 % full, and at 10 % about 5 %, so low values look more alarming. On = the amount of liquid you see matches the value exactly (at low values the level sits a little higher).");
            OrbBackFile = B("OrbBackImage", d.OrbBackFile,
                "Style = Orb only. A PNG in plugins/ValHUD/icons for the empty orb, behind the liquid, e.g. \"orbs/orb-back.png\" (a sample that comes with the mod). It replaces Bar: Background Color. Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            OrbLiquidFile = B("OrbLiquidImage", d.OrbLiquidFile,
                "Style = Orb only. A PNG for the liquid, revealed from the bottom up as the value changes, like in Diablo, e.g. \"orbs/orb-fill.png\". Crop it to the orb's circle: the level is measured on the whole image. The trail uses the same image, tinted with Bar: Trail Color. Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            OrbTintLiquid = B("OrbTintLiquid", d.OrbTintLiquid,
                "Orb: Liquid Image only. On = the image is multiplied by Bar: Color, so one grey image serves every bar (red health, blue eitr...). Off = the image keeps its own colors.");
            OrbGlassFile = B("OrbGlassImage", d.OrbGlassFile,
                "Style = Orb only. A PNG drawn over the liquid for the glass: highlights, reflections, shading, e.g. \"orbs/orb-glass.png\". It replaces Bar: Shine. Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). Keep images at 512 px or less: they use video memory (a 512 px image about 1.4 MB, a 2048 px one about 22 MB). Empty = the built-in drawing; a missing file falls back to it too (the log says so).");
            OrbFrameFile = B("OrbFrameImage", d.OrbFrameFile,
                "Style = Orb only. A PNG drawn over the orb (under the value and icon): a frame or ornament around it, e.g. \"orbs/orb-frame.png\". Orb: Frame Size sets its size. Type a file name, or press Choose to pick one of the PNGs in plugins/ValHUD/icons/orbs (put your own there too). Keep it at 512 px or less (video memory). Empty = no frame; a missing file is skipped (the log says so).");
            OrbFrameScale = F("OrbFrameScale", d.OrbFrameScale, 0.5f, 3f, "Orb: Frame Image only: its size as a multiple of Orb: Size. 1 = the size of the orb; 1.25 = a quarter bigger, so a ring around the orb fits outside it.");
            Color = B("Color", d.Color, "Fill color. With a Bar: Gradient, the color the gradient starts from (Bar: End Color is where it ends). On an orb with Orb: Liquid Image, it tints the image while Orb: Tint Liquid Image is on.");
            ColorEnd = B("ColorEnd", d.ColorEnd, "Second fill color, only used when Bar: Gradient is not None.");
            Gradient = B("Gradient", d.Gradient, "How Bar: Color and Bar: End Color blend. None = solid Bar: Color. Horizontal = along the bar: Bar: Color at the start, Bar: End Color at the far end (it follows Bar: Fill Direction). Vertical = across the bar's thickness: Bar: Color on one edge, Bar: End Color on the other. On an orb: Vertical = Bar: Color at the top, Bar: End Color at the bottom; Horizontal = Bar: Color on the left, Bar: End Color on the right.");
            Background = B("BackgroundColor", d.Background, "Color of the empty part of the bar, behind the fill. Colors are RRGGBBAA: the last two digits are the opacity, e.g. 0000008C = black at 55 %, 00000000 = invisible. On an orb, Orb: Back Image replaces it.");
            OutlineThickness = F("OutlineThickness", d.OutlineThickness, 0f, 30f, "A solid line around the whole bar, drawn outside its edge so it never covers the fill (0 = none). Bar: Outline Color sets its color.");
            OutlineColor = B("OutlineColor", d.OutlineColor, "Color of the outline (see Bar: Outline Width).");
            TrailColor = B("TrailColor", d.TrailColor, "When you lose health or use stamina, the part you lost stays visible in this color for about half a second, then slides down to the new value (like the vanilla bars). A low alpha makes it subtle; alpha 00 turns it off.");
            Divisions = B("Divisions", d.Divisions, "Draws marks across the bar every N points, like a ruler, so you can read the value at a glance. Bar: Division Rule picks N from the max value. Bar style only.");
            // This literal rule string is the same for every bar, unlike most settings. Resolve
            // parses it on each call, so an edited rule takes effect the next time Resolve runs.
            DivisionRuleText = B("DivisionRule", "100:10, 200:20, 25", "How far apart the marks are, depending on the bar's max value. Format: limit:step pairs, then one step for anything above. Example \"100:10, 200:20, 25\": max up to 100 = a mark every 10, up to 200 = every 20, above 200 = every 25. The order of the pairs does not matter. A rule that can't be read falls back to the default (the log says so). Bar style only.");
            DivisionColor = B("DivisionColor", d.DivisionColor, "Color of the division marks (see Bar: Divisions). Bar style only.");
            DivisionWidth = F("DivisionWidth", d.DivisionWidth, 0.5f, 10f, "Width of each division mark. Bar style only.");

            ShowValue = B("ShowValue", true, "Shows the bar's number. Value: Format sets what it says; Value: Attach To, Value: Align, Value: X and Value: Y where it sits.");
            // Starts as "{0}", the composite-format placeholder for the current value, for every
            // bar regardless of d.
            ValueFormat = B("ValueFormat", "{0}", "What the number says: {0} = current value, {1} = max. Examples: \"{0}\" shows 85, \"{0}/{1}\" shows 85/120, \"{0} HP\" shows 85 HP. Any other text is shown as written. A format that can't be used falls back to {0} (the log says so).");
            ValueFontSize = F("ValueFontSize", d.ValueFontSize, 6f, 96f, "Size of the number. The font is General > Numbers: Font.");
            // The number's color is taken from the spec's text settings. Resolve later passes it
            // into ResolveText, whose result becomes the resolved spec's Text.
            ValueColor = B("ValueColor", d.Text.Color, "Color of the number.");
            ValueAttach = B("ValueAttach", d.ValueAttach,
                "Which point of the bar the number is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = the middle of the bar, on top of the fill. It follows the bar as its length changes. Picking one puts the number just outside that side and sets Value: Align to match; Value: X and Value: Y then fine-tune it.");
            ValueAlign = B("ValueAlign", d.ValueAlign,
                "Which part of the number sits on its point: Left = it starts there and grows to the right, Right = it ends there and grows to the left, Center = centered on it. Example: a number to the right of the bar reads best with Left, one to its left with Right.");
            ValueX = F("ValueX", d.ValueX, -2000f, 2000f, "Moves the number sideways from its Value: Attach To point (positive = right). It turns with the bar's Rotation.");
            ValueY = F("ValueY", d.ValueY, -2000f, 2000f, "Moves the number up or down from its Value: Attach To point (positive = up). It turns with the bar's Rotation.");

            ShowIcon = B("ShowIcon", true, "Shows the bar's icon: the PNG in Icon: File, or the built-in one.");
            IconFile = B("IconFile", d.IconFile, "A PNG in plugins/ValHUD/icons, e.g. \"first-aid.png\" (.png can be left out; subfolders work, e.g. \"mine/heart.png\"). Draw it white on a transparent background: Icon: Color tints it. Empty = the built-in icon (a cross, a bolt or a ring). A missing file also falls back to the built-in icon (the log says so).");
            IconSize = F("IconSize", d.IconSize, 2f, 200f, "Size of the icon.");
            IconColor = B("IconColor", d.IconColor, "Color the icon is tinted with. White keeps a PNG's own colors.");
            IconAttach = B("IconAttach", d.IconAttach,
                "Which point of the bar the icon is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = the middle of the bar. Picking one puts the icon just outside that side; Icon: X and Icon: Y then fine-tune it.");
            IconX = F("IconX", d.IconX, -2000f, 2000f, "Moves the icon sideways from its Icon: Attach To point (positive = right).");
            IconY = F("IconY", d.IconY, -2000f, 2000f, "Moves the icon up or down from its Icon: Attach To point (positive = up).");
            IconShadow = B("IconShadow", d.IconShadow, "Drop shadow under the icon, separate from the bar's own shadow.");
            IconShadowColor = B("IconShadowColor", d.IconShadowColor, "Color of the icon's drop shadow.");
            IconShadowOffsetX = F("IconShadowOffsetX", d.IconShadowOffset.x, -20f, 20f, "How far the icon's shadow falls sideways (positive = right).");
            IconShadowOffsetY = F("IconShadowOffsetY", d.IconShadowOffset.y, -20f, 20f, "How far the icon's shadow falls up or down (negative = down).");
            IconOutlineWidth = F("IconOutlineWidth", d.IconOutlineWidth, 0f, 10f, "A solid line around the icon's own shape (it follows the drawing, not a box). 0 = none. PNG icons only.");
            IconOutlineColor = B("IconOutlineColor", d.IconOutlineColor, "Color of the icon's outline.");
            IconGlow = B("IconGlow", d.IconGlow, "A soft glow around the icon's own shape, separate from the bar's glow. PNG icons only.");
            IconGlowColor = B("IconGlowColor", d.IconGlowColor, "Color of the icon's glow; its alpha (the last two digits) is how strong it is.");
            IconGlowSize = F("IconGlowSize", d.IconGlowSize, 1f, 40f, "How far the icon's glow spreads.");
            IconGlowIntensity = F("IconGlowIntensity", d.IconGlowIntensity, 0f, 3f, "How the icon's glow fades: 1 = soft; up to 3 = brighter and more solid near the icon; below 1 = fainter.");

            // The number's text settings come from d.Text and the effect settings from d.Fx.
            // TextOutlineWidth, ShadowEnabled, GlowEnabled and the like in the Present list are
            // not declared in this class, so they are inherited members.
            BindText("the value", d.Text, "Value");
            BindEffects(d.Fx, "Bar/Orb", "Value");
            // Shine belongs to the spec's Fx but gets its own two entries here, after BindEffects.
            // Resolve copies both onto spec.Fx once ResolveEffects has built it.
            ShineEnabled = B("ShineEnabled", d.Fx.Shine, "A glossy look on the fill: a light band across the top and a soft shade along the bottom, like glass. On an orb: a highlight over its upper part and a soft shade around its rim, which stay still while the liquid moves. Orb: Glass Image replaces it.");
            ShineStrength = F("ShineStrength", d.Fx.ShineStrength, 0f, 1f, "How strong the shine is: 0 = none, 1 = strongest.");

            // Each tuple pairs an entry with the label the description texts refer to, e.g. "Bar:
            // Fill Direction". A tuple holds a field's value at the moment it is built, so this
            // call has to come after every entry it names is assigned; a field set later would be
            // passed as null. ShowWhenNone and ForceVisible can still be null here.
            Present((Visible, "Visible"), (Style, "Style"), (ShowWhenNone, "Show When Empty"), (ForceVisible, "Preview (Fake Value)"), (AutoHide, "Auto Hide"), (AutoHideDelay, "Auto Hide: Delay"), (FadeTime, "Auto Hide: Fade Time"),
                (Anchor, "Anchor"), (X, "X"), (Y, "Y"), (Rotation, "Rotation"),
                (Length, "Bar: Length"), (Thickness, "Bar: Thickness"), (Orientation, "Bar: Orientation"), (Direction, "Bar: Fill Direction"),
                (StartShape, "Bar: Start Shape"), (StartSlant, "Bar: Start Slant"), (EndShape, "Bar: End Shape"), (EndSlant, "Bar: End Slant"),
                (ScaleLengthWithMax, "Bar: Grow With Max"), (ScaleFullAt, "Bar: Full Length At"),
                (OrbSize, "Orb: Size"), (OrbFillByArea, "Orb: Fill By Area"), (OrbBackFile, "Orb: Back Image"), (OrbLiquidFile, "Orb: Liquid Image"), (OrbTintLiquid, "Orb: Tint Liquid Image"), (OrbGlassFile, "Orb: Glass Image"), (OrbFrameFile, "Orb: Frame Image"), (OrbFrameScale, "Orb: Frame Size"),
                (Color, "Bar: Color"), (ColorEnd, "Bar: End Color"), (Gradient, "Bar: Gradient"), (Background, "Bar: Background Color"), (TrailColor, "Bar: Trail Color"),
                (OutlineThickness, "Bar: Outline Width"), (OutlineColor, "Bar: Outline Color"),
                (Divisions, "Bar: Divisions"), (DivisionRuleText, "Bar: Division Rule"), (DivisionColor, "Bar: Division Color"), (DivisionWidth, "Bar: Division Width"),
                (ShadowEnabled, "Bar: Shadow"), (ShadowColor, "Bar: Shadow Color"), (ShadowOffsetX, "Bar: Shadow Offset X"), (ShadowOffsetY, "Bar: Shadow Offset Y"),
                (GlowEnabled, "Bar/Orb: Glow"), (GlowColor, "Bar/Orb: Glow Color"), (GlowSize, "Bar/Orb: Glow Size"), (GlowIntensity, "Bar/Orb: Glow Intensity"),
                (ShineEnabled, "Bar: Shine"), (ShineStrength, "Bar: Shine Strength"),
                (ShowValue, "Value: Show"), (ValueFormat, "Value: Format"), (ValueFontSize, "Value: Font Size"), (ValueAttach, "Value: Attach To"), (ValueAlign, "Value: Align"), (ValueX, "Value: X"), (ValueY, "Value: Y"), (ValueColor, "Value: Color"), (TextOutlineWidth, "Value: Outline Width"), (TextOutlineColor, "Value: Outline Color"), (TextShadow, "Value: Shadow"), (TextShadowColor, "Value: Shadow Color"), (TextShadowOffset, "Value: Shadow Offset"), (TextShadowSoftness, "Value: Shadow Softness"),
                (ShowIcon, "Icon: Show"), (IconFile, "Icon: File"), (IconSize, "Icon: Size"), (IconAttach, "Icon: Attach To"), (IconX, "Icon: X"), (IconY, "Icon: Y"), (IconColor, "Icon: Color"), (IconOutlineWidth, "Icon: Outline Width"), (IconOutlineColor, "Icon: Outline Color"), (IconShadow, "Icon: Shadow"), (IconShadowColor, "Icon: Shadow Color"), (IconShadowOffsetX, "Icon: Shadow Offset X"), (IconShadowOffsetY, "Icon: Shadow Offset Y"), (IconGlow, "Icon: Glow"), (IconGlowColor, "Icon: Glow Color"), (IconGlowSize, "Icon: Glow Size"), (IconGlowIntensity, "Icon: Glow Intensity"));
            // Only the four orb image entries get ImagePicker.Draw as their editor; the array
            // exists just to loop over them as ConfigEntryBase.
            foreach (ConfigEntryBase img in new ConfigEntryBase[] { OrbBackFile, OrbLiquidFile, OrbGlassFile, OrbFrameFile })
                UseEditor(img, ImagePicker.Draw);
        }

        /// <summary>The current values as a spec.</summary>
        public BarSpec Resolve()
        {
            // Reads each entry's current value into a new BarSpec on every call. DivisionRule is
            // parsed from its text, Fx comes from ResolveEffects, Text comes from ResolveText with
            // the value color, and the icon shadow offset is rebuilt as a Vector2 from its two
            // entries.
            var spec = new BarSpec
            {
                Visible = Visible.Value,
                ShowValue = ShowValue.Value, ShowIcon = ShowIcon.Value,
                AutoHide = AutoHide.Value, AutoHideDelay = AutoHideDelay.Value, FadeTime = FadeTime.Value,
                ValueFormat = ValueFormat.Value, ScaleLengthWithMax = ScaleLengthWithMax.Value, ScaleFullAt = ScaleFullAt.Value,
                Gradient = Gradient.Value, TrailColor = TrailColor.Value,
                IconFile = IconFile.Value,
                Divisions = Divisions.Value, DivisionRule = DivisionRule.Parse(DivisionRuleText.Value),
                IconShadow = IconShadow.Value, IconShadowColor = IconShadowColor.Value,
                IconShadowOffset = new Vector2(IconShadowOffsetX.Value, IconShadowOffsetY.Value),
                IconOutlineWidth = IconOutlineWidth.Value, IconOutlineColor = IconOutlineColor.Value,
                IconGlow = IconGlow.Value, IconGlowColor = IconGlowColor.Value,
                IconGlowSize = IconGlowSize.Value, IconGlowIntensity = IconGlowIntensity.Value,
                DivisionColor = DivisionColor.Value, DivisionWidth = DivisionWidth.Value,
                Fx = ResolveEffects(),
                Anchor = Anchor.Value, X = X.Value, Y = Y.Value, Rotation = Rotation.Value,
                Orientation = Orientation.Value, Direction = Direction.Value,
                Length = Length.Value, Thickness = Thickness.Value,
                StartShape = StartShape.Value, StartSlant = StartSlant.Value,
                EndShape = EndShape.Value, EndSlant = EndSlant.Value,
                ValueFontSize = ValueFontSize.Value,
                Color = Color.Value, ColorEnd = ColorEnd.Value, Background = Background.Value,
                OutlineColor = OutlineColor.Value, OutlineThickness = OutlineThickness.Value,
                Text = ResolveText(ValueColor.Value),
                IconColor = IconColor.Value, IconSize = IconSize.Value,
                ValueAttach = ValueAttach.Value, ValueAlign = ValueAlign.Value, ValueX = ValueX.Value, ValueY = ValueY.Value,
                IconAttach = IconAttach.Value, IconX = IconX.Value, IconY = IconY.Value,
                Style = Style.Value, OrbSize = OrbSize.Value, OrbFillByArea = OrbFillByArea.Value,
                OrbBackFile = OrbBackFile.Value, OrbLiquidFile = OrbLiquidFile.Value, OrbTintLiquid = OrbTintLiquid.Value,
                OrbGlassFile = OrbGlassFile.Value, OrbFrameFile = OrbFrameFile.Value, OrbFrameScale = OrbFrameScale.Value
            };
            // An object initializer cannot refer to spec.Fx, so the two shine values are written
            // onto it afterwards. They replace whatever ResolveEffects put in those fields.
            spec.Fx.Shine = ShineEnabled.Value;
            spec.Fx.ShineStrength = ShineStrength.Value;
            return spec;
        }

        /// <summary>Puts the number just outside its attach point and aligns it away from the bar.</summary>
        public void ResetValuePlacement()
        {
            // gap is 30 % of the font size but never below 4. Font size 10 gives max(4, 3) = 4;
            // font size 20 gives 6.
            float gap = Mathf.Max(4f, ValueFontSize.Value * 0.3f);
            // Outward turns the attach side into a unit vector, so only one axis below gets a
            // non-zero offset. Center gives zero and leaves the number on its point.
            Vector2 dir = Outward(ValueAttach.Value);
            ValueX.Value = dir.x * gap;
            // The vertical offset adds half the font size to the gap. With font size 20 and attach
            // Top, ValueY = 1 × (6 + 10) = 16 and ValueX = 0; with attach Bottom, ValueY = -16;
            // with attach Right, ValueX = 6 and ValueY = 0.
            ValueY.Value = dir.y * (gap + ValueFontSize.Value * 0.5f);
            // Alignment points away from the bar: a number to the right starts at its point
            // (Left), one to the left ends there (Right), and Top, Bottom or Center centers it.
            // These writes go to the config entries themselves, replacing whatever the user had
            // set.
            ValueAlign.Value = dir.x > 0f ? TextAlign.Left : dir.x < 0f ? TextAlign.Right : TextAlign.Center;
        }

        /// <summary>Puts the icon just outside its attach point.</summary>
        public void ResetIconPlacement()
        {
            // The base gap is computed from ValueFontSize, as for the number, and half the icon
            // size is added. Font size 20 and icon size 24 give 6 + 12 = 18, so attach Left sets
            // IconX to -18 and IconY to 0.
            float gap = Mathf.Max(4f, ValueFontSize.Value * 0.3f) + IconSize.Value * 0.5f;
            Vector2 dir = Outward(IconAttach.Value);
            IconX.Value = dir.x * gap;
            // Unlike the number, no extra vertical term and no alignment are applied; Center
            // leaves both offsets at 0.
            IconY.Value = dir.y * gap;
        }

        /// <summary>Places the value and the icon at their defaults for the current style.</summary>
        public void ApplyStyleDefaults()
        {
            // Orb style centers the number on the orb and puts the icon above its center, whatever
            // the attach settings were before. The icon's rise is 27 % of OrbSize, rounded:
            // OrbSize 200 gives IconY 54, and positive Y is up.
            if (Style.Value == BarStyle.Orb)
            {
                ValueAttach.Value = BarPoint.Center;
                ValueAlign.Value = TextAlign.Center;
                ValueX.Value = 0f;
                ValueY.Value = 0f;
                IconAttach.Value = BarPoint.Center;
                IconX.Value = 0f;
                IconY.Value = Mathf.Round(OrbSize.Value * 0.27f);
                // The early return keeps the bar layout below from overwriting the orb placement.
                return;
            }
            // A throwaway spec is given only orientation, direction, font size and icon size.
            // PlaceBarContent then fills its placement fields, and the seven results are copied
            // into the entries below.
            var probe = new BarSpec
            {
                Orientation = Orientation.Value, Direction = Direction.Value,
                ValueFontSize = ValueFontSize.Value, IconSize = IconSize.Value
            };
            LayoutDefaults.PlaceBarContent(probe);
            ValueAttach.Value = probe.ValueAttach;
            ValueAlign.Value = probe.ValueAlign;
            ValueX.Value = probe.ValueX;
            ValueY.Value = probe.ValueY;
            IconAttach.Value = probe.IconAttach;
            IconX.Value = probe.IconX;
            IconY.Value = probe.IconY;
        }

        /// <summary>
        /// Maps a side of the bar to the screen direction that leads away from it. Center, and any
        /// value not listed, returns zero, which both Reset methods turn into zero offsets.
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

        /// <summary>Copies one bar's position, shape and value and icon placement onto another.</summary>
        public static void CopyGeometry(BarSpec from, BarSpec to)
        {
            // Writes onto to in place and leaves from unchanged; either being null throws on the
            // first member access. Colors, style, visibility, orb, effect and text settings are
            // not copied, so the target keeps its own look while taking the source's place and
            // shape. Only the two specs change, not any config entry.
            to.Anchor = from.Anchor; to.X = from.X; to.Y = from.Y; to.Rotation = from.Rotation;
            to.Orientation = from.Orientation; to.Direction = from.Direction;
            to.Length = from.Length; to.Thickness = from.Thickness;
            to.StartShape = from.StartShape; to.StartSlant = from.StartSlant;
            to.EndShape = from.EndShape; to.EndSlant = from.EndSlant;
            to.ValueFontSize = from.ValueFontSize;
            to.ValueAttach = from.ValueAttach; to.ValueAlign = from.ValueAlign; to.ValueX = from.ValueX; to.ValueY = from.ValueY;
            to.IconAttach = from.IconAttach; to.IconX = from.IconX; to.IconY = from.IconY; to.IconSize = from.IconSize;
        }
    }
}
