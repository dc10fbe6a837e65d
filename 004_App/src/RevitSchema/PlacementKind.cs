namespace RevitSchema;

/// <summary>How an element is drawn on a sheet: a line, a point or a box.</summary>
internal enum PlacementKind
{
    Line,
    Point,
    Box
}
