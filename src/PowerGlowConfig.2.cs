/*
 * Creates the entries for one Forsaken boss's power glow and icon outline in the given config
 * section, takes every default from the constructor arguments and puts the boss name into each
 * description. The entries are public and read-only, so callers read their values directly. The
 * final Present call pairs each entry with the label it is shown under.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>The glow and icon outline of one Forsaken boss's power in the guardian slot (sections 05.a to 05.g).</summary>
    internal class PowerGlowConfig : ElementConfig
    {
        /// <summary>
        /// Stored as passed in and not turned into a setting; nothing in this class reads it again.
        /// </summary>
        public readonly string Key;
        public readonly ConfigEntry<bool> UseOwnGlow;
        public readonly ConfigEntry<Color> Tint;
        public readonly ConfigEntry<Color> OutlineColor;
        public readonly ConfigEntry<float> Radius, Strength, OutlineWidth;

        public PowerGlowConfig(ConfigFile cfg, string section, string key, string boss,
            Color tint, float radius, float strength, float outlineWidth, Color outlineColor) : base(cfg, section)
        {
            Key          = key;
            UseOwnGlow   = B("UseOwnGlow", true, "On: while " + boss + "'s power is selected, its glow uses the Glow: Color, Glow: Size and Glow: Intensity below. Off: it uses 05. Forsaken Power > Slot: Glow Color, Size and Intensity. Either way the glow only shows when 05. Forsaken Power has Slot: Glow or Slot: Glow When Ready on. Icon: Outline Width and Icon: Outline Color below apply in both cases.");
            // Alpha (the last two hex digits) = strength, like the other glows.
            Tint         = B("GlowColor", tint, "Glow color for " + boss + "; its alpha (the last two digits) is how strong it is.");
            Radius       = F("GlowSize", radius, 1, 80, "How far the glow spreads around " + boss + "'s icon.");
            Strength     = F("GlowIntensity", strength, 0, 3, "How " + boss + "'s glow fades: 1 = evenly to transparent; up to 3 = brighter, with a solid band close to the icon; below 1 = fainter.");
            OutlineWidth = F("OutlineWidth", outlineWidth, 0, 12, "A solid line around " + boss + "'s icon, following its shape (0 = none). Helps an icon that gets lost against the slot or the world. It is used whether Use Own Glow is on or off.");
            OutlineColor = B("OutlineColor", outlineColor, "Color of the line around " + boss + "'s icon (see Icon: Outline Width).");
            // The display labels match the names the descriptions use, such as "Glow: Color" for
            // the GlowColor key, so a stored key and its shown name differ.
            Present((UseOwnGlow, "Use Own Glow"), (Tint, "Glow: Color"), (Radius, "Glow: Size"),
                (Strength, "Glow: Intensity"), (OutlineWidth, "Icon: Outline Width"), (OutlineColor, "Icon: Outline Color"));
        }
    }
}
