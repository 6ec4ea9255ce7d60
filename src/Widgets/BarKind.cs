/*
 * Enumerates the four resource kinds a bar can represent.
 */
namespace ValHUD.Widgets;

public enum BarKind { Health, Stamina, Eitr, Adrenaline }
