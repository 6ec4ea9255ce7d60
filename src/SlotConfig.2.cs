/*
 * Builds the settings of one HUD slot from a SlotSpec of defaults. The isGuardian flag decides
 * which entries exist and which words label them: the power slot gets name, custom-icon and
 * ready-glow entries, a food slot gets edible-display, empty-slot and style-copy entries, and the
 * other kind's entries stay null. Resolve reads the current values back into a fresh SlotSpec and
 * fills fixed values for the null entries. CopyStyleTo moves one slot's look onto another slot by
 * matching entry keys, leaving visibility and position behind.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>Settings of a power slot (guardian) or a food slot.</summary>
    internal class SlotConfig : ElementConfig
    {
        /// <summary>
        /// Kept from the constructor so Resolve knows whether the name entries were created; on a
        /// food slot they are null and reading them would fail.
        /// </summary>
        private readonly bool _guardian;

        public readonly ConfigEntry<bool> Visible;
        public readonly ConfigEntry<bool> ShowBackground;

        /// <summary>
        /// Bound for both slot kinds, and Resolve passes its choice through unchanged.
        /// </summary>
        public readonly ConfigEntry<GlowAround> GlowAround;
        /// <summary>
        /// Null on a food slot, as are NameFontSize, NameX, NameY, CustomIcons, GlowWhenReady and
        /// ReadyGlowPulse.
        /// </summary>
        public readonly ConfigEntry<bool> ShowName;
        public readonly ConfigEntry<bool> GlowWhenReady;
        public readonly ConfigEntry<bool> ReadyGlowPulse;
        public readonly ConfigEntry<bool> CustomIcons;
        /// <summary>
        /// Null on the guardian slot, as are EdibleStyle, BlinkSpeed, EdibleOpacity and
        /// ApplyStyleToOtherFoods.
        /// </summary>
        public readonly ConfigEntry<bool> ShowWhenEmpty;
        public readonly ConfigEntry<bool> ApplyStyleToOtherFoods;
        public readonly ConfigEntry<EdibleStyle> EdibleStyle;
        public readonly ConfigEntry<BlinkSpeed> BlinkSpeed;
        public readonly ConfigEntry<float> EdibleOpacity;
        public readonly ConfigEntry<HudAnchor> Anchor;
        public readonly ConfigEntry<float> X, Y, Rotation, Size, BorderWidth;
        public readonly ConfigEntry<float> IconSize, IconX, IconY;
        public readonly ConfigEntry<float> LabelFontSize, LabelX, LabelY;
        public readonly ConfigEntry<float> NameFontSize, NameX, NameY;
        public readonly ConfigEntry<SlotShape> Shape;
        public readonly ConfigEntry<GradientDirection> Gradient;
        public readonly ConfigEntry<Color> Color, ColorEnd, BorderColor, TextColor, EmptyMarkerColor;

        /// <summary>
        /// isGuardian must match the section's slot kind, because it decides which entries are
        /// created and so which fields Resolve may read.
        /// </summary>
        public SlotConfig(ConfigFile cfg, string section, SlotSpec d, bool isGuardian) : base(cfg, section)
        {
            _guardian = isGuardian;
            // These four words fit the descriptions and labels to the slot kind: a guardian slot
            // gets labels such as "Cooldown: X" and "Text: Color", a food slot gets "Timer: X" and
            // "Timer: Color".
            string what = isGuardian ? "power" : "food";
            string countdown = isGuardian ? "cooldown" : "timer";
            string cdWord = isGuardian ? "Cooldown" : "Timer";
            string block = isGuardian ? "Text" : "Timer";

            // Unlike most entries, the default here is a literal true and is not taken from d.
            Visible = B("Visible", true, "Shows this " + what + " slot.");

            // Position: from a screen point (Anchor) and an offset.
            Anchor   = B("Anchor", d.Anchor, "The screen point this slot is positioned from: a corner, the middle of the top or bottom edge, or the Center. X and Y move the slot's center away from it. Example: BottomCenter with X = -170 and Y = 220 = left of the middle, 220 above the bottom edge.", true);
            X        = F("X", d.X, -4000, 4000, "Horizontal distance from Anchor to the slot's center (positive = right). Every distance is multiplied by General > Scale.", true);
            Y        = F("Y", d.Y, -4000, 4000, "Vertical distance from Anchor to the slot's center (positive = up).", true);
            Rotation = F("Rotation", d.Rotation, -180, 180, "Turns the whole slot, with its icon and texts, around its center, in degrees (positive = counter-clockwise).", true);

            // Shape and style of this slot.
            Size        = F("Size", d.Size, 16, 600, "Width and height of the slot. The icon and texts have their own sizes and positions, measured from the slot's center.");
            Shape       = B("Shape", d.Shape, "Diamond, Square or Circle.");
            ShowBackground = B("ShowBackground", d.ShowBackground, "Draws the slot's fill and border. Off = only the icon and its texts float on screen; Slot: Glow Around = Icon then makes the glow hug the icon.");
            Color    = B("Color", d.Color, "Fill color. With a Slot: Gradient, the color the gradient starts from (Slot: End Color is where it ends).");
            ColorEnd = B("ColorEnd", d.ColorEnd, "Second fill color, only used when Slot: Gradient is not None.");
            Gradient = B("Gradient", d.Gradient, "How Slot: Color and Slot: End Color blend. None = solid Slot: Color. Horizontal = Slot: Color on the left, Slot: End Color on the right. Vertical = Slot: Color at the top, Slot: End Color at the bottom (both turn with Rotation).");
            BorderWidth = F("BorderWidth", d.BorderWidth, 0, 30, "Thickness of the border, drawn inside the slot's edge (0 = none). The fill shrinks to fit inside it, so a see-through fill is never tinted by the border.");
            BorderColor = B("BorderColor", d.BorderColor, "Color of the border (see Slot: Border Width).");

            // Icon.
            IconSize = F("IconSize", d.IconSize, 2, 400, "Size of the " + what + " icon. About 35 to 45 % of Slot: Size fits most shapes.");
            IconX    = F("IconX", d.IconX, -1000, 1000, "Moves the icon sideways from the slot's center (positive = right).");
            IconY    = F("IconY", d.IconY, -1000, 1000, "Moves the icon up or down from the slot's center (positive = up).");
            // CustomIcons is created only here, so on a food slot it stays null and Resolve treats
            // it as on.
            if (isGuardian)
                CustomIcons = B("CustomIcons", d.CustomIcons,
                    "Uses your own picture for a Forsaken power when plugins/ValHUD/icons/powers/<power>.png exists, e.g. GP_Eikthyr.png or GP_TheElder.png. " +
                    "The file names are the same in every game language; the first time you select a power, the log says which name it looks for.");

            // Texts: a color for this slot's texts; size and offset per text.
            TextColor     = B("TextColor", d.Text.Color, "Color of this slot's texts (the " + countdown + (isGuardian ? " and the name)." : ")."));
            // LabelFontSize, LabelX and LabelY exist for both kinds; only the word in their
            // descriptions changes.
            LabelFontSize = F("LabelFontSize", d.LabelFontSize, 4, 120, "Size of the " + countdown + ". The font is General > Numbers: Font.");
            LabelX        = F("LabelX", d.LabelX, -1000, 1000, "Moves the " + countdown + " sideways from the slot's center (positive = right).");
            LabelY        = F("LabelY", d.LabelY, -1000, 1000, "Moves the " + countdown + " up or down from the slot's center (positive = up).");
            if (isGuardian)
            {
                ShowName     = B("ShowName", d.ShowName, "Shows the power's name, in the game's language.");
                NameFontSize = F("NameFontSize", d.NameFontSize, 4, 120, "Size of the power's name. The font is General > Names: Font.");
                NameX        = F("NameX", d.NameX, -1000, 1000, "Moves the name sideways from the slot's center (positive = right).");
                NameY        = F("NameY", d.NameY, -1000, 1000, "Moves the name up or down from the slot's center (positive = up).");
            }
            // The text color entry is bound separately above from d.Text.Color, and Resolve passes
            // its value into ResolveText, so the color comes from this slot's own entry.
            BindText(isGuardian ? "the cooldown and name" : "the timer", d.Text, block);

            // Effects around the slot's shape; the shine is never used.
            BindEffects(d.Fx, "Slot", block);

            // The glow hugs the slot's shape, or the icon's own drawing.
            GlowAround     = B("GlowAround", d.GlowAround, "What the glow follows: Slot = a halo around the slot's shape; Icon = a glow around the icon's own drawing (any PNG or game icon). Icon looks best with Slot: Show Background off.");
            // Both ready-glow entries exist only for the power slot; for a food slot Resolve reads
            // GlowWhenReady as off and ReadyGlowPulse as on.
            if (isGuardian)
            {
                // A ready signal: power glows while not on cooldown. Slot: Glow (always on) wins over this.
                GlowWhenReady  = B("GlowWhenReady", d.GlowWhenReady, "Shows the glow only while the power can be used, as a \"ready\" signal. Slot: Glow shows it all the time and wins over this. If the selected boss has Use Own Glow on (sections 05.a to 05.g), that boss's glow color and size are used.");
                ReadyGlowPulse = B("ReadyGlowPulse", d.ReadyGlowPulse, "Slot: Glow When Ready only: the ready glow pulses slowly (about every 2 seconds) instead of staying still.");
            }
            // Bound for both kinds, so Resolve reads it without a null check.
            EmptyMarkerColor = B("EmptyMarkerColor", d.EmptyMarkerColor, "Color of the thin ring drawn when the slot has no " + what + ". Alpha 00 hides the ring.");

            if (!isGuardian)
            {
                // The game allows eating again when less than half the time is left: show it on the food icon.
                EdibleStyle   = B("EdibleStyle", d.EdibleStyle, "How the food icon shows that you can eat that food again (the game allows it when less than half its time is left). Dim = the icon drops to Icon: Dim Opacity. Blink = the icon pulses, with the cycle time set by Icon: Blink Speed. None = the icon never changes.");
                // Only meaningful when EdibleStyle is Blink, going by its description, yet Resolve
                // copies it for every food slot whatever the style.
                BlinkSpeed    = B("BlinkSpeed", d.BlinkSpeed, "Icon: When Edible = Blink only: time of one blink cycle. Vanilla = same as the vanilla HUD (about 1.3 seconds), TwiceVanilla = twice as slow (about 2.5 seconds), ThreeTimesVanilla = three times as slow (about 3.8 seconds).");
                // Also copied whatever the style; on the guardian slot Resolve puts 1 here, which
                // the description calls no change.
                EdibleOpacity = F("EdibleOpacity", d.EdibleOpacity, 0, 1, "Icon: When Edible = Dim only: opacity of the icon once the food can be eaten again. 1 = no change, 0.5 = half see-through, 0 = invisible.");
                // Foods: ShowWhenEmpty on = draw a slot without food as the empty ring; off = only a slot with
                // food shows.
                ShowWhenEmpty = B("ShowWhenEmpty", d.ShowWhenEmpty, "Draws this slot even when it has no food, with the empty ring. Off = the slot only appears while it holds a food.");
                // The default is a literal false rather than a value from d.
                ApplyStyleToOtherFoods = B("ApplyStyleToOtherFoods", false, "Button: switch it on to copy this slot's whole look (shape, size, colors, icon, texts and effects) to the other food slots. Visible, Anchor, X and Y are not copied, so every slot keeps its place. It switches itself back off.");
            }

            // The list mixes entries declared here with inherited ones such as ShadowEnabled,
            // GlowEnabled and TextOutlineWidth, and it also passes the entries that stay null for
            // this slot kind.
            Present(
                (Visible, "Visible"), (ShowWhenEmpty, "Show When Empty"), (Anchor, "Anchor"), (X, "X"), (Y, "Y"),
                (Rotation, "Rotation"), (ApplyStyleToOtherFoods, "Copy Style To Other Foods"),
                (Shape, "Slot: Shape"), (Size, "Slot: Size"), (ShowBackground, "Slot: Show Background"),
                (Color, "Slot: Color"), (ColorEnd, "Slot: End Color"), (Gradient, "Slot: Gradient"),
                (BorderWidth, "Slot: Border Width"), (BorderColor, "Slot: Border Color"), (EmptyMarkerColor, "Slot: Empty Ring Color"),
                (ShadowEnabled, "Slot: Shadow"), (ShadowColor, "Slot: Shadow Color"),
                (ShadowOffsetX, "Slot: Shadow Offset X"), (ShadowOffsetY, "Slot: Shadow Offset Y"),
                (GlowEnabled, "Slot: Glow"), (GlowColor, "Slot: Glow Color"), (GlowSize, "Slot: Glow Size"),
                (GlowIntensity, "Slot: Glow Intensity"), (GlowAround, "Slot: Glow Around"),
                (GlowWhenReady, "Slot: Glow When Ready"), (ReadyGlowPulse, "Slot: Ready Glow Pulse"),
                (LabelFontSize, cdWord + ": Font Size"), (LabelX, cdWord + ": X"), (LabelY, cdWord + ": Y"),
                (ShowName, "Name: Show"), (NameFontSize, "Name: Font Size"), (NameX, "Name: X"), (NameY, "Name: Y"),
                (TextColor, block + ": Color"), (TextOutlineWidth, block + ": Outline Width"),
                (TextOutlineColor, block + ": Outline Color"), (TextShadow, block + ": Shadow"),
                (TextShadowColor, block + ": Shadow Color"), (TextShadowOffset, block + ": Shadow Offset"),
                (TextShadowSoftness, block + ": Shadow Softness"),
                (IconSize, "Icon: Size"), (IconX, "Icon: X"), (IconY, "Icon: Y"), (CustomIcons, "Icon: Custom Power Icons"),
                (EdibleStyle, "Icon: When Edible"), (BlinkSpeed, "Icon: Blink Speed"), (EdibleOpacity, "Icon: Dim Opacity"));
        }

        /// <summary>The text colors, font sizes and offsets are the slot's own; everything else is resolved.</summary>
        public SlotSpec Resolve()
        {
            // Null entries fall back to fixed values: a guardian slot reads as EdibleStyle Dim,
            // EdibleOpacity 1, BlinkSpeed Vanilla and ShowWhenEmpty on, while a food slot reads as
            // ShowName off, GlowWhenReady off, ReadyGlowPulse on and CustomIcons on.
            var s = new SlotSpec
            {
                Visible = Visible.Value,
                ShowName = ShowName != null && ShowName.Value,                 // foods have no name of their own
                Gradient = Gradient.Value,
                EmptyMarkerColor = EmptyMarkerColor.Value,
                EdibleStyle  = EdibleStyle != null ? EdibleStyle.Value : ValHUD.EdibleStyle.Dim,
                EdibleOpacity = EdibleOpacity != null ? EdibleOpacity.Value : 1f,
                BlinkSpeed   = BlinkSpeed != null ? BlinkSpeed.Value : ValHUD.BlinkSpeed.Vanilla,
                ShowWhenEmpty = ShowWhenEmpty == null || ShowWhenEmpty.Value,                  // powers always draw the empty ring
                GlowWhenReady = GlowWhenReady != null && GlowWhenReady.Value,
                ReadyGlowPulse = ReadyGlowPulse == null || ReadyGlowPulse.Value,
                CustomIcons = CustomIcons == null || CustomIcons.Value,
                ShowBackground = ShowBackground.Value,
                GlowAround = GlowAround.Value,
            };
            s.Fx = ResolveEffects();
            // Set after ResolveEffects returns, so it overrides whatever Shine value came back;
            // set before that assignment, it would be replaced by the new Fx.
            s.Fx.Shine = false;      // slots never shine
            // Position, shape and colors are copied straight from their entries, with no clamping
            // or conversion in this method.
            s.Anchor  = Anchor.Value;
            s.X       = X.Value;
            s.Y       = Y.Value;
            s.Size    = Size.Value;
            s.Shape   = Shape.Value;
            s.Rotation = Rotation.Value;
            s.Color    = Color.Value;
            s.ColorEnd = ColorEnd.Value;
            s.BorderColor = BorderColor.Value;
            s.BorderWidth = BorderWidth.Value;
            s.Text = ResolveText(TextColor.Value);
            s.IconSize = IconSize.Value;
            s.IconX = IconX.Value;
            s.IconY = IconY.Value;
            s.LabelFontSize = LabelFontSize.Value;
            s.LabelX = LabelX.Value;
            s.LabelY = LabelY.Value;
            // On a food slot, the name size and offsets keep whatever values a new SlotSpec starts
            // with, because those entries are null.
            if (_guardian)
            {
                s.NameFontSize = NameFontSize.Value;
                s.NameX = NameX.Value;
                s.NameY = NameY.Value;
            }
            return s;
        }

        /// <summary>Copies every setting except Visible, Anchor, X and Y to another slot: the look travels, the position stays.</summary>
        public void CopyStyleTo(SlotConfig other)
        {
            // ApplyStyleToOtherFoods is left out as well, so the copy does not switch on the same
            // button in the target slot.
            var keep = new HashSet<string> { "Visible", "Anchor", "X", "Y", "ApplyStyleToOtherFoods" };
            // Each source entry is matched by key against the target's entries in a linear scan,
            // so the work grows with the product of both entry counts.
            foreach (var src in All)
            {
                // Definition.Key is the bare key name, such as "Anchor", without its section,
                // which lets entries of two different slot sections line up.
                var key = src.Definition.Key;
                // Example: when one food slot copies to another, Shape, Size and the colors carry
                // across, while an X of -170 on the target stays -170.
                if (keep.Contains(key)) continue;
                foreach (var dst in other.All)
                {
                    // A key the target does not have is skipped, so guardian-only entries find no
                    // match in a food slot.
                    if (dst.Definition.Key != key) continue;
                    // Writing BoxedValue sets the target entry's value in the same way as
                    // assigning Value, so anything listening to that entry sees the change.
                    dst.BoxedValue = src.BoxedValue;
                    // Stops at the first matching key, so at most one target entry per key
                    // receives the value.
                    break;
                }
            }
        }
    }
}
