using System;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD;

// One slot seen from the settings files: its options, what each one means, and how to turn them back
// into a SlotSpec. Guardian powers and food slots share it; the few things only one of them has
// (the power's name, custom icons, the edible cue) are told apart by the flags.
internal class SlotConfig : ElementConfig
{
    private readonly bool _guardian; // the Forsaken power slot, as opposed to a food slot
    public readonly ConfigEntry<bool> Visible; // "Visible: false" hides the slot
    public readonly ConfigEntry<bool> ShowBackground; // the fill and the border: off leaves only the icon and its texts
    public readonly ConfigEntry<GlowAround> GlowAround; // Slot = a halo around the shape; Icon = around the icon's drawn parts
    public readonly ConfigEntry<bool> ShowName; // guardian only, null on food slots
    public readonly ConfigEntry<bool> GlowWhenReady; // guardian only: the glow shows only while the power can be used
    public readonly ConfigEntry<bool> ReadyGlowPulse; // guardian only: Slot: Glow When Ready fades its glow in and back out, slowly
    public readonly ConfigEntry<bool> CustomIcons; // guardian only: read plugins/ValHUD/icons/powers/<power>.png when it exists
    public readonly ConfigEntry<bool> ShowWhenEmpty; // food slots only, null on the power slot
    public readonly ConfigEntry<bool> ApplyStyleToOtherFoods; // food slots only: a button that copies this slot's look
    public readonly ConfigEntry<Color> EmptyMarkerColor; // the ring around a slot with nothing in it (alpha 00 hides it)
    public readonly ConfigEntry<EdibleStyle> EdibleStyle; // food slots only: how the icon says the food can be eaten again, null on the power slot
    public readonly ConfigEntry<BlinkSpeed> BlinkSpeed; // food slots only: how fast the icon pulses when EdibleStyle is Blink
    /// <summary>
    /// Food slots only, null on the power slot; kept between 0 and 1.
    /// </summary>
    public readonly ConfigEntry<float> EdibleOpacity;
    public readonly ConfigEntry<HudAnchor> Anchor; // X and Y below are measured from here
    /// <summary>
    /// Kept between -4000 and 4000, before General &gt; Scale multiplies them.
    /// </summary>
    public readonly ConfigEntry<float> X, Y;
    public readonly ConfigEntry<float> Rotation; // degrees: the whole slot turns around its center, icon and texts with it
    public readonly ConfigEntry<float> Size;
    public readonly ConfigEntry<float> BorderWidth;
    public readonly ConfigEntry<float> IconSize, IconX, IconY;
    public readonly ConfigEntry<float> LabelFontSize, LabelX, LabelY;
    public readonly ConfigEntry<float> NameFontSize, NameX, NameY; // guardian only, null on food slots
    public readonly ConfigEntry<SlotShape> Shape;
    public readonly ConfigEntry<GradientDirection> Gradient;
    public readonly ConfigEntry<Color> Color, ColorEnd, BorderColor, TextColor;

