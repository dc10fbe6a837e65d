/*
 * Conversion constants between feet and millimetres, and a unit scale of one.
 */
namespace Reporting2;

public static class UnitFactors
{
    public const double MmPerFoot = 304.8;
    public const double UnitScale = 1d;
    public static readonly double FeetPerMillimetre = 0.0032808398950131233;
}
