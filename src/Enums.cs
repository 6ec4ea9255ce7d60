namespace ValHUD;

public enum HudAnchor { BottomLeft, TopLeft, BottomRight, TopRight, BottomCenter, TopCenter, Center, CenterLeft, CenterRight }
public enum HudPreset { Custom, Defaults }
public enum BarOrientation { Horizontal, Vertical }
public enum SlotShape { Diamond, Square, Circle }
/// <summary>The directions a shield label can grow from, relative to its bar.</summary>
public enum ShieldLabelAttach { Auto, Left, Right, Top, Bottom, Center }
public enum BarPoint { Left, Center, Right, Top, Bottom }
public enum FillDirection { Normal, Reversed }
public enum BarStyle { Bar, Orb }
public enum TextAlign { Left, Center, Right }

/// <summary>
/// StatBar uses Horizontal for the shield and endurance layers and Vertical for the shine and
/// shade.
/// </summary>
public enum GradientDirection { None, Horizontal, Vertical }

public enum BlinkSpeed { Vanilla, TwiceVanilla, ThreeTimesVanilla }

public enum GlowAround { Slot, Icon }

/// <summary>How edible food icons signal they cannot be eaten.</summary>
public enum EdibleStyle { None, Dim, Blink }

public enum WeightTextSide { Right, Left, Top, Bottom }

/// <summary>
/// Flat is also the fallback in StatBar's edge builders, and Front never gives a layer a leading
/// edge of this shape.
/// </summary>
public enum BarEnd { Flat, Forward, Backward, Notch, Point }

internal enum LoadStatus { Ok, Missing, Corrupt }
