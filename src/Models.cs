/*
 * Holds plain data objects for the HUD's settings: icons, weight readout, talent effects, shield
 * label, text and effect styles, bars, slots, colors and presets. Defaults live in field
 * initializers, and the only logic is in derived read-only properties. BarSpec keeps its icon
 * settings as flat fields and packs them into an IconLook on demand, while presets bundle slot
 * geometry, bar specs and a palette.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    /// <summary>
    /// Icon drawing settings grouped in one object; defaults give a white, shadowed, glowing
    /// 15-pixel icon.
    /// </summary>
    internal class IconLook
    {
        public bool Show = true;
        public string File = "";
        public float Size = 15f;
        public Color Color = Color.white;
        public bool Shadow = true;
        public bool Glow = true;
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.7f);
        public Color OutlineColor = new Color(0f, 0f, 0f, 0.85f);
        public Color GlowColor = new Color(1f, 1f, 1f, 0.5f);
        public Vector2 ShadowOffset = new Vector2(2f, -2f);
        public float OutlineWidth = 1.5f;
        public float GlowSize = 8f;
        public float GlowIntensity = 1f;
    }

    internal class WeightSpec
    {
        public bool Visible = true;
        public HudAnchor Anchor = HudAnchor.BottomRight;
        public float X = -40f;
        public float Y = 40f;
        public float Rotation;
        public string Format = "{0} / {1}";
        public TextStyle Text = new TextStyle();
        public float FontSize = 22f;
        public WeightTextSide TextSide;
        public float Spacing = 6f;
        public Color OverColor = new Color(1f, 0.27f, 0.22f);
        public Color WarnColor = new Color(1f, 0.85f, 0.2f);
        public float ShowAbovePercent;
        public float WarnAbovePercent = 75f;
        /// <summary>
        /// Starts from the general icon defaults but replaces the file, the size and the glow.
        /// </summary>
        public IconLook Icon = new IconLook { File = "weight-gold.png", Size = 28f, Glow = false };
    }

    internal class TalentEffectsSpec
    {
        public bool Visible = true;
        public HudAnchor Anchor = HudAnchor.CenterLeft;
        public float X = 80f;
        public float Y;
        public float Rotation;
        public float IconSize = 40f;
        public float Spacing = 6f;
        public float FontSize = 20f;
        public float TextGap = 8f;
        public int MaxShown = 8;
        public bool ShowTimer = true;
        public bool ShowName;
        public bool HideFromGameHud = true;
        public int PreviewCount;
        public TextStyle Text = new TextStyle();
    }

    internal class ShieldLabelSpec
    {
        /// <summary>
        /// False only when both the text and the icon are turned off.
        /// </summary>
        public bool Any => ShowText || Icon.Show;
        public bool ShowText = true;
        public string Format = "{0} / {1}";
        public float FontSize = 18f;
        public float Spacing = 4f;
        public float X;
        public float Y;
        public ShieldLabelAttach Attach;
        public TextStyle Text = new TextStyle();
        /// <summary>
        /// A blue 20-pixel shield icon with glow off.
        /// </summary>
        public IconLook Icon = new IconLook { File = "shield-star.png", Size = 20f, Color = new Color(0f, 0.64f, 1f), Glow = false };
    }

    internal class TextStyle
    {
        public Color Color = Color.white;
        public Color OutlineColor = Color.black;
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.8f);
        public float OutlineWidth = 0.2f;
        public float ShadowOffset = 0.6f;
        public float ShadowSoftness = 0.3f;
        public bool Shadow = true;

        /// <summary>
        /// Keys only the outline and shadow settings, so two styles differing only in Color share a
        /// key; numbers round to three decimals. The defaults give
        /// 0.2|000000FF|True|000000CC|0.6|0.3.
        /// </summary>
        public string MaterialKey => string.Format("{0:0.###}|{1}|{2}|{3}|{4:0.###}|{5:0.###}",
            OutlineWidth, ColorUtility.ToHtmlStringRGBA(OutlineColor), Shadow, ColorUtility.ToHtmlStringRGBA(ShadowColor), ShadowOffset, ShadowSoftness);
    }

    internal class EffectSpec
    {
        public bool Shadow = true;
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.6f);
        public Vector2 ShadowOffset = new Vector2(3f, -3f);
        public bool Glow;
        public Color GlowColor = new Color(1f, 0.85f, 0.5f, 0.45f);
        public float GlowSize = 12f;
        public bool Shine = true;
        public float ShineStrength = 0.35f;
        public float GlowIntensity = 1f;
    }

    /// <summary>
    /// Bar settings; LayoutDefaults.PlaceBarContent writes IconSize, the icon and value offsets,
    /// ValueAlign and both attach points from the font, orientation and direction.
    /// </summary>
    internal class BarSpec
    {
        public bool Visible = true;
        public bool AutoHide;
        public float AutoHideDelay = 1f;
        public float FadeTime = 0.3f;
        public HudAnchor Anchor;
        public float X;
        public float Y;
        public float Length = 300f;
        public float Thickness = 32f;
        public float StartSlant;
        public float EndSlant;
        public float Rotation;
        public float ValueFontSize = 22f;
        public Color Color = Color.red;
        public Color ColorEnd = Color.red;
        public Color Background = new Color(0f, 0f, 0f, 0.55f);
        public BarOrientation Orientation;
        public FillDirection Direction;
        public bool ScaleLengthWithMax;
        public float ScaleFullAt = 300f;
        public GradientDirection Gradient = GradientDirection.Vertical;
        public BarEnd StartShape;
        public BarEnd EndShape;
        public float OutlineThickness;
        public Color OutlineColor = Color.black;
        public Color TrailColor = new Color(1f, 0.95f, 0.85f, 0.5f);
        public bool ShowValue = true;
        public bool ValueShowMax;
        public string ValueFormat = "{0}";
        public TextAlign ValueAlign;
        public float ValueX;
        public float ValueY;
        public bool ShowIcon = true;
        /// <summary>
        /// The Icon fields mirror IconLook one by one and are packed by the IconLook property
        /// below.
        /// </summary>
        public string IconFile = "";
        public float IconX;
        public float IconY;
        public float IconSize = 15f;
        public Color IconColor = Color.white;
        public bool IconShadow = true;
        public bool IconGlow = true;
        public Color IconShadowColor = new Color(0f, 0f, 0f, 0.7f);
        public Color IconOutlineColor = new Color(0f, 0f, 0f, 0.85f);
        public Color IconGlowColor = new Color(1f, 1f, 1f, 0.5f);
        public Vector2 IconShadowOffset = new Vector2(2f, -2f);
        public float IconOutlineWidth = 1.5f;
        public float IconGlowSize = 8f;
        public float IconGlowIntensity = 1f;
        /// <summary>
        /// Right matches what PlaceBarContent picks for a horizontal bar that is not reversed.
        /// </summary>
        public BarPoint ValueAttach = BarPoint.Right;
        public BarPoint IconAttach = BarPoint.Right;
        public BarStyle Style;
        public bool OrbFillByArea = false;
        public TextStyle Text = new TextStyle();
        public EffectSpec Fx = new EffectSpec();
        public bool Divisions = true;
        public DivisionRule DivisionRule = DivisionRule.Default;
        public Color DivisionColor = new Color(0f, 0f, 0f, 0.55f);
        public float DivisionWidth = 2f;
        public float OrbSize = 160f;
        public string OrbBackFile = "";
        public string OrbLiquidFile = "";
        public string OrbGlassFile = "";
        public string OrbFrameFile = "";
        public bool OrbTintLiquid = true;
        public float OrbFrameScale = 1.25f;
        public bool ShieldShow;
        public Color ShieldColor = new Color(0.55f, 0.82f, 1f, 0.8f);
        public Color ShieldStartColor = new Color(0.55f, 0.82f, 1f, 0.05f);
        public BarEnd ShieldFrontShape;
        public float ShieldHeight = 0.4f;
        public float ShieldOpacity = 1f;
        public float ShieldStartOpacity = 0.05f;
        public float ShieldGradientLength = 1f;
        public float ShieldFrontSlant = 10f;
        /// <summary>
        /// No initializer, so it stays null until assigned.
        /// </summary>
        public ShieldLabelSpec ShieldLabel;
        public bool EnduranceShow;
        public Color EnduranceColor = new Color(1f, 0.86f, 0.55f, 1f);
        public float EnduranceOpacity = 0.62f;
        public float EnduranceActiveOpacity = 0.88f;
        public float EnduranceActiveStartOpacity = 0.88f;
        public float EnduranceActiveGradientLength = 1f;
        public float EnduranceStartOpacity = 0.62f;
        public float EnduranceGradientLength = 1f;
        public string EnduranceFrameFile = "";
        public BarEnd EnduranceFrontShape;
        public float EnduranceFrontSlant = 10f;
        public bool EnduranceEdge = true;
        public bool EnduranceShimmer = true;
        public bool EnduranceFlash = true;
        public float EnduranceFlashIntensity = 0.55f;
        public float EnduranceFlashTime = 0.5f;
        /// <summary>
        /// No initializer, so it is 0, unlike OrbFrameScale.
        /// </summary>
        public float EnduranceFrameScale;

        /// <summary>{0} value, {1} max. With ValueShowMax, a format without {1} gets " / {1}" after its {0}.</summary>
        public string ValueFormatShown
        {
            get
            {
                // Null or empty falls back to "{0}"; a format already holding {1}, or ValueShowMax
                // off, is returned as is.
                string format = string.IsNullOrEmpty(ValueFormat) ? "{0}" : ValueFormat;
                if (!ValueShowMax || format.Contains("{1}"))
                    return format;
                int at = format.IndexOf("{0}", StringComparison.Ordinal);
                // Inserts right after the first {0}: "{0} HP" becomes "{0} / {1} HP"; a format
                // without {0}, such as "HP", becomes "HP {0} / {1}".
                return at >= 0 ? format.Insert(at + 3, " / {1}") : format + " {0} / {1}";
            }
        }

        /// <summary>
        /// Builds a new object on every read, so changing the returned IconLook does not change
        /// this bar.
        /// </summary>
        public IconLook IconLook => new IconLook
        {
            Show = ShowIcon, File = IconFile, Size = IconSize, Color = IconColor,
            Shadow = IconShadow, ShadowColor = IconShadowColor, ShadowOffset = IconShadowOffset,
            OutlineWidth = IconOutlineWidth, OutlineColor = IconOutlineColor,
            Glow = IconGlow, GlowColor = IconGlowColor, GlowSize = IconGlowSize, GlowIntensity = IconGlowIntensity,
        };

        /// <summary>
        /// Derived from the enums, so only the Reversed, Vertical and Orb values switch these on.
        /// </summary>
        public bool Reversed => Direction == FillDirection.Reversed;
        public bool Vertical => Orientation == BarOrientation.Vertical;
        public bool IsOrb => Style == BarStyle.Orb;
    }

    /// <summary>
    /// IconSize, the label and name fonts and their offsets start at zero until
    /// LayoutDefaults.ApplySlot derives them from Size and Shape.
    /// </summary>
    internal class SlotSpec
    {
        public bool Visible = true;
        public HudAnchor Anchor;
        public float X;
        public float Y;
        public float Size = 100f;
        public float BorderWidth;
        public Color Color = Color.black;
        public Color ColorEnd = Color.black;
        public Color BorderColor = Color.white;
        public float Rotation;
        public GradientDirection Gradient = GradientDirection.Vertical;
        public SlotShape Shape;
        public float IconX;
        public float IconY;
        public float IconSize;
        public bool ShowName = true;
        public float LabelX;
        public float LabelY;
        public float LabelFontSize;
        public TextStyle Text = new TextStyle();
        public float NameX;
        public float NameY;
        public float NameFontSize;
        public EffectSpec Fx = new EffectSpec();
        public BlinkSpeed BlinkSpeed;
        public bool GlowWhenReady;
        public GlowAround GlowAround;
        public bool ShowWhenEmpty = true;
        public EdibleStyle EdibleStyle = EdibleStyle.Blink;
        public float EdibleOpacity = 0.5f;
        public bool ReadyGlowPulse = true;
        public bool CustomIcons = true;
        public bool ShowBackground = true;
        public Color EmptyMarkerColor = new Color(1f, 1f, 1f, 0.12f);
    }

    /// <summary>
    /// No initializers: every color is (0, 0, 0, 0) and the widths are 0 until a preset fills them.
    /// </summary>
    internal class Palette
    {
        public Color SlotColor;
        public Color SlotColorEnd;
        public Color BorderColor;
        public float BorderWidth;
        public float BarOutlineWidth;
        public Color BarOutline;
        public Color Health;
        public Color HealthEnd;
        public Color Stamina;
        public Color StaminaEnd;
        public Color Eitr;
        public Color EitrEnd;
        public Color Adrenaline;
        public Color AdrenalineEnd;
        public Color BarBackground;
        public Color Text;
    }

    /// <summary>
    /// Only the placement subset of SlotSpec, which a preset carries for each slot.
    /// </summary>
    internal class SlotGeom
    {
        public HudAnchor Anchor;
        public float X;
        public float Y;
        public float Size;
        public float Rotation;
        public SlotShape Shape;
    }

    /// <summary>
    /// Every reference, including the Foods array, is null until set.
    /// </summary>
    internal class PresetData
    {
        public SlotGeom Guardian;
        public bool GuardianShowName;
        public SlotGeom[] Foods;
        public BarSpec Health;
        public BarSpec Stamina;
        public BarSpec Eitr;
        public BarSpec Adrenaline;
        public Palette Palette;
    }
}