    /// <summary>
    /// d supplies every default. Entries for the other slot kind are never bound and stay null.
    /// Anything reading ShowName, CustomIcons, GlowWhenReady, ReadyGlowPulse, the Name entries,
    /// EdibleStyle, BlinkSpeed, EdibleOpacity, ShowWhenEmpty or ApplyStyleToOtherFoods must check
    /// for null first.
    /// </summary>
    public SlotConfig(ConfigFile cfg, string section, SlotSpec d, bool isGuardian)
        : base(cfg, section)
    {
        _guardian = isGuardian;
        var noun = isGuardian ? "power" : "food";
        var timerWord = isGuardian ? "cooldown" : "timer"; // what the descriptions call the counter
        var timer = isGuardian ? "Cooldown" : "Timer";    // and its label in the settings window
        var text = isGuardian ? "Text" : "Timer";         // what the counter as a whole is called, for its own settings
        Visible = B("Visible", true, "Shows this " + noun + " slot.");
        Anchor = B("Anchor", d.Anchor,
            "The screen point this slot is positioned from: a corner, the middle of the top or bottom edge, or the Center." +
            " X and Y move the slot's center away from it. Example: BottomCenter with X = -170 and Y = 220 = left of the middle, 220 above the bottom edge.", layout: true);
        X = F("X", d.X, -4000f, 4000f, "Horizontal distance from Anchor to the slot's center (positive = right). Every distance is multiplied by General > Scale.", layout: true);
        Y = F("Y", d.Y, -4000f, 4000f, "Vertical distance from Anchor to the slot's center (positive = up).", layout: true);
        Rotation = F("Rotation", d.Rotation, -180f, 180f,
            "Turns the whole slot, with its icon and texts, around its center, in degrees (positive = counter-clockwise).", layout: true);
        Size = F("Size", d.Size, 16f, 600f,
            "Width and height of the slot. The icon and texts have their own sizes and positions, measured from the slot's center.");
        Shape = B("Shape", d.Shape, "Diamond, Square or Circle.");
        ShowBackground = B("ShowBackground", d.ShowBackground,
            "Draws the slot's fill and border. Off = only the icon and its texts float on screen; Slot: Glow Around = Icon then makes the glow hug the icon.");
        Color = B("Color", d.Color,
            "Fill color. With a Slot: Gradient, the color the gradient starts from (Slot: End Color is where it ends).");
        ColorEnd = B("ColorEnd", d.ColorEnd, "Second fill color, only used when Slot: Gradient is not None.");
        Gradient = B("Gradient", d.Gradient,
            "How Slot: Color and Slot: End Color blend. None = solid Slot: Color. Horizontal = Slot: Color on the left," +
            " Slot: End Color on the right. Vertical = Slot: Color at the top, Slot: End Color at the bottom" +
            " (both turn with Rotation).");
        BorderWidth = F("BorderWidth", d.BorderWidth, 0f, 30f,
            "Thickness of the border, drawn inside the slot's edge (0 = none). The fill shrinks to fit inside it," +
            " so a see-through fill is never tinted by the border.");
        BorderColor = B("BorderColor", d.BorderColor, "Color of the border (see Slot: Border Width).");
        IconSize = F("IconSize", d.IconSize, 2f, 400f, "Size of the " + noun + " icon. About 35 to 45 % of Slot: Size fits most shapes.");
        IconX = F("IconX", d.IconX, -1000f, 1000f, "Moves the icon sideways from the slot's center (positive = right).");
        IconY = F("IconY", d.IconY, -1000f, 1000f, "Moves the icon up or down from the slot's center (positive = up).");
        if (isGuardian)
            CustomIcons = B("CustomIcons", d.CustomIcons,
                "Uses your own picture for a Forsaken power when plugins/ValHUD/icons/powers/<power>.png exists," +
                " e.g. GP_Eikthyr.png or GP_TheElder.png. The file names are the same in every game language; the first time you select a" +
                " power, the log says which name it looks for. The same picture is used for the power's icon in the game's status" +
                " list (where Rested, Wet... are) while the power is active.");
        // The text color is bound here rather than by BindText; Resolve hands it to ResolveText.
        TextColor = B("TextColor", d.Text.Color, "Color of this slot's texts (the " + timerWord +
            (isGuardian ? " and the name)." : ")."));
        LabelFontSize = F("LabelFontSize", d.LabelFontSize, 4f, 120f, "Size of the " + timerWord + ". The font is General > Numbers: Font.");
        LabelX = F("LabelX", d.LabelX, -1000f, 1000f, "Moves the " + timerWord + " sideways from the slot's center (positive = right).");
        LabelY = F("LabelY", d.LabelY, -1000f, 1000f, "Moves the " + timerWord + " up or down from the slot's center (positive = up).");
        if (isGuardian)
        {
            ShowName = B("ShowName", d.ShowName, "Shows the power's name, in the game's language.");
            NameFontSize = F("NameFontSize", d.NameFontSize, 4f, 120f, "Size of the power's name. The font is General > Names: Font.");
            NameX = F("NameX", d.NameX, -1000f, 1000f, "Moves the name sideways from the slot's center (positive = right).");
            NameY = F("NameY", d.NameY, -1000f, 1000f, "Moves the name up or down from the slot's center (positive = up).");
        }
        // BindText and BindEffects must run before Present below, which lists the text, shadow and
        // glow entries these calls create.
        BindText(isGuardian ? "the cooldown and name" : "the timer", d.Text, text);
        BindEffects(d.Fx, "Slot", text);
        GlowAround = B("GlowAround", d.GlowAround,
            "What the glow follows: Slot = a halo around the slot's shape; Icon = a glow around the icon's own drawing" +
            " (any PNG or game icon). Icon looks best with Slot: Show Background off.");

        if (isGuardian)
        {
            GlowWhenReady = B("GlowWhenReady", d.GlowWhenReady,
                "Shows the glow only while the power can be used, as a \"ready\" signal. Slot: Glow shows it all" +
                " the time and wins over this. If the selected boss has Use Own Glow on (sections 05.a to 05.g), that boss's glow color and size are used.");
            ReadyGlowPulse = B("ReadyGlowPulse", d.ReadyGlowPulse,
                "Slot: Glow When Ready only: the ready glow pulses slowly (about every 2 seconds) instead of staying still.");
        }
        EmptyMarkerColor = B("EmptyMarkerColor", d.EmptyMarkerColor,
            "Color of the thin ring drawn when the slot has no " + noun + ". Alpha 00 hides the ring.");

        if (!isGuardian)
        {
            EdibleStyle = B("EdibleStyle", d.EdibleStyle,
                "How the food icon shows that you can eat that food again (the game allows it when less than half its time is left)." +
                " Dim = the icon drops to Icon: Dim Opacity. Blink = the icon pulses, with the cycle time set by Icon: Blink Speed." +
                " None = the icon never changes.");
            BlinkSpeed = B("BlinkSpeed", d.BlinkSpeed,
                "Icon: When Edible = Blink only: time of one blink cycle. Vanilla = same as the vanilla HUD (about 1.3 seconds)," +
                " TwiceVanilla = twice as slow (about 2.5 seconds), ThreeTimesVanilla = three times as slow (about 3.8 seconds).");
            EdibleOpacity = F("EdibleOpacity", d.EdibleOpacity, 0f, 1f, "Icon: When Edible = Dim only: opacity of the icon once the food can be eaten again. 1 = no change, 0.5 = half see-through, 0 = invisible.");
            ShowWhenEmpty = B("ShowWhenEmpty", d.ShowWhenEmpty, "Draws this slot even when it has no food, with the empty ring. Off = the slot only appears while it holds a food.");
            // The default is always false, whatever the spec holds, so the button starts switched
            // off.
            ApplyStyleToOtherFoods = B("ApplyStyleToOtherFoods", false, "Button: switch it on to copy this slot's whole look (shape, size, colors, icon, texts and effects) to the other food slots. Visible, Anchor, X and Y are not copied, so every slot keeps its place. It switches itself back off.");
        }

        // Shown in this order in the mod's settings window.
        Present(
            (Visible, "Visible"),
            (ShowWhenEmpty, "Show When Empty"),
            (Anchor, "Anchor"),
            (X, "X"),
            (Y, "Y"),
            (Rotation, "Rotation"),
            (ApplyStyleToOtherFoods, "Copy Style To Other Foods"),
            (Shape, "Slot: Shape"),
            (Size, "Slot: Size"),
            (ShowBackground, "Slot: Show Background"),
            (Color, "Slot: Color"),
            (ColorEnd, "Slot: End Color"),
            (Gradient, "Slot: Gradient"),
            (BorderWidth, "Slot: Border Width"),
            (BorderColor, "Slot: Border Color"),
            (EmptyMarkerColor, "Slot: Empty Ring Color"),
            (ShadowEnabled, "Slot: Shadow"),
            (ShadowColor, "Slot: Shadow Color"),
            (ShadowOffsetX, "Slot: Shadow Offset X"),
            (ShadowOffsetY, "Slot: Shadow Offset Y"),
            (GlowEnabled, "Slot: Glow"),
            (GlowColor, "Slot: Glow Color"),
            (GlowSize, "Slot: Glow Size"),
            (GlowIntensity, "Slot: Glow Intensity"),
            (GlowAround, "Slot: Glow Around"),
            (GlowWhenReady, "Slot: Glow When Ready"),
            (ReadyGlowPulse, "Slot: Ready Glow Pulse"),
            (LabelFontSize, timer + ": Font Size"),
            (LabelX, timer + ": X"),
            (LabelY, timer + ": Y"),
            (ShowName, "Name: Show"),
            (NameFontSize, "Name: Font Size"),
            (NameX, "Name: X"),
            (NameY, "Name: Y"),
            (TextColor, text + ": Color"),
            (TextOutlineWidth, text + ": Outline Width"),
            (TextOutlineColor, text + ": Outline Color"),
            (TextShadow, text + ": Shadow"),
            (TextShadowColor, text + ": Shadow Color"),
            (TextShadowOffset, text + ": Shadow Offset"),
            (TextShadowSoftness, text + ": Shadow Softness"),
            (IconSize, "Icon: Size"),
            (IconX, "Icon: X"),
            (IconY, "Icon: Y"),
            (CustomIcons, "Icon: Custom Power Icons"),
            (EdibleStyle, "Icon: When Edible"),
            (BlinkSpeed, "Icon: Blink Speed"),
            (EdibleOpacity, "Icon: Dim Opacity"));

        // Everything else is hidden while the slot is hidden.
        ShowWhen(() => Visible.Value, AllBut(Visible));

        // The fill and border settings only matter while the background is drawn.
        ShowWhen(() => ShowBackground.Value, Color, ColorEnd, Gradient, BorderWidth, BorderColor);

        // The end color only matters with a gradient.
        ShowWhen(() => Gradient.Value != GradientDirection.None, ColorEnd);

        ShowEffectRules();

        // The glow settings only matter while some glow can show.
        Func<bool> glowsNow = () => GlowEnabled.Value || GlowWhenReady != null && GlowWhenReady.Value;
        ShowWhen(glowsNow, GlowColor, GlowSize, GlowIntensity, GlowAround);

        // Only the power slot has a ready glow, so food slots get no pulse rule.
        if (GlowWhenReady != null)
            ShowWhen(() => GlowWhenReady.Value, ReadyGlowPulse);

        if (ShowName != null)
            ShowWhen(() => ShowName.Value, NameFontSize, NameX, NameY);

        ShowTextRules();

        if (EdibleStyle != null)
        {
            // With EdibleStyle None, both Blink Speed and Dim Opacity stay hidden.
            ShowWhen(() => EdibleStyle.Value == ValHUD.EdibleStyle.Blink, BlinkSpeed);
            ShowWhen(() => EdibleStyle.Value == ValHUD.EdibleStyle.Dim, EdibleOpacity);
        }
    }

