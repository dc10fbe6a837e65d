namespace Embedded;

/// <summary>How a linked model is positioned when it is placed (see LinkScanner.PlacementOf).</summary>
internal enum LinkPositioning
{
    InternalOrigin,
    CenterToCenter,
    SharedCoordinates,
    ProjectBasePoint
}
