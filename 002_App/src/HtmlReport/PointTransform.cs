namespace HtmlReport;

/// <summary>
/// Point transform helpers.
/// The matrix holds the 3×3 rotation column by column in m[0..8]
/// and the translation in m[9..11].
/// </summary>
public static class PointTransform
{
    /// <summary>
    /// 304.8 mm is exactly one international foot (12 × 25.4 mm).
    /// </summary>
    public const double MillimetresPerFoot = 304.8;

    private const double CoordinateLimit = 1e7;

    /// <summary>
    /// Apply transform to a 3D point. Formula:
    ///   x' = m0 * x + m3 * y + m6 * z + m9
    ///   y' = m1 * x + m4 * y + m7 * z + m10
    ///   z' = m2 * x + m5 * y + m8 * z + m11
    /// </summary>
    public static (double X, double Y, double Z) TransformPoint(
        double x, double y, double z, double[] m)
    {
        // A null matrix, or one shorter than 12 values, acts as identity: the point is returned
        // unchanged instead of throwing.
        if (m == null || m.Length < 12) return (x, y, z);
        
        // Example: with identity rotation (m0 = m4 = m8 = 1, the rest 0) and m9..m11 = (10, 20,
        // 30), the point (1, 2, 3) maps to (11, 22, 33).
        double tx = m[0] * x + m[3] * y + m[6] * z + m[9];
        double ty = m[1] * x + m[4] * y + m[7] * z + m[10];
        double tz = m[2] * x + m[5] * y + m[8] * z + m[11];
        
        return (tx, ty, tz);
    }

    /// <summary>Key identifying an element by level, index, slot and label.</summary>
    public sealed class ElementKey
    {
        public int Level { get; set; }

        public int Index { get; set; }

        public int Slot { get; set; }

        public string Label { get; set; } = null!;
    }
}

/// <summary>
/// Geometry values: coordinates, normals, scale and texture coordinates.
/// </summary>
public sealed class GeometryData
{
    public double[] Coordinates { get; set; } = null!;
    
    public float[]? Normals { get; set; }
    
    /// <summary>
    /// Defaults to the neutral factor 1.0 rather than 0.
    /// </summary>
    public double Scale { get; set; } = 1.0;

    public float[]? TextureCoords { get; set; }
}

/// <summary>
/// Bounds values: enabled flag, range, count and six bounding values.
/// </summary>
public sealed class BoundsData
{
    public bool Enabled { get; set; }
    
    public long Min { get; set; }
    
    public long Max { get; set; }

    public long Count { get; set; }
    
    /// <summary>
    /// A new instance starts with six zeroed slots rather than null.
    /// </summary>
    public double[] Bounds { get; set; } = new double[6];
}