    /// <summary>
    /// Builds a new SlotSpec from the current values. Entries this slot kind lacks get fixed
    /// fallbacks. The power slot resolves as Dim, opacity 1, Vanilla blink and shown when empty. A
    /// food slot resolves with no name, no ready glow, pulse on and custom icons on.
    /// </summary>
    public SlotSpec Resolve()
    {
        var spec = new SlotSpec
        {
            Visible = Visible.Value,
            ShowName = ShowName != null && ShowName.Value,
            Gradient = Gradient.Value,
            EmptyMarkerColor = EmptyMarkerColor.Value,
            EdibleStyle = EdibleStyle == null ? ValHUD.EdibleStyle.Dim : EdibleStyle.Value,
            EdibleOpacity = EdibleOpacity == null ? 1f : EdibleOpacity.Value,
            BlinkSpeed = BlinkSpeed == null ? ValHUD.BlinkSpeed.Vanilla : BlinkSpeed.Value,
            ShowWhenEmpty = ShowWhenEmpty == null || ShowWhenEmpty.Value,
            GlowWhenReady = GlowWhenReady != null && GlowWhenReady.Value,
            ReadyGlowPulse = ReadyGlowPulse == null || ReadyGlowPulse.Value,
            CustomIcons = CustomIcons == null || CustomIcons.Value,
            ShowBackground = ShowBackground.Value,
            GlowAround = GlowAround.Value,
        };

        spec.Fx = ResolveEffects();
        // Whatever the effect settings say, a slot never shines.
        spec.Fx.Shine = false;

        spec.Anchor = Anchor.Value;
        spec.X = X.Value;
        spec.Y = Y.Value;
        spec.Size = Size.Value;
        spec.Shape = Shape.Value;
        spec.Rotation = Rotation.Value;
        spec.Color = Color.Value;
        spec.ColorEnd = ColorEnd.Value;
        spec.BorderColor = BorderColor.Value;
        spec.BorderWidth = BorderWidth.Value;
        spec.Text = ResolveText(TextColor.Value);
        spec.IconSize = IconSize.Value;
        spec.IconX = IconX.Value;
        spec.IconY = IconY.Value;
        spec.LabelFontSize = LabelFontSize.Value;
        spec.LabelX = LabelX.Value;
        spec.LabelY = LabelY.Value;
        // On food slots the name entries are null, so the spec keeps its own values for them.
        if (_guardian)
        {
            spec.NameFontSize = NameFontSize.Value;
            spec.NameX = NameX.Value;
            spec.NameY = NameY.Value;
        }
        return spec;
    }

    // The "Copy Style To Other Foods" button. Every setting of this slot is written over the setting with
    // the same key in the other slot, except Visible, Anchor, X, Y and the button itself, so every slot
    // keeps its place.
    public void CopyStyleTo(SlotConfig other)
    {
        // These are compared with config keys through nameof. Each field here must keep the same
        // name as the key it was bound with, or it is copied after all. The button is skipped so
        // the copy does not switch on the other slot's button.
        var skip = new System.Collections.Generic.HashSet<string> { nameof(Visible), nameof(Anchor), nameof(X), nameof(Y), nameof(ApplyStyleToOtherFoods) };
        foreach (var own in All)
        {
            var key = own.Definition.Key;
            if (skip.Contains(key))
                continue;
            // A key the other slot lacks is passed over. Food slots are all built with the same
            // flag, so they share one key set and nothing is lost between them.
            foreach (var copy in other.All)
                if (copy.Definition.Key == key)
                {
                    // Assigning BoxedValue sets the entry's Value, so the other slot sees an
                    // ordinary setting change, as if the user had made it.
                    copy.BoxedValue = own.BoxedValue;
                    break;
                }
        }
    }
}
