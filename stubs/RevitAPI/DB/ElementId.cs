// Stand-in for the host API (Autodesk.Revit.DB): element ids over long, as in the host's 2024+ API.
namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
{
    public ElementId(long id) { Value = id; }
    public ElementId(BuiltInParameter parameterId) { Value = (long)parameterId; }
    public ElementId(BuiltInCategory categoryId) { Value = (long)categoryId; }
    public long Value { get; }
    public static ElementId InvalidElementId { get; } = new ElementId(-1L);

    public bool Equals(ElementId other) => other is not null && other.Value == Value;
    public override bool Equals(object obj) => Equals(obj as ElementId);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
    public override string ToString() => Value.ToString();
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
}
