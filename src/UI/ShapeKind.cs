/*
 * Shapes a ShapeGraphic can draw, and whether it fills, borders, haloes or outlines them.
 */
namespace ValHUD.UI;

public enum ShapeKind { Diamond, Square, Circle, Bar, Plus, Bolt, Annulus, Ticks }

public enum ShapeMode { Fill, Border, Halo, Outline }
