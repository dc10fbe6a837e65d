namespace Embedded;

/// <summary>How far a reference point of an element moved (feet).</summary>
internal readonly record struct Displacement(double X, double Y, double Z);
