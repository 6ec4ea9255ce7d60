/*
 * Declares the settings for an experience bar, a level-up icon and a talent-point icon, passing
 * most defaults from the XpDefaults.Bar() result. The constructor works in a fixed order: it
 * assigns every readonly entry field, hands the two PNG file entries to
 * ImagePicker.DrawIconDropdown, pairs each entry with a display label through Present, and only
 * then registers the ShowWhen conditions. Each condition depends on other entries or on whether
 * SkillsReworked or TalentTree is installed. Callers read the settings later through ResolveBar,
 * which packs them into a BarSpec, and TalentLook, which packs them into an IconLook. The three
 * Reset methods write computed offsets back into the entries.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
  // The experience bar of SkillsReworked (its Level and the progress to the next one), laid out like
  // every other ValHUD bar: where it sits, which way it lies, its length and thickness, its gradient, its look and
  // its effects, its text (format, size and placement) and its icon, plus a second icon for unspent
  // TalentTree points. Every entry falls back to XpDefaults.
  internal class XpBarConfig: ElementConfig
  {
    /// <summary>
    /// Passed to the base constructor as the section these entries belong to.
    /// </summary>
    public const string SectionName = "10. XP Bar";

    public readonly ConfigEntry<bool> Visible;
    /// <summary>
    /// Not copied into BarSpec by ResolveBar, so whatever reads it must do so directly from this
    /// entry.
    /// </summary>
    public readonly ConfigEntry<bool> HideOriginal;
    public readonly ConfigEntry<bool> ShowText;
    public readonly ConfigEntry<bool> ShineEnabled;
    public readonly ConfigEntry<bool> IconShow;
    public readonly ConfigEntry<bool> IconShadow;
    public readonly ConfigEntry<bool> IconGlow;
    /// <summary>
    /// Together with IconShow, this gates whether IconFlash, IconPreview and IconFlashSpeed are
    /// offered at all (see the ShowWhen rules).
    /// </summary>
    public readonly ConfigEntry<bool> IconOnlyWithPoints;
    public readonly ConfigEntry<bool> IconFlash;
    /// <summary>
    /// Like IconOnlyWithPoints and IconFlash, it stays outside BarSpec and is read straight from
    /// the entry.
    /// </summary>
    public readonly ConfigEntry<bool> IconPreview;
    public readonly ConfigEntry<HudAnchor> Anchor;
    public readonly ConfigEntry<float> X;
    public readonly ConfigEntry<float> Y;
    public readonly ConfigEntry<float> Rotation;
    public readonly ConfigEntry<float> Length;
    public readonly ConfigEntry<float> Thickness;
    public readonly ConfigEntry<float> StartSlant;
    public readonly ConfigEntry<float> EndSlant;
    public readonly ConfigEntry<float> OutlineThickness;
    public readonly ConfigEntry<float> ShineStrength;
    public readonly ConfigEntry<float> TextFontSize;
    public readonly ConfigEntry<float> TextOffsetX;
    public readonly ConfigEntry<float> TextOffsetY;
    public readonly ConfigEntry<float> IconSize;
    public readonly ConfigEntry<float> IconOffsetX;
    public readonly ConfigEntry<float> IconOffsetY;
    public readonly ConfigEntry<float> IconOutlineWidth;
    public readonly ConfigEntry<float> IconShadowOffsetX;
    public readonly ConfigEntry<float> IconShadowOffsetY;
    public readonly ConfigEntry<float> IconGlowSize;
    public readonly ConfigEntry<float> IconGlowIntensity;
    public readonly ConfigEntry<float> IconFlashSpeed;
    public readonly ConfigEntry<BarOrientation> Orientation;
    public readonly ConfigEntry<FillDirection> Direction;
    public readonly ConfigEntry<BarEnd> StartShape;
    public readonly ConfigEntry<BarEnd> EndShape;
    public readonly ConfigEntry<GradientDirection> Gradient;
    public readonly ConfigEntry<BarPoint> TextAttach;
    public readonly ConfigEntry<BarPoint> IconAttach;
    public readonly ConfigEntry<Color> Color;
    public readonly ConfigEntry<Color> ColorEnd;
    public readonly ConfigEntry<Color> Background;
    public readonly ConfigEntry<Color> OutlineColor;
    public readonly ConfigEntry<Color> TrailColor;
    public readonly ConfigEntry<Color> TextColor;
    public readonly ConfigEntry<Color> IconColor;
    public readonly ConfigEntry<Color> IconOutlineColor;
    public readonly ConfigEntry<Color> IconShadowColor;
    public readonly ConfigEntry<Color> IconGlowColor;
    public readonly ConfigEntry<string> TextFormat;
    public readonly ConfigEntry<string> IconFile;
    public readonly ConfigEntry<TextAlign> TextAlignment;
    /// <summary>
    /// The Talent entries describe a second icon with its own file, size, color, outline and glow.
    /// It has no shadow: TalentLook always sets Shadow to false.
    /// </summary>
    public readonly ConfigEntry<bool> TalentShow;
    public readonly ConfigEntry<bool> TalentPreview;
    public readonly ConfigEntry<bool> TalentFlash;
    public readonly ConfigEntry<bool> TalentGlow;
    public readonly ConfigEntry<float> TalentSize;
    public readonly ConfigEntry<float> TalentOffsetX;
    public readonly ConfigEntry<float> TalentOffsetY;
    public readonly ConfigEntry<float> TalentOutlineWidth;
    public readonly ConfigEntry<float> TalentGlowSize;
    public readonly ConfigEntry<float> TalentGlowIntensity;
    public readonly ConfigEntry<float> TalentFlashSpeed;
    public readonly ConfigEntry<BarPoint> TalentAttach;
    public readonly ConfigEntry<Color> TalentColor;
    public readonly ConfigEntry<Color> TalentOutlineColor;
    public readonly ConfigEntry<Color> TalentGlowColor;
    public readonly ConfigEntry<string> TalentFile;

    /// <summary>
    /// Every readonly field must be assigned before Present and ShowWhen run below. Those calls
    /// read the field values, and an unassigned field would still be null there.
    /// </summary>
    public XpBarConfig(ConfigFile cfg): base(cfg, SectionName)
    {
      // D is read only during construction, as the source of defaults. Several entries use literal
      // defaults instead of D: Visible, HideOriginal, IconOnlyWithPoints, IconPreview, IconFlash,
      // IconFlashSpeed and most Talent entries.
      var D = XpDefaults.Bar();

      Visible = B("Visible", true, "Shows the experience bar of the mod SkillsReworked: your Level and your progress to the next one, with its text and its icon. Nothing is drawn if SkillsReworked is not installed.");
      HideOriginal = B("HideOriginal", true, "Hides SkillsReworked's own XP bar (the one it draws under the vanilla health bar), so only this one is shown. Turn it off to see both. Not saved in layouts.");

      // Anchor, X, Y and Rotation are the only entries passed a trailing true argument.
      Anchor = B<HudAnchor>("Anchor", D.Anchor, "The screen point the bar is positioned from: a corner, the middle of the top or bottom edge, or the Center. X and Y move the bar away from it, and its text and icon go with it. Picking the nearest corner or edge keeps the bar there on any screen size.", true);
      // X and Y share a range of -4000 to 4000. Text and icon offsets further down use -2000 to
      // 2000.
      X = F("X", D.X, -4000, 4000, "Horizontal distance from Bar: Anchor to the bar's start, the end where the fill begins (positive = right). Every distance is multiplied by General > Scale. With Bar: Fill Direction = Reversed, the start of a horizontal bar is its right end.", true);
      Y = F("Y", D.Y, -4000, 4000, "Vertical distance from Bar: Anchor to the bar's start (positive = up).", true);
      Rotation = F("Rotation", D.Rotation, -180, 180, "Turns the whole bar, with its text and icon, around its start, in degrees (positive = counter-clockwise).", true);

      Orientation = B<BarOrientation>("Orientation", D.Orientation, "Horizontal or Vertical. Together with Bar: Fill Direction it sets which way the bar fills.");
      Direction = B<FillDirection>("FillDirection", D.Direction, "Normal or Reversed: which end the bar fills from. Horizontal + Normal = left to right, Horizontal + Reversed = right to left, Vertical + Normal = bottom to top, Vertical + Reversed = top to bottom.");
      Length = F("Length", D.Length, 20, 2000, "Length of the bar along its fill direction.");
      Thickness = F("Thickness", D.Thickness, 2, 200, "How thick the bar is, across its fill direction.");
      StartShape = B<BarEnd>("StartShape", D.StartShape, "Shape of the end where the fill starts: Flat |, Forward /, Backward \\, Notch > (cut into the bar) or Point < (a tip sticking out). Bar: Start Slant sets how far the shape reaches into the bar.");
      StartSlant = F("StartSlant", D.StartSlant, 0, 300, "How far the start shape reaches into the bar. For Point and Notch, about half the Bar: Thickness looks balanced.");
      EndShape = B<BarEnd>("EndShape", D.EndShape, "Shape of the far end: Flat |, Forward /, Backward \\, Notch < (cut into the bar) or Point > (a tip sticking out). Bar: End Slant sets how far it reaches.");
      EndSlant = F("EndSlant", D.EndSlant, 0, 300, "How far the far-end shape reaches into the bar. For Point and Notch, about half the Bar: Thickness looks balanced.");

      Color = B("Color", D.Color, "Fill color. With a Bar: Gradient, the color the gradient starts from (Bar: End Color is where it ends).");
      ColorEnd = B("ColorEnd", D.ColorEnd, "Second fill color, only used when Bar: Gradient is not None.");
      Gradient = B<GradientDirection>("Gradient", D.Gradient, "How Bar: Color and Bar: End Color blend. None = solid Bar: Color. Horizontal = along the bar, from its start to its far end. Vertical = across the bar's thickness, from one edge to the other.");
      Background = B("BackgroundColor", D.Background, "Color of the empty part of the bar, behind the fill. Colors are RRGGBBAA: the last two digits are the opacity.");
      OutlineThickness = F("OutlineThickness", D.OutlineThickness, 0, 30, "A solid line around the whole bar, drawn outside its edge (0 = none). Bar: Outline Color sets its color.");
      OutlineColor = B("OutlineColor", D.OutlineColor, "Color of the outline (see Bar: Outline Width).");
      // ResolveBar copies this straight into BarSpec.TrailColor. The alpha-00 behavior described
      // here depends on whatever draws the bar.
      TrailColor = B("TrailColor", D.TrailColor, "When you lose XP (a Level up empties the bar, dying costs part of a Level) the part you lost stays visible in this color for a moment, then slides down to the new value. Alpha 00 turns it off.");

      // BindEffects receives D.Fx before Shine is bound. ResolveBar later takes the effects from
      // ResolveEffects and then overwrites Shine and ShineStrength with the two entries below, so
      // those two always come from this class.
      BindEffects(D.Fx, "Bar", "Text");
      ShineEnabled = B("ShineEnabled", D.Fx.Shine, "A glossy look on the fill: a light band across the top and a soft shade along the bottom, like glass.");
      ShineStrength = F("ShineStrength", D.Fx.ShineStrength, 0, 1, "How strong the shine is: 0 = none, 1 = strongest.");

      // The default comes from D.ShowValue, and ResolveBar maps this entry back to
      // BarSpec.ShowValue. The Value* names in D and BarSpec are the Text* entries here.
      ShowText = B("ShowText", D.ShowValue, "Shows the text: your Level, or whatever Text: Format says. It is anchored to the bar.");
      TextFormat = B("TextFormat", D.ValueFormat, "What the text says. {0} = your Level, {1} = the XP you have in this Level, {2} = the XP the next Level needs, {3} = the percent to the next Level. Examples: \"Level {0}\", \"Lv {0}  {3}%\", \"{1} / {2} XP\". Any other text is shown as written. A format that can't be used falls back to \"Level {0}\" (the log says so).");
      TextFontSize = F("TextFontSize", D.ValueFontSize, 6, 96, "Size of the text. The font is General > Numbers: Font.");
      // TextColor is bound on its own from D.Text.Color, not inside BindText. ResolveBar passes
      // its value into ResolveText to build BarSpec.Text.
      TextColor = B("TextColor", D.Text.Color, "Color of the text.");
      TextAttach = B("TextAttach", D.ValueAttach, "Which point of the bar the text is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = inside the bar, on top of the fill. Picking one puts the text just outside that side and sets Text: Align to match; Text: X and Text: Y then fine-tune it.");
      TextAlignment = B("TextAlign", D.ValueAlign, "Which part of the text sits on its point: Left = it starts there and grows to the right, Right = it ends there and grows to the left, Center = centered on it.");
      TextOffsetX = F("TextOffsetX", D.ValueX, -2000, 2000, "Moves the text sideways from its Text: Attach To point (positive = right). It turns with the bar's Rotation.");
      TextOffsetY = F("TextOffsetY", D.ValueY, -2000, 2000, "Moves the text up or down from its Text: Attach To point (positive = up). It turns with the bar's Rotation.");
      // The text outline and shadow entries listed in Present (TextOutlineWidth, TextShadow and
      // the rest) are not declared in this class. As inherited members, they are used next to the
      // ones declared here.
      BindText("the text", D.Text, "Text");

      IconShow = B("IconShow", D.ShowIcon, "Shows the icon. It is anchored to the bar.");
      // A literal default of true, so a new config shows the icon only while attribute points are
      // unspent.
      IconOnlyWithPoints = B("IconOnlyWithPoints", true, "The icon appears only while you have unspent attribute points (SkillsReworked), and hides again when you have none. Meant for a level-up arrow. Turn it off to show the icon all the time. If the points can't be read, the icon stays hidden.");
      IconPreview = B("IconPreview", false, "Preview for designing your HUD: shows the icon even when you have no unspent points, so you can adjust its color, size, glow and position from the settings window. Turn it off when you are done. Not saved in layouts.");
      IconFlash = B("IconFlash", true, "The icon pulses (fades in and out) while it is shown for unspent points.");
      // IconFlashSpeed and TalentFlashSpeed both default to 1.2 pulses per second, within a range
      // of 0.2 to 5.
      IconFlashSpeed = F("IconFlashSpeed", 1.2f, 0.2f, 5, "How fast the icon pulses, in pulses per second.");
      IconFile = B("IconFile", D.IconFile, "A PNG in plugins/ValHUD/icons. Pick one from the list; your own PNGs in the icons folder show up there too: white on transparent, then Icon: Color tints them. Empty or a missing file falls back to a small diamond (the log says so).");
      IconSize = F("IconSize", D.IconSize, 2, 200, "Size of the icon.");
      IconColor = B("IconColor", D.IconColor, "Color the icon is tinted with. White keeps a PNG's own colors.");
      IconAttach = B("IconAttach", D.IconAttach, "Which point of the bar the icon is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = inside the bar. Picking one puts the icon just outside that side; Icon: X and Icon: Y then fine-tune it.");
      IconOffsetX = F("IconOffsetX", D.IconX, -2000, 2000, "Moves the icon sideways from its Icon: Attach To point (positive = right).");
      IconOffsetY = F("IconOffsetY", D.IconY, -2000, 2000, "Moves the icon up or down from its Icon: Attach To point (positive = up).");

      IconOutlineWidth = F("IconOutlineWidth", D.IconOutlineWidth, 0, 10, "A solid line around the icon's own shape. 0 = none.");
      IconOutlineColor = B("IconOutlineColor", D.IconOutlineColor, "Color of the icon's outline.");
      IconShadow = B("IconShadow", D.IconShadow, "Drop shadow under the icon.");
      IconShadowColor = B("IconShadowColor", D.IconShadowColor, "Color of the icon's drop shadow.");
      IconShadowOffsetX = F("IconShadowOffsetX", D.IconShadowOffset.x, -20, 20, "How far the icon's shadow falls sideways (positive = right).");
      IconShadowOffsetY = F("IconShadowOffsetY", D.IconShadowOffset.y, -20, 20, "How far the icon's shadow falls up or down (negative = down).");
      IconGlow = B("IconGlow", D.IconGlow, "A soft glow around the icon's own shape.");
      IconGlowColor = B("IconGlowColor", D.IconGlowColor, "Color of the icon's glow; its alpha (the last two digits) is how strong it is.");
      IconGlowSize = F("IconGlowSize", D.IconGlowSize, 1, 40, "How far the icon's glow spreads.");
      IconGlowIntensity = F("IconGlowIntensity", D.IconGlowIntensity, 0, 3, "How the glow fades: 1 = soft; up to 3 = brighter; below 1 = fainter.");

      // Computes the default talent offset from the same values the Talent entries below start
      // with: BarPoint.Left matches the TalentAttach default and 20 matches the TalentSize
      // default. The icon and font values come from D. ResetTalentIconPlacement calls TalentOffset
      // with the same argument order, so on a fresh config both give the same offset. If the
      // literal defaults at TalentAttach or TalentSize change, change them here too.
      var talentOffset = XpDefaults.TalentOffset(BarPoint.Left, 20, D.IconAttach, D.IconSize, D.ShowIcon, D.ValueFontSize);
      TalentShow = B("TalentIconShow", true, "Shows a second icon, a tree, while you have unspent talent points of the mod TalentTree. It pulses until you spend them. It has no number: your points are shown in TalentTree's own windows. Nothing is shown if TalentTree is not installed.");
      TalentPreview = B("TalentIconPreview", false, "Preview for designing your HUD: shows the talent icon even when you have no unspent points, so you can adjust its color, size, glow and position from the settings window. Turn it off when you are done. Not saved in layouts.");
      TalentFlash = B("TalentIconFlash", true, "The talent icon pulses (fades in and out) while it is shown.");
      TalentFlashSpeed = F("TalentIconFlashSpeed", 1.2f, 0.2f, 5, "How fast the talent icon pulses, in pulses per second.");
      // Unlike IconFile, this default is a literal file name rather than a value from D.
      TalentFile = B("TalentIconFile", "tree.png", "A PNG in plugins/ValHUD/icons for the talent icon: white on transparent, then Talent Icon: Color tints it. Empty or a missing file falls back to a small diamond (the log says so).");
      TalentSize = F("TalentIconSize", 20, 2, 200, "Size of the talent icon.");
      // Literal tint. Only the glow color below also uses a literal Color; the outline color and
      // glow size and intensity share the level-up icon's defaults from D.
      TalentColor = B("TalentIconColor", new Color(0.55f, 0.90f, 0.45f, 1f), "Color the talent icon is tinted with. White keeps a PNG's own colors.");
      TalentAttach = B("TalentIconAttach", BarPoint.Left, "Which point of the bar the talent icon is placed from, as seen on screen: Left, Right, Top or Bottom = the middle of that side; Center = inside the bar. Picking one puts the icon just outside that side (past the level-up arrow when they share a side); Talent Icon: X and Y then fine-tune it.");
      // talentOffset is computed once, so it only affects the default. Later changes to
      // TalentAttach or TalentSize do not move the icon until ResetTalentIconPlacement runs.
      TalentOffsetX = F("TalentIconOffsetX", talentOffset.x, -2000, 2000, "Moves the talent icon sideways from its Talent Icon: Attach To point (positive = right).");
      TalentOffsetY = F("TalentIconOffsetY", talentOffset.y, -2000, 2000, "Moves the talent icon up or down from its Talent Icon: Attach To point (positive = up).");
      // Defaults to 0, so a new config draws no outline on the talent icon. The TalentOutlineWidth
      // > 0 rule also hides its color entry until a width is set.
      TalentOutlineWidth = F("TalentIconOutlineWidth", 0, 0, 10, "A solid line around the talent icon's own shape. 0 = none.");
      TalentOutlineColor = B("TalentIconOutlineColor", D.IconOutlineColor, "Color of the talent icon's outline.");
      TalentGlow = B("TalentIconGlow", true, "A soft glow around the talent icon's own shape.");
      TalentGlowColor = B("TalentIconGlowColor", new Color(0.5f, 0.9f, 0.4f, 0.7f), "Color of the talent icon's glow; its alpha (the last two digits) is how strong it is.");
      TalentGlowSize = F("TalentIconGlowSize", D.IconGlowSize, 1, 40, "How far the talent icon's glow spreads.");
      TalentGlowIntensity = F("TalentIconGlowIntensity", D.IconGlowIntensity, 0, 3, "How the glow fades: 1 = soft; up to 3 = brighter; below 1 = fainter.");

      // Both file entries get the same dropdown editor, so the talent icon can be picked from the
      // same icons folder list as the level-up icon.
      UseEditor(IconFile, ImagePicker.DrawIconDropdown);
      UseEditor(TalentFile, ImagePicker.DrawIconDropdown);

      // Pairs each entry with the label the descriptions refer to, such as "Bar: Outline Width"
      // for OutlineThickness. Renaming a label here leaves the descriptions above pointing at the
      // old name. The shadow, glow and text-effect entries in this list are inherited members.
      Present(
        (Visible, "Visible"),
        (HideOriginal, "Hide SkillsReworked's Own Bar"),
        (Anchor, "Bar: Anchor"),
        (X, "Bar: X"),
        (Y, "Bar: Y"),
        (Rotation, "Bar: Rotation"),
        (Orientation, "Bar: Orientation"),
        (Direction, "Bar: Fill Direction"),
        (Length, "Bar: Length"),
        (Thickness, "Bar: Thickness"),
        (StartShape, "Bar: Start Shape"),
        (StartSlant, "Bar: Start Slant"),
        (EndShape, "Bar: End Shape"),
        (EndSlant, "Bar: End Slant"),
        (Color, "Bar: Color"),
        (ColorEnd, "Bar: End Color"),
        (Gradient, "Bar: Gradient"),
        (Background, "Bar: Background Color"),
        (OutlineThickness, "Bar: Outline Width"),
        (OutlineColor, "Bar: Outline Color"),
        (TrailColor, "Bar: Trail Color"),
        (ShineEnabled, "Bar: Shine"),
        (ShineStrength, "Bar: Shine Strength"),
        (ShadowEnabled, "Bar: Shadow"),
        (ShadowColor, "Bar: Shadow Color"),
        (ShadowOffsetX, "Bar: Shadow Offset X"),
        (ShadowOffsetY, "Bar: Shadow Offset Y"),
        (GlowEnabled, "Bar: Glow"),
        (GlowColor, "Bar: Glow Color"),
        (GlowSize, "Bar: Glow Size"),
        (GlowIntensity, "Bar: Glow Intensity"),
        (ShowText, "Text: Show"),
        (TextFormat, "Text: Format"),
        (TextFontSize, "Text: Size"),
        (TextColor, "Text: Color"),
        (TextAttach, "Text: Attach To"),
        (TextAlignment, "Text: Align"),
        (TextOffsetX, "Text: X"),
        (TextOffsetY, "Text: Y"),
        (TextOutlineWidth, "Text: Outline Width"),
        (TextOutlineColor, "Text: Outline Color"),
        (TextShadow, "Text: Shadow"),
        (TextShadowColor, "Text: Shadow Color"),
        (TextShadowOffset, "Text: Shadow Offset"),
        (TextShadowSoftness, "Text: Shadow Softness"),
        (IconShow, "Icon: Show"),
        (IconOnlyWithPoints, "Icon: Only With Unspent Points"),
        (IconPreview, "Icon: Preview (Always Show)"),
        (IconFlash, "Icon: Flash"),
        (IconFlashSpeed, "Icon: Flash Speed"),
        (IconFile, "Icon: File"),
        (IconSize, "Icon: Size"),
        (IconColor, "Icon: Color"),
        (IconAttach, "Icon: Attach To"),
        (IconOffsetX, "Icon: X"),
        (IconOffsetY, "Icon: Y"),
        (IconOutlineWidth, "Icon: Outline Width"),
        (IconOutlineColor, "Icon: Outline Color"),
        (IconShadow, "Icon: Shadow"),
        (IconShadowColor, "Icon: Shadow Color"),
        (IconShadowOffsetX, "Icon: Shadow Offset X"),
        (IconShadowOffsetY, "Icon: Shadow Offset Y"),
        (IconGlow, "Icon: Glow"),
        (IconGlowColor, "Icon: Glow Color"),
        (IconGlowSize, "Icon: Glow Size"),
        (IconGlowIntensity, "Icon: Glow Intensity"),
        (TalentShow, "Talent Icon: Show"),
        (TalentPreview, "Talent Icon: Preview (Always Show)"),
        (TalentFlash, "Talent Icon: Flash"),
        (TalentFlashSpeed, "Talent Icon: Flash Speed"),
        (TalentFile, "Talent Icon: File"),
        (TalentSize, "Talent Icon: Size"),
        (TalentColor, "Talent Icon: Color"),
        (TalentAttach, "Talent Icon: Attach To"),
        (TalentOffsetX, "Talent Icon: X"),
        (TalentOffsetY, "Talent Icon: Y"),
        (TalentOutlineWidth, "Talent Icon: Outline Width"),
        (TalentOutlineColor, "Talent Icon: Outline Color"),
        (TalentGlow, "Talent Icon: Glow"),
        (TalentGlowColor, "Talent Icon: Glow Color"),
        (TalentGlowSize, "Talent Icon: Glow Size"),
        (TalentGlowIntensity, "Talent Icon: Glow Intensity"));

      // Each condition is a lambda, so it reads SkillsReworkedXp.Installed or the entry values
      // when it is evaluated, not while this constructor runs. AllBut() takes no argument here and
      // AllBut(Visible) on the next line, so Visible is left out of only the second rule.
      ShowWhen(() => SkillsReworkedXp.Installed, AllBut());
      ShowWhen(() => Visible.Value, AllBut(Visible));
      // ColorEnd is only offered while a gradient is chosen, matching its description that None
      // ignores it.
      ShowWhen(() => Gradient.Value != GradientDirection.None, ColorEnd);
      // StartSlant and EndSlant have no effect on a Flat end, so each is tied to its own shape
      // entry.
      ShowWhen(() => StartShape.Value != BarEnd.Flat, StartSlant);
      ShowWhen(() => EndShape.Value != BarEnd.Flat, EndSlant);
      ShowWhen(() => OutlineThickness.Value > 0, OutlineColor);
      ShowWhen(() => ShineEnabled.Value, ShineStrength);
      ShowEffectRules();
      // The bar glow entries get an explicit rule after ShowEffectRules. The bar shadow entries
      // only get what ShowEffectRules provides.
      ShowWhen(() => GlowEnabled.Value, GlowColor, GlowSize, GlowIntensity);

      // Every text entry, inherited ones included, is tied to ShowText. ShowTextRules can then add
      // finer conditions on top.
      ShowWhen(() => ShowText.Value, TextFormat, TextFontSize, TextColor, TextAttach, TextAlignment, TextOffsetX, TextOffsetY, TextOutlineWidth, TextOutlineColor, TextShadow, TextShadowColor, TextShadowOffset, TextShadowSoftness);
      ShowTextRules();
      ShowWhen(() => IconShow.Value, IconOnlyWithPoints, IconFile, IconSize, IconColor, IconAttach, IconOffsetX, IconOffsetY, IconOutlineWidth, IconOutlineColor, IconShadow, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY, IconGlow, IconGlowColor, IconGlowSize, IconGlowIntensity);
      // Flash and preview only matter while the icon waits for unspent points, so both depend on
      // IconOnlyWithPoints as well as IconShow.
      ShowWhen(() => IconShow.Value && IconOnlyWithPoints.Value, IconFlash, IconPreview);
      ShowWhen(() => IconShow.Value && IconOnlyWithPoints.Value && IconFlash.Value, IconFlashSpeed);
      // These shadow and glow entries are also listed under IconShow above. These two rules add
      // the shadow or glow switch as a further condition.
      ShowWhen(() => IconShadow.Value, IconShadowColor, IconShadowOffsetX, IconShadowOffsetY);
      ShowWhen(() => IconGlow.Value, IconGlowColor, IconGlowSize, IconGlowIntensity);

      ShowWhen(() => TalentTreePoints.Installed, TalentShow, TalentPreview, TalentFlash, TalentFlashSpeed, TalentFile, TalentSize, TalentColor, TalentAttach, TalentOffsetX, TalentOffsetY, TalentOutlineWidth, TalentOutlineColor, TalentGlow, TalentGlowColor, TalentGlowSize, TalentGlowIntensity);
      // TalentFlashSpeed is left out here because the next rule already requires TalentShow
      // together with TalentFlash.
      ShowWhen(() => TalentShow.Value, TalentPreview, TalentFlash, TalentFile, TalentSize, TalentColor, TalentAttach, TalentOffsetX, TalentOffsetY, TalentOutlineWidth, TalentOutlineColor, TalentGlow, TalentGlowColor, TalentGlowSize, TalentGlowIntensity);
      ShowWhen(() => TalentShow.Value && TalentFlash.Value, TalentFlashSpeed);
      ShowWhen(() => TalentOutlineWidth.Value > 0, TalentOutlineColor);
      ShowWhen(() => TalentGlow.Value, TalentGlowColor, TalentGlowSize, TalentGlowIntensity);
    }

    /// <summary>
    /// An expression-bodied property, so each read builds a new IconLook from the entries' current
    /// values. The talent flash, preview, attach and offset entries are not part of it.
    /// </summary>
    public IconLook TalentLook => new IconLook
    {
      Show = TalentShow.Value,
      File = TalentFile.Value,
      Size = TalentSize.Value,
      Color = TalentColor.Value,
      Shadow = false,
      OutlineWidth = TalentOutlineWidth.Value,
      OutlineColor = TalentOutlineColor.Value,
      Glow = TalentGlow.Value,
      GlowColor = TalentGlowColor.Value,
      GlowSize = TalentGlowSize.Value,
      GlowIntensity = TalentGlowIntensity.Value
    };

    /// <summary>
    /// Takes a snapshot of the entries at call time. Later changes to the entries are not reflected
    /// in a BarSpec already returned. Divisions and AutoHide are always false for this bar.
    /// HideOriginal, the points, flash and preview entries, and every Talent entry are not copied
    /// into the BarSpec.
    /// </summary>
    public BarSpec ResolveBar()
    {
      // ResolveEffects supplies the shared effect settings bound by BindEffects. The two
      // assignments below must follow it, because they replace the shine values with the ones this
      // class binds itself.
      var fx = ResolveEffects();
      fx.Shine = ShineEnabled.Value;
      fx.ShineStrength = ShineStrength.Value;
      return new BarSpec
      {
        Visible = Visible.Value,
        Anchor = Anchor.Value, X = X.Value, Y = Y.Value, Rotation = Rotation.Value,
        Orientation = Orientation.Value, Direction = Direction.Value, Length = Length.Value, Thickness = Thickness.Value,
        StartShape = StartShape.Value, StartSlant = StartSlant.Value, EndShape = EndShape.Value, EndSlant = EndSlant.Value,
        Color = Color.Value, ColorEnd = ColorEnd.Value, Gradient = Gradient.Value, Background = Background.Value,
        OutlineThickness = OutlineThickness.Value, OutlineColor = OutlineColor.Value, TrailColor = TrailColor.Value,
        Divisions = false, AutoHide = false,
        ShowValue = ShowText.Value, ValueFormat = TextFormat.Value, ValueFontSize = TextFontSize.Value,
        ValueAttach = TextAttach.Value, ValueAlign = TextAlignment.Value, ValueX = TextOffsetX.Value, ValueY = TextOffsetY.Value,
        Text = ResolveText(TextColor.Value),
        ShowIcon = IconShow.Value, IconFile = IconFile.Value, IconSize = IconSize.Value, IconColor = IconColor.Value,
        IconAttach = IconAttach.Value, IconX = IconOffsetX.Value, IconY = IconOffsetY.Value,
        IconOutlineWidth = IconOutlineWidth.Value, IconOutlineColor = IconOutlineColor.Value,
        IconShadow = IconShadow.Value, IconShadowColor = IconShadowColor.Value,
        IconShadowOffset = new Vector2(IconShadowOffsetX.Value, IconShadowOffsetY.Value),
        IconGlow = IconGlow.Value, IconGlowColor = IconGlowColor.Value, IconGlowSize = IconGlowSize.Value, IconGlowIntensity = IconGlowIntensity.Value,
        Fx = fx,
      };
    }

    // Puts the text just outside its Attach To side and aligns it away from the bar.
    public void ResetTextPlacement()
    {
      // The gap from the side is 30% of the font size, with a minimum of 4. A size-10 font gives
      // 3, which becomes 4; a size-20 font gives 6.
      float step = Mathf.Max(4f, TextFontSize.Value * 0.3f);
      // The returned vector's signs pick the axis and direction of the move. A zero component
      // leaves that offset at 0.
      var dir = XpDefaults.Outward(TextAttach.Value);
      TextOffsetX.Value = dir.x * step;
      // The vertical offset also adds half the font size to clear the text's own height. At font
      // size 20 with dir.y = 1, Y becomes 6 + 10 = 16, while a horizontal move would be just 6.
      TextOffsetY.Value = dir.y * (step + TextFontSize.Value * 0.5f);
      // A positive dir.x starts the text at its point so it grows away to the right. A negative
      // dir.x ends it there so it grows to the left. Zero centers it, which also covers Top,
      // Bottom and any dir with no horizontal part.
      TextAlignment.Value = dir.x > 0 ? TextAlign.Left : dir.x < 0 ? TextAlign.Right : TextAlign.Center;
    }

    // X and Y are the icon's offset from its Attach To point, so the default puts it half an icon
    // past the side, plus the same gap the text uses.
    public void ResetIconPlacement()
    {
      // Uses the same gap formula as ResetTextPlacement, so text and icon keep the same distance
      // from the bar for a given font size.
      float gap = Mathf.Max(4f, TextFontSize.Value * 0.3f);
      // Adds half the icon size, because the offset places the icon's center. At font size 20 and
      // icon size 24, step is 6 + 12 = 18.
      float step = gap + IconSize.Value * 0.5f;
      var dir = XpDefaults.Outward(IconAttach.Value);
      // Unlike the text, both axes use the same step. There is no extra height term, since the
      // icon's half size is already included.
      IconOffsetX.Value = dir.x * step;
      IconOffsetY.Value = dir.y * step;
    }

    // Out past the level-up arrow: X and Y are the gap from the icon's Attach To point (TalentOffset).
    public void ResetTalentIconPlacement()
    {
      // Uses the current entry values in the same argument order as the default computed in the
      // constructor. When the level-up icon shares the talent icon's side, the result depends on
      // IconAttach, IconSize and IconShow.
      var offset = XpDefaults.TalentOffset(TalentAttach.Value, TalentSize.Value, IconAttach.Value, IconSize.Value, IconShow.Value, TextFontSize.Value);
      TalentOffsetX.Value = offset.x;
      TalentOffsetY.Value = offset.y;
    }
  }
}
