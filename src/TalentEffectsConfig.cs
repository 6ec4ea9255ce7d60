/*
 * Binds the Talent Effects settings to the config file, seeding each entry's default from a
 * TalentEffectsSpec and turning the entries back into a new TalentEffectsSpec on request. The
 * constructor binds the entries and then lists them with their display labels. It then adds
 * visibility rules keyed to TalentTreePoints.Installed, to Visible, and to whether the time or the
 * name text is turned on. Resolve reads each entry's current value, so every call reflects the
 * latest edits.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// The Talent Effects section (11.) — the column of buffs TalentTree puts on the character.
    /// </summary>
    internal class TalentEffectsConfig : ElementConfig
    {
        /// <summary>
        /// Given to the base constructor along with the config file. Because it is public and
        /// const, other code can name this section without an instance.
        /// </summary>
        public const string SectionName = "11. Talent Effects";

        public readonly ConfigEntry<bool> Visible, HideFromGameHud, ShowTimer, ShowName;
        public readonly ConfigEntry<HudAnchor> Anchor;
        public readonly ConfigEntry<float> X, Y, Rotation, IconSize, Spacing, FontSize, TextGap;
        public readonly ConfigEntry<int> MaxShown, PreviewCount;
        public readonly ConfigEntry<Color> TextColor;

        /// <summary>
        /// Each default is read from the matching field of the TalentEffectsSpec argument, and
        /// Resolve writes the same fields back. The exception is Text: only its color is bound here
        /// by name, and the rest goes to BindText.
        /// </summary>
        public TalentEffectsConfig(ConfigFile cfg, TalentEffectsSpec d) : base(cfg, SectionName)
        {
            Visible = B("Visible", d.Visible, "Shows the buffs that TalentTree puts on you as a column of icons of their own, with their time left. Only with TalentTree installed.", false);
            HideFromGameHud = B("HideFromGameHud", d.HideFromGameHud, "While this element is shown, TalentTree's buffs are left out of the game's own status effects list (the vanilla HUD and SeneaL UI), so they are not drawn twice. They keep working either way; turn this off to see them in both places.", false);
            Anchor = B("Anchor", d.Anchor, "The screen point the element is positioned from: a corner, the middle of any edge (top, bottom, left or right), or the Center. X and Y move its center away from it. The icons start at the top of its box and go down.", true);
            X = F("X", d.X, -4000f, 4000f, "Horizontal distance from Anchor to the center of the element's box (positive = right). Every distance is multiplied by General > Scale.", true);
            Y = F("Y", d.Y, -4000f, 4000f, "Vertical distance from Anchor to the center of the element's box (positive = up).", true);
            Rotation = F("Rotation", d.Rotation, -180f, 180f, "Turns the whole column around its center, in degrees (positive = counter-clockwise).", true);
            IconSize = F("IconSize", d.IconSize, 8f, 200f, "Size of each icon.", false);
            Spacing = F("Spacing", d.Spacing, 0f, 60f, "Gap between one icon and the next.", false);
            MaxShown = I("MaxShown", d.MaxShown, 1, 20, "How many buffs fit in the column. Past that, the rest are not shown. The element's box (see edit mode) is as tall as this many icons.", false);
            PreviewCount = I("PreviewCount", d.PreviewCount, 0, 20, "Draws this many sample icons (TalentTree's own talent icons, one different each) all the time, instead of your real buffs, so you can set the look and the place without having the buffs. 0 = off, your real buffs are shown. It only shows what Max Shown allows. Not saved in layouts: turn it back to 0 when you are done.", false);
            ShowTimer = B("ShowTimer", d.ShowTimer, "Writes the time left next to each icon (buffs without a time show nothing).", false);
            ShowName = B("ShowName", d.ShowName, "Writes the buff's name next to each icon (before its time).", false);
            FontSize = F("FontSize", d.FontSize, 6f, 96f, "Size of the text. The font is General > Numbers: Font.", false);
            TextGap = F("TextGap", d.TextGap, 0f, 60f, "Gap between an icon and its text.", false);
            // TextColor is the one part of the text look bound on its own. Resolve hands it back
            // to ResolveText, which rebuilds the spec's Text from it.
            TextColor = B("TextColor", d.Text.Color, "Color of the text.", false);
            BindText("the text", d.Text, "Text");

            // Labels use prefixes such as Icon:, Text: and Preview: to group related entries. The
            // outline and shadow entries named here are inherited, not declared in this class, and
            // the text-styling rule below refers to the same entries.
            Present(
                (Visible, "Visible"), (HideFromGameHud, "Hide From The Game's Status List"), (Anchor, "Anchor"), (X, "X"), (Y, "Y"),
                (Rotation, "Rotation"),
                (IconSize, "Icon: Size"), (Spacing, "Icon: Gap"), (MaxShown, "Icons: Max Shown"),
                (PreviewCount, "Preview: Sample Icons (0 = Off)"),
                (ShowTimer, "Text: Show Time"), (ShowName, "Text: Show Name"), (FontSize, "Text: Size"), (TextGap, "Text: Gap To Icon"), (TextColor, "Text: Color"), (TextOutlineWidth, "Text: Outline Width"),
                (TextOutlineColor, "Text: Outline Color"), (TextShadow, "Text: Shadow"), (TextShadowColor, "Text: Shadow Color"),
                (TextShadowOffset, "Text: Shadow Offset"), (TextShadowSoftness, "Text: Shadow Softness"));

            // Without TalentTree the element never draws, so its whole section stays hidden.
            ShowWhen(() => TalentTreePoints.Installed, All.ToArray());
            // AllBut leaves Visible out of its own rule, so the switch stays listed while it is
            // off and the element can be turned back on.
            ShowWhen(() => Visible.Value, AllBut(Visible));
            // These entries only style text that is actually written. With ShowTimer and ShowName
            // both false, they are hidden.
            ShowWhen(() => ShowTimer.Value || ShowName.Value, FontSize, TextGap, TextColor,
                TextOutlineWidth, TextOutlineColor, TextShadow, TextShadowColor, TextShadowOffset, TextShadowSoftness);
            ShowTextRules();
        }

        /// <summary>
        /// Builds a new spec from the current entry values on each call. A spec returned earlier
        /// keeps the values it was built with.
        /// </summary>
        public TalentEffectsSpec Resolve() => new TalentEffectsSpec
        {
            Visible = Visible.Value,
            HideFromGameHud = HideFromGameHud.Value,
            Anchor = Anchor.Value,
            X = X.Value,
            Y = Y.Value,
            Rotation = Rotation.Value,
            IconSize = IconSize.Value,
            Spacing = Spacing.Value,
            MaxShown = MaxShown.Value,
            PreviewCount = PreviewCount.Value,
            ShowTimer = ShowTimer.Value,
            ShowName = ShowName.Value,
            FontSize = FontSize.Value,
            TextGap = TextGap.Value,
            Text = ResolveText(TextColor.Value)
        };
    }
}
