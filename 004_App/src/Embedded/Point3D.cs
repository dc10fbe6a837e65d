namespace Embedded;

/// <summary>A point in the host's internal units (feet).</summary>
internal readonly record struct Point3D(double X, double Y, double Z);
