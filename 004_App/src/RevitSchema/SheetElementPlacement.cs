/*
 * Stores one element's placement on a sheet as plain values: callers fill the id, kind, both
 * points and size through setters and read them back through getters, with no checks or unit
 * conversion.
 */
namespace RevitSchema;

/// <summary>Where an element lands on a sheet, in millimetres: two corners (or ends) and a size.</summary>
internal sealed class SheetElementPlacement
{
    private long _elementId;
    private PlacementKind _kind;
    /// <summary>
    /// All five coordinates start at zero and stay so until a setter changes them.
    /// </summary>
    private double _x1, _y1, _x2, _y2, _size;

    public void SetElementId(long value) => _elementId = value;

    public void SetKind(PlacementKind value) => _kind = value;

    public void SetX1(double value) => _x1 = value;

    public void SetY1(double value) => _y1 = value;

    public void SetX2(double value) => _x2 = value;

    public void SetY2(double value) => _y2 = value;

    public void SetSize(double value) => _size = value;

    public long GetElementId() => _elementId;

    public PlacementKind GetKind() => _kind;

    public double GetX1() => _x1;

    public double GetY1() => _y1;

    public double GetX2() => _x2;

    public double GetY2() => _y2;

    public double GetSize() => _size;
}
