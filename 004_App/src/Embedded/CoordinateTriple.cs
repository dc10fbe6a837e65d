namespace Embedded;

/// <summary>A point given as three numbers.</summary>
internal sealed class CoordinateTriple
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }
}
