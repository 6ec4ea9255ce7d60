/*
 * Plain data classes that hold the style and placement settings for bars, slots, their text and
 * their effects, with field initialisers as defaults. Each BarSpec and SlotSpec builds its own
 * TextStyle and EffectSpec, so editing one spec's text or effects does not touch another's.
 * PresetData bundles slot geometry, the four bar specs and a Palette. The only logic is
 * TextStyle.MaterialKey and the three flags BarSpec derives from its enums.
 */
using UnityEngine;

namespace ValHUD
{
    internal class TextStyle
    {
        public Color Color = Color.white;
        public Color OutlineColor = Color.black;
        /// <summary>
        /// Black shadow at 80% alpha.
        /// </summary>
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.8f);
        public float OutlineWidth = 0.2f;
        public float ShadowOffset = 0.6f;
        public float ShadowSoftness = 0.3f;
        public bool Shadow = true;

        // Everything that changes the text material, so equal styles can share one.
        public string MaterialKey
        {
            get
            {
                // Joins every field except the fill Color, so styles that differ only in fill
                // share one key. Floats keep at most three decimals and colours are RGBA hex. The
                // defaults give "0.2|000000FF|True|000000CC|0.6|0.3" with a '.' decimal separator.
                return string.Format("{0:0.###}|{1}|{2}|{3}|{4:0.###}|{5:0.###}",
                    OutlineWidth, ColorUtility.ToHtmlStringRGBA(OutlineColor), Shadow,
                    ColorUtility.ToHtmlStringRGBA(ShadowColor), ShadowOffset, ShadowSoftness);
            }
        }
    }

    internal class EffectSpec
    {
        public bool Glow;
        public bool Shadow = true;
        public bool Shine = true;
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.6f);
        public Color GlowColor = new Color(1f, 0.85f, 0.5f, 0.45f);
        /// <summary>
        /// The default drop shadow is 3 units along x and -3 along y.
        /// </summary>
        public Vector2 ShadowOffset = new Vector2(3f, -3f);
        public float GlowSize = 12f;
        public float ShineStrength = 0.35f;
        public float GlowIntensity = 1f;
    }

    internal class BarSpec
    {
        public bool Visible = true;
        public bool AutoHide;
        public float AutoHideDelay = 1f;
        public float FadeTime = 0.3f;

        public HudAnchor Anchor;
        public float X;
        public float Y;
        /// <summary>
        /// Default bar size is 300 long and 32 thick.
        /// </summary>
        public float Length = 300f;
        public float Thickness = 32f;
        public float StartSlant;
        public float EndSlant;
        public float Rotation;
        public BarOrientation Orientation;
        public FillDirection Direction;
        public BarEnd StartShape;
        public BarEnd EndShape;

        public Color Color = Color.red;
        public Color ColorEnd = Color.red;
        public Color Background = new Color(0f, 0f, 0f, 0.55f);
        public GradientDirection Gradient = GradientDirection.Vertical;
        public Color OutlineColor = Color.black;
        public float OutlineThickness;
        public Color TrailColor = new Color(1f, 0.95f, 0.85f, 0.5f);

        public bool ScaleLengthWithMax;
        public float ScaleFullAt = 300f;

        public bool ShowValue = true;
        public string ValueFormat = "{0}";
        /// <summary>
        /// ApplyBar derives IconSize as 0.7 times this value, which gives 15.4 at 22.
        /// </summary>
        public float ValueFontSize = 22f;
        public TextAlign ValueAlign;
        /// <summary>
        /// Right is also what PlaceBarContent picks for a horizontal bar that isn't reversed.
        /// </summary>
        public BarPoint ValueAttach = BarPoint.Right;
        public float ValueX;
        public float ValueY;

        public bool ShowIcon = true;
        public string IconFile = "";
        public BarPoint IconAttach = BarPoint.Right;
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
        /// Each bar gets its own instance here.
        /// </summary>
        public TextStyle Text = new TextStyle();
        public EffectSpec Fx = new EffectSpec();

        public bool Divisions = true;
        /// <summary>
        /// Qualified with the namespace because the field has the same name as its type.
        /// </summary>
        public DivisionRule DivisionRule = ValHUD.DivisionRule.Default;
        public Color DivisionColor = new Color(0f, 0f, 0f, 0.55f);
        public float DivisionWidth = 2f;

        public BarStyle Style;
        public float OrbSize = 160f;
        public string OrbBackFile = "";
        public string OrbLiquidFile = "";
        public string OrbGlassFile = "";
        public string OrbFrameFile = "";
        public bool OrbTintLiquid = true;
        public bool OrbFillByArea;
        public float OrbFrameScale = 1.25f;

        /// <summary>
        /// PlaceBarContent reads these two flags to pick the attach end and the offset sign.
        /// </summary>
        public bool Reversed => Direction == FillDirection.Reversed;
        public bool Vertical => Orientation == BarOrientation.Vertical;
        public bool IsOrb => Style == BarStyle.Orb;
    }

    internal class SlotSpec
    {
        public bool Visible = true;
        public bool ShowName = true;

        public HudAnchor Anchor;
        public float X;
        public float Y;
        /// <summary>
        /// IconSize, LabelFontSize and NameFontSize below start at zero; ApplySlot sets them from
        /// Size and Shape.
        /// </summary>
        public float Size = 100f;
        public Color Color = Color.black;
        public Color ColorEnd = Color.black;
        public Color BorderColor = Color.white;
        public float BorderWidth;
        public GradientDirection Gradient = GradientDirection.Vertical;
        public float Rotation;
        public SlotShape Shape;

        public float IconX;
        public float IconY;
        public float IconSize;
        public float LabelX;
        public float LabelY;
        public float LabelFontSize;
        public float NameX;
        public float NameY;
        public float NameFontSize;

        public TextStyle Text = new TextStyle();
        public EffectSpec Fx = new EffectSpec();

        public bool ShowWhenEmpty = true;
        /// <summary>
        /// A legacy BlinkWhenEdible=false is turned into EdibleStyle None by LegacyKeys.
        /// </summary>
        public EdibleStyle EdibleStyle = ValHUD.EdibleStyle.Blink;
        public BlinkSpeed BlinkSpeed;
        public float EdibleOpacity = 0.5f;
        public bool GlowWhenReady;
        public bool ReadyGlowPulse = true;
        public GlowAround GlowAround;
        public bool CustomIcons = true;
        public bool ShowBackground = true;
        /// <summary>
        /// A faint white at 12% alpha.
        /// </summary>
        public Color EmptyMarkerColor = new Color(1f, 1f, 1f, 0.12f);
    }

    /// <summary>
    /// Fields have no initialisers, so colours start as transparent black and widths as zero.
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
    /// The placement and shape fields of SlotSpec, under the same names.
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

    internal class PresetData
    {
        /// <summary>
        /// The food slots share GuardianShowName's counterpart only through their own specs; this
        /// flag applies to the guardian slot alone.
        /// </summary>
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
