namespace Embedded;

/// <summary>Compares an element's reference points before and after a change.</summary>
internal static class GeometryCompare
{
    /// <summary>Lengths closer than this (feet, about 0.3 mm) count as equal.</summary>
    public const double Tolerance = 0.001;

    public static bool PointsMatch(List<Point3D> before, List<Point3D> after) => GetDisplacement(before, after) == null;

    /// <summary>
    /// The largest move of a point beyond the tolerance, or null when every point stayed put. Lists
    /// of different lengths no longer pair up and count as moved, with a zero displacement.
    /// </summary>
    public static Displacement? GetDisplacement(List<Point3D> before, List<Point3D> after)
    {
        if (before.Count != after.Count) return new Displacement(0, 0, 0);
        Displacement? largest = null;
        double largestLength = Tolerance;
        for (int i = 0; i < before.Count; i++)
        {
            double dx = after[i].X - before[i].X, dy = after[i].Y - before[i].Y, dz = after[i].Z - before[i].Z;
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (length > largestLength)
            {
                largestLength = length;
                largest = new Displacement(dx, dy, dz);
            }
        }
        return largest;
    }
}
