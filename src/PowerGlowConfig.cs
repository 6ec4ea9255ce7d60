/*
 * Binds one settings section for a single Forsaken power, with a switch, three glow values and two
 * outline values, and gives each entry its display label through Present. Only the three glow
 * values depend on UseOwnGlow, and ShowWhen ties them to it.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD;

// How the glow of a Forsaken power is tinted. UseOwnGlow decides whether this look rules while the power
// is selected, or whether the Forsaken Power slot's own glow settings stay in charge.
internal class PowerGlowConfig : ElementConfig
{
    // The power this section is for.
    public readonly string Key;

    public readonly ConfigEntry<bool> UseOwnGlow;
    public readonly ConfigEntry<Color> Tint;
    public readonly ConfigEntry<float> Radius;
    public readonly ConfigEntry<float> Strength;
    public readonly ConfigEntry<float> OutlineWidth;
    public readonly ConfigEntry<Color> OutlineColor;

    /// <summary>
    /// Every power uses the same key names, so each PowerGlowConfig needs its own section to keep
    /// its entries apart.
    /// </summary>
    public PowerGlowConfig(ConfigFile cfg, string section, string key, string boss, Color tint,
        float radius, float strength, float outlineWidth, Color outlineColor)
        : base(cfg, section)
    {
        Key = key;

        // The boss name is only spliced into the description texts, so each section names its own
        // power while its keys stay identical.
        UseOwnGlow = B("UseOwnGlow", true,
            "On: while " + boss + "'s power is selected, its glow uses the Glow: Color, Glow: Size and Glow: Intensity" +
            " below. Off: it uses 05. Forsaken Power > Slot: Glow Color, Size and Intensity. Either way" +
            " the glow only shows when 05. Forsaken Power has Slot: Glow or Slot: Glow When Ready on." +
            " Icon: Outline Width and Icon: Outline Color below apply in both cases.");
        Tint = B("GlowColor", tint, "Glow color for " + boss + "; its alpha (the last two digits) is how strong it is.");
        Radius = F("GlowSize", radius, 1f, 80f,
            "How far the glow spreads around " + boss + "'s icon.");
        Strength = F("GlowIntensity", strength, 0f, 3f,
            "How " + boss + "'s glow fades: 1 = evenly to transparent; up to 3 = brighter, with a solid band close to the icon; below 1 = fainter.");
        OutlineWidth = F("OutlineWidth", outlineWidth, 0f, 12f,
            "A solid line around " + boss + "'s icon, following its shape (0 = none). Helps an icon that gets lost" +
            " against the slot or the world. It is used whether Use Own Glow is on or off.");
        OutlineColor = B("OutlineColor", outlineColor,
            "Color of the line around " + boss + "'s icon (see Icon: Outline Width).");

        // These labels are the names the descriptions above refer to, such as Icon: Outline Width,
        // so renaming one means updating those texts too.
        Present(
            (UseOwnGlow, "Use Own Glow"),
            (Tint, "Glow: Color"),
            (Radius, "Glow: Size"),
            (Strength, "Glow: Intensity"),
            (OutlineWidth, "Icon: Outline Width"),
            (OutlineColor, "Icon: Outline Color"));

        // The outline entries are left out here because, by their descriptions, they apply whether
        // UseOwnGlow is on or off.
        ShowWhen(() => UseOwnGlow.Value, Tint, Radius, Strength);
    }
}
