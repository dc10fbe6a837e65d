// Stand-in for the host API (Autodesk.Revit.DB.Architecture): a room, bounded by its box.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Architecture;

public class Room : SpatialElement
{
    public bool IsPointInRoom(XYZ point) =>
        BoundingBox is { } b && point.X >= b.Min.X && point.X <= b.Max.X && point.Y >= b.Min.Y && point.Y <= b.Max.Y && point.Z >= b.Min.Z && point.Z <= b.Max.Z;
}
