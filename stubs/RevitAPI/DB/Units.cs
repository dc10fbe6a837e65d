// Stand-in for the host API (Autodesk.Revit.DB): unit and spec ids, the document's display units
// and the conversion between internal units (feet) and display units.
namespace Autodesk.Revit.DB;

public class ForgeTypeId : IEquatable<ForgeTypeId>
{
    public ForgeTypeId(string typeId) { TypeId = typeId; }
    public string TypeId { get; }
    public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId.GetHashCode();
}

public static class SpecTypeId
{
    public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
}

public static class UnitTypeId
{
    public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feetFractionalInches-1.0.0");
    public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
    public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
    public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters-1.0.1");

    /// <summary>Internal units per display unit, and the label the host shows for it.</summary>
    internal static readonly Dictionary<ForgeTypeId, (double Factor, string Label)> Known = new Dictionary<ForgeTypeId, (double, string)>
    {
        [Feet] = (1.0, "Feet"),
        [Millimeters] = (1 / 304.8, "Millimeters"),
        [Meters] = (1 / 0.3048, "Meters"),
        [SquareMeters] = (1 / 0.09290304, "Square meters"),
    };

    /// <summary>
    /// Only the four units in Known work in this stub; any other unit throws ArgumentException,
    /// whereas the host converts its other units too.
    /// </summary>
    internal static (double Factor, string Label) Lookup(ForgeTypeId unit) =>
        Known.TryGetValue(unit, out var entry) ? entry : throw new ArgumentException("Unknown unit: " + unit?.TypeId);
}

public static class UnitUtils
{
    public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitTypeId.Lookup(unitTypeId).Factor;
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitTypeId.Lookup(unitTypeId).Factor;
}

public static class LabelUtils
{
    public static string GetLabelForUnit(ForgeTypeId unitTypeId) => UnitTypeId.Lookup(unitTypeId).Label;
    /// <summary>
    /// Only two groups have labels here; any other group throws KeyNotFoundException, unlike the
    /// host, which labels every parameter group.
    /// </summary>
    public static string GetLabelForGroup(ForgeTypeId groupTypeId) => GroupTypeId.Labels[groupTypeId];
}

/// <summary>The groups a parameter is shown under; the empty id is the group of ungrouped parameters.</summary>
public static class GroupTypeId
{
    public static ForgeTypeId Electrical { get; } = new ForgeTypeId("autodesk.parameter.group:electrical-1.0.0");

    internal static readonly Dictionary<ForgeTypeId, string> Labels = new Dictionary<ForgeTypeId, string>
    {
        [new ForgeTypeId("")] = "Other",
        [Electrical] = "Electrical",
    };
}

/// <summary>The document's display unit per spec (lengths in millimetres by default).</summary>
public class Units
{
    private readonly Dictionary<ForgeTypeId, ForgeTypeId> _units = new Dictionary<ForgeTypeId, ForgeTypeId>
    {
        [SpecTypeId.Length] = UnitTypeId.Millimeters,
    };

    /// <summary>
    /// Only lengths have format options here; other specs with units throw, unlike the host.
    /// </summary>
    public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
        _units.TryGetValue(specTypeId, out ForgeTypeId unit) ? new FormatOptions(unit) : throw new ArgumentException("The spec has no units.");

}

public class FormatOptions
{
    private readonly ForgeTypeId _unit;
    public FormatOptions(ForgeTypeId unitTypeId) { _unit = unitTypeId; }
    public ForgeTypeId GetUnitTypeId() => _unit;
}

/// <summary>The project parameters bound in the document, by definition.</summary>
public class BindingMap
{
    private readonly List<Definition> _definitions = new List<Definition>();
    /// <summary>
    /// Nothing fills the list, so this stub's map is always empty.
    /// </summary>
    public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_definitions.ToList());
}

public class DefinitionBindingMapIterator
{
    private readonly List<Definition> _definitions;
    private int _index = -1;
    internal DefinitionBindingMapIterator(List<Definition> definitions) { _definitions = definitions; }
    public bool MoveNext() => ++_index < _definitions.Count;
    public Definition Key => _index >= 0 && _index < _definitions.Count ? _definitions[_index] : null;
}

/// <summary>Computes a room's solid: here the box the room occupies.</summary>
public class SpatialElementGeometryCalculator
{
    /// <summary>
    /// The document is ignored in this stub.
    /// </summary>
    public SpatialElementGeometryCalculator(Document document) { }
    public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement element)
    {
        BoundingBoxXYZ box = element.BoundingBox ?? throw new InvalidOperationException("The element is not bounded.");
        return new SpatialElementGeometryResults(new Solid(box.Min, box.Max));
    }
}

public class SpatialElementGeometryResults : IDisposable
{
    private readonly Solid _solid;
    internal SpatialElementGeometryResults(Solid solid) { _solid = solid; }
    public Solid GetGeometry() => _solid;
    public void Dispose() { }
}
