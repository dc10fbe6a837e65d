// Stand-in for the host API (Autodesk.Revit.DB.Architecture): a room, bounded by its box.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Architecture;

public class Room : SpatialElement
{
    public bool IsPointInRoom(XYZ point) =>
        BoundingBox is { } b && new Outline(b.Min, b.Max).Intersects(point, point);
}
