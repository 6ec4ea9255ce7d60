/*
 * Declares the option sets the HUD settings choose from: bar end shapes and orientation, screen
 * anchors, slot shapes, text alignment, glow and blink behaviour, fill and gradient direction, and
 * the internal outcome of a load. Each member carries an explicit number, so a stored value maps
 * back to the same option.
 */
namespace ValHUD
{
    /// <summary>
    /// StatBar's StartEdge and FarEdge turn each end into edge points, and any value they do not
    /// list is drawn like Flat.
    /// </summary>
    public enum BarEnd
    {
        Flat = 0,
        Forward = 1,
        Backward = 2,
        Notch = 3,
        Point = 4,
    }

    public enum BarOrientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum BarPoint
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Top = 3,
        Bottom = 4,
    }

    public enum BarStyle
    {
        Bar = 0,
        Orb = 1,
    }

    public enum BlinkSpeed
    {
        Vanilla = 0,
        TwiceVanilla = 1,
        ThreeTimesVanilla = 2,
    }

    public enum EdibleStyle
    {
        None = 0,
        Dim = 1,
        Blink = 2,
    }

    public enum FillDirection
    {
        Normal = 0,
        Reversed = 1,
    }

    public enum GlowAround
    {
        Slot = 0,
        Icon = 1,
    }

    public enum GradientDirection
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
    }

    public enum HudAnchor
    {
        BottomLeft = 0,
        TopLeft = 1,
        BottomRight = 2,
        TopRight = 3,
        BottomCenter = 4,
        TopCenter = 5,
        Center = 6,
    }

    public enum HudPreset
    {
        Custom = 0,
        Defaults = 1,
    }

    internal enum LoadStatus
    {
        Ok = 0,
        Missing = 1,
        Corrupt = 2,
    }

    /// <summary>
    /// SlotView.KindFor maps Square and Circle to their own shape, and Diamond or any other value
    /// to the diamond shape.
    /// </summary>
    public enum SlotShape
    {
        Diamond = 0,
        Square = 1,
        Circle = 2,
    }

    public enum TextAlign
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }
}
