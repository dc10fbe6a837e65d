namespace HtmlReport;

/// <summary>Rotation helpers.</summary>
public static class RotationMath
{
    /// <summary>
    /// Convert a quaternion (x, y, z, w) to a 3×3 rotation matrix.
    /// The quaternion is normalised first; a zero quaternion is left unscaled.
    /// </summary>
    public static double[][] QuaternionToMatrix(double x, double y, double z, double w)
    {
        double length = Math.Sqrt(x * x + y * y + z * z + w * w);
        // A zero quaternion is divided by 1 and so yields the identity matrix instead of NaNs.
        if (length <= 0)
            length = 1;

        x /= length;
        y /= length;
        z /= length;
        w /= length;

        // Rows are returned as separate arrays. For a 90° turn about z, (0, 0, √½, √½), the first
        // row is (0, 1, 0).
        return new[]
        {
            new[] { 1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (x * z - y * w) },
            new[] { 2 * (x * y - z * w), 1 - 2 * (x * x + z * z), 2 * (y * z + x * w) },
            new[] { 2 * (x * z + y * w), 2 * (y * z - x * w), 1 - 2 * (x * x + y * y) }
        };
    }
}
