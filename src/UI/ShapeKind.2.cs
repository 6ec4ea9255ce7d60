/*
 * Names the shape kinds and drawing modes that the slot and bar builders assign to ShapeGraphic's
 * Kind and Mode.
 */
namespace ValHUD.UI
{
    public enum ShapeKind
    {
        Diamond = 0,
        Square = 1,
        Circle = 2,
        Bar = 3,
        Plus = 4,
        Bolt = 5,
        Annulus = 6,
        Ticks = 7,
    }

    public enum ShapeMode
    {
        Fill = 0,
        Border = 1,
        Halo = 2,
        Outline = 3,
    }
}
