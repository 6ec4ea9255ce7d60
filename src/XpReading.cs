/*
 * Plain value holder for one experience reading: level, fraction, current and needed amounts.
 */
namespace ValHUD;

internal struct XpReading
{
    public int Level;
    public float Fraction;
    public float Xp;
    public float Needed;
}
