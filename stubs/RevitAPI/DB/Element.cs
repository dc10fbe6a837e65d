// Stand-in for the host API (Autodesk.Revit.DB): elements and their parameters, held in memory.
// The host program sets the settable members when it builds a document; the add-in reads them and
// changes parameter values inside a transaction.
using System.Globalization;

namespace Autodesk.Revit.DB;

public class Element
{
    public Element() { Parameters = new ParameterSet(this); }

    public ElementId Id { get; set; } = ElementId.InvalidElementId;
    public Document Document { get; internal set; }
    /// <summary>
    /// Setting Name, Pinned or the other settable members is neither recorded nor checked against
    /// an open transaction in this stub, while Revit refuses such changes to an element outside
    /// one.
    /// </summary>
    public virtual string Name { get; set; } = "";
    public Category Category { get; set; }
    public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
    public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
    public WorksetId WorksetId { get; set; } = new WorksetId(0);
    public CheckoutStatus CheckoutStatus { get; set; } = CheckoutStatus.NotOwned;
    public bool Pinned { get; set; }
    public Location Location { get; set; }
    /// <summary>The element's box in model coordinates, or null when it has none.</summary>
    public BoundingBoxXYZ BoundingBox { get; set; }
    /// <summary>The element's geometry objects; empty when it has none.</summary>
    public List<GeometryObject> Geometry { get; } = new List<GeometryObject>();
    public ParameterSet Parameters { get; }

    public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
    public bool IsValidObject => Document != null && Document.Contains(this);
    public ElementId GetTypeId() => TypeId;
    /// <summary>
    /// The view argument is ignored and the model box always comes back; Revit can give a box for
    /// that view, and gives the model box only when the view is null.
    /// </summary>
    public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;
    /// <summary>
    /// The options are ignored in this stub, while Revit uses them for the detail level, the view
    /// and whether references are computed in the geometry it returns.
    /// </summary>
    public GeometryElement get_Geometry(Options options) => Geometry.Count == 0 ? null : new GeometryElement(Geometry);
    /// <summary>The workset parameter is the element's workset itself (read-only for views and view-owned elements, or outside a workshared model).</summary>
    public Parameter get_Parameter(BuiltInParameter parameterId) => parameterId == BuiltInParameter.ELEM_PARTITION_PARAM
        ? new Parameter(WorksetDefinition, StorageType.Integer, WorksetId.IntegerValue, Document?.IsWorkshared != true || ViewSpecific || this is View) { Element = this }
        : Parameters.FirstOrDefault(p => p.Definition.BuiltInParameter == parameterId);
    private static readonly Definition WorksetDefinition = new Definition(BuiltInParameter.ELEM_PARTITION_PARAM, nameof(BuiltInParameter.ELEM_PARTITION_PARAM));
    public Parameter get_Parameter(Definition definition) => Parameters.FirstOrDefault(p => p.Definition == definition);
    public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);

    /// <summary>Puts the element on another level and moves it up by dz (feet), as the host does when its level or offset changes.</summary>
    internal void MoveVertically(ElementId levelId, double dz)
    {
        (ElementId level, Location location, BoundingBoxXYZ box, List<GeometryObject> geometry) = (LevelId, Location, BoundingBox, Geometry.ToList());
        Document.Modify(null, () => { LevelId = level; Location = location; BoundingBox = box; Geometry.Clear(); Geometry.AddRange(geometry); });
        var v = new XYZ(0, 0, dz);
        LevelId = levelId;
        if (Location is LocationPoint point) Location = new LocationPoint(point.Point + v);
        else if (Location is LocationCurve curve && curve.Curve is Line line) Location = new LocationCurve(Line.CreateBound(line.GetEndPoint(0) + v, line.GetEndPoint(1) + v));
        if (box != null) BoundingBox = new BoundingBoxXYZ { Min = box.Min + v, Max = box.Max + v };
        for (int i = 0; i < Geometry.Count; i++)
            if (Geometry[i] is Solid solid) Geometry[i] = new Solid(solid.Min + v, solid.Max + v);
    }
}

public class ParameterSet : IEnumerable<Parameter>
{
    private readonly Element _owner;
    private readonly List<Parameter> _list = new List<Parameter>();
    internal ParameterSet(Element owner) { _owner = owner; }
    public bool Insert(Parameter parameter)
    {
        parameter.Element = _owner;
        _list.Add(parameter);
        return true;
    }
    public IEnumerator<Parameter> GetEnumerator() => _list.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A parameter's name and identity: a built-in parameter, or a project/shared one with its own id.</summary>
public class Definition
{
    private static long _nextId = 1_000_000_000;
    private readonly ForgeTypeId _dataType;

    public Definition(BuiltInParameter builtInParameter, string name, ForgeTypeId dataType = null)
    {
        BuiltInParameter = builtInParameter;
        Name = name;
        Id = new ElementId(builtInParameter);
        _dataType = dataType;
    }

    public Definition(string name, ForgeTypeId dataType = null)
    {
        BuiltInParameter = BuiltInParameter.INVALID;
        Name = name;
        Id = new ElementId(Interlocked.Increment(ref _nextId));
        _dataType = dataType;
    }

    public string Name { get; }
    public BuiltInParameter BuiltInParameter { get; }
    internal ElementId Id { get; }
    /// <summary>The group the parameter is shown under (GroupTypeId); empty for ungrouped parameters.</summary>
    public ForgeTypeId GroupTypeId { get; set; } = new ForgeTypeId("");
    public ForgeTypeId GetDataType() => _dataType ?? new ForgeTypeId("");
    public ForgeTypeId GetGroupTypeId() => GroupTypeId;
}

/// <summary>A value of one storage type; doubles are in the host's internal units (feet).</summary>
public class Parameter
{
    private object _value;

    public Parameter(Definition definition, StorageType storageType, object value, bool isReadOnly = false)
    {
        Definition = definition;
        StorageType = storageType;
        _value = value;
        IsReadOnly = isReadOnly;
    }

    public Definition Definition { get; }
    public StorageType StorageType { get; }
    public bool IsReadOnly { get; }
    public Element Element { get; internal set; }
    public ElementId Id => Definition.Id;
    public bool HasValue => _value != null;

    public string AsString() => StorageType == StorageType.String ? (string)_value : null;
    public double AsDouble() => StorageType == StorageType.Double && _value != null ? Convert.ToDouble(_value, CultureInfo.InvariantCulture) : 0d;
    public int AsInteger() => StorageType == StorageType.Integer && _value != null ? Convert.ToInt32(_value, CultureInfo.InvariantCulture) : 0;
    public ElementId AsElementId() => StorageType == StorageType.ElementId ? _value as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;

    /// <summary>The value as shown to a user: a referenced element by its name, numbers invariantly.</summary>
    public string AsValueString()
    {
        if (_value == null) return null;
        switch (StorageType)
        {
            case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
            // The raw internal value in feet comes out, written invariantly; Revit formats it in
            // the document's display units and adds their symbol.
            case StorageType.Double: return AsDouble().ToString(CultureInfo.InvariantCulture);
            case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
            default: return AsString();
        }
    }

    public bool Set(int value) => SetValue(StorageType.Integer, value);
    public bool Set(string value) => SetValue(StorageType.String, value);

    /// <summary>A new level for the level the element stands on moves it by the difference of the two levels' elevations.</summary>
    public bool Set(ElementId value)
    {
        Level from = Element?.Document?.GetElement(AsElementId()) as Level;
        if (!SetValue(StorageType.ElementId, value)) return false;
        if (from != null && Element.LevelId == from.Id && Element.Document.GetElement(value) is Level to)
            Element.MoveVertically(to.Id, to.Elevation - from.Elevation);
        return true;
    }

    /// <summary>A new offset above the element's level moves it by the change.</summary>
    public bool Set(double value)
    {
        double old = AsDouble();
        if (!SetValue(StorageType.Double, value)) return false;
        if (LevelOffsets.Contains(Definition.BuiltInParameter)) Element.MoveVertically(Element.LevelId, value - old);
        return true;
    }

    private static readonly BuiltInParameter[] LevelOffsets =
        { BuiltInParameter.INSTANCE_ELEVATION_PARAM, BuiltInParameter.WALL_BASE_OFFSET, BuiltInParameter.RBS_OFFSET_PARAM };

    private bool SetValue(StorageType type, object value)
    {
        // A read-only parameter just gives false here, while Revit throws
        // InvalidOperationException for it.
        if (IsReadOnly || StorageType != type) return false;
        object old = _value;
        WorksetId oldWorkset = Element.WorksetId;
        bool moves = Definition.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM;
        Element.Document.Modify($"{Element.Id} '{Definition.Name}': {Show(old)} -> {Show(value)}", () => { _value = old; if (moves) Element.WorksetId = oldWorkset; });
        _value = value;
        if (moves) Element.WorksetId = new WorksetId((int)value);
        return true;
    }

    private static string Show(object value) => value == null ? "(none)" : Convert.ToString(value, CultureInfo.InvariantCulture);
}

public class Category
{
    public Category(BuiltInCategory builtInCategory, string name, CategoryType categoryType = CategoryType.Model)
    {
        BuiltInCategory = builtInCategory;
        Id = new ElementId(builtInCategory);
        Name = name;
        CategoryType = categoryType;
    }

    public BuiltInCategory BuiltInCategory { get; }
    public ElementId Id { get; }
    public string Name { get; }
    public CategoryType CategoryType { get; }
    public Category Parent { get; set; }
    public bool AllowsBoundParameters { get; set; }
    public bool HasMaterialQuantities { get; set; }
    public bool CanAddSubcategory { get; set; }

    public static Category GetCategory(Document document, BuiltInCategory builtInCategory) =>
        document.Settings.Categories.FirstOrDefault(c => c.BuiltInCategory == builtInCategory);
}

public abstract class Location { }

public class LocationPoint : Location
{
    public LocationPoint(XYZ point) { Point = point; }
    public XYZ Point { get; }
}

public class LocationCurve : Location
{
    public LocationCurve(Curve curve) { Curve = curve; }
    public Curve Curve { get; }
}

public class ElementType : Element
{
    public virtual string FamilyName { get; set; } = "";
}

public class Level : Element
{
    private double _elevation;

    /// <summary>Elevation in feet above the project base point; changing it on a level in a document is recorded in the open transaction.</summary>
    public double Elevation
    {
        get => _elevation;
        set
        {
            double old = _elevation;
            Document?.Modify($"{Id} '{Name}': elevation {old.ToString(CultureInfo.InvariantCulture)} -> {value.ToString(CultureInfo.InvariantCulture)}", () => _elevation = old);
            // Only the level's own value changes here; in Revit the elements placed on the level
            // move with it.
            _elevation = value;
        }
    }
}

public class Grid : Element
{
    /// <summary>The grid line, held as the grid's location curve (as a model file gives it).</summary>
    public Curve Curve { get => (Location as LocationCurve)?.Curve; set => Location = new LocationCurve(value); }
}

public static class ElementTransformUtils
{
    /// <summary>Moves an element's location point or line and its box by the vector, in the open transaction.</summary>
    public static void MoveElement(Document document, ElementId elementId, XYZ translation)
    {
        Element element = document.GetElement(elementId) ?? throw new ArgumentException("The element is not in the document.");
        Location location = element.Location;
        BoundingBoxXYZ box = element.BoundingBox;
        // Only elements located by a point or a straight line move here, and any other location
        // throws; Revit moves more kinds of element and moves their geometry too, which this stub
        // leaves where it was.
        Location moved = location switch
        {
            LocationPoint point => new LocationPoint(point.Point + translation),
            LocationCurve { Curve: Line line } => new LocationCurve(Line.CreateBound(line.GetEndPoint(0) + translation, line.GetEndPoint(1) + translation)),
            _ => throw new ArgumentException("The stand-in moves elements located by a point or a line only.")
        };
        document.Modify($"{element.Id} '{element.Name}': moved by {translation}", () => { element.Location = location; element.BoundingBox = box; });
        element.Location = moved;
        if (box != null) element.BoundingBox = new BoundingBoxXYZ { Min = box.Min + translation, Max = box.Max + translation, Transform = box.Transform };
    }
}

public class Family : Element
{
    public Category FamilyCategory { get; set; }
    public bool IsInPlace { get; set; }
    public FamilyPlacementType FamilyPlacementType { get; set; }
    public ISet<ElementId> GetFamilySymbolIds() =>
        new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));
}

public class FamilySymbol : ElementType
{
    public ElementId FamilyId { get; set; } = ElementId.InvalidElementId;
    public Family Family => Document?.GetElement(FamilyId) as Family;
    public override string FamilyName { get => Family?.Name ?? base.FamilyName; set => base.FamilyName = value; }
}

public class FamilyInstance : Element
{
    public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;
    public ElementId HostId { get; set; } = ElementId.InvalidElementId;
    public Element Host => Document?.GetElement(HostId);
    public ElementId SuperComponentId { get; set; } = ElementId.InvalidElementId;
    public Element SuperComponent => Document?.GetElement(SuperComponentId);
    public MEPModel MEPModel { get; set; }
}

public class Wall : Element { }
public class Floor : Element { }
public class Ceiling : Element { }
public class RoofBase : Element { }
public class CurveElement : Element { }
public class Group : Element { }

public class SpatialElement : Element { }

public class ProjectInfo : Element
{
    public string Number { get; set; }
    public string ClientName { get; set; }
    public string Address { get; set; }
    public string Author { get; set; }
    public string Status { get; set; }
    public string IssueDate { get; set; }
}

/// <summary>The project's placement: the transform from internal to shared coordinates.</summary>
public class ProjectLocation
{
    public Transform TotalTransform { get; set; } = Transform.Identity;
    public Transform GetTotalTransform() => TotalTransform;
}

public class BasePoint : Element
{
    /// <summary>True for the survey point, false for the project base point.</summary>
    public bool IsShared { get; set; }
    public XYZ Position { get; set; } = XYZ.Zero;
    public XYZ SharedPosition { get; set; } = XYZ.Zero;
    public static BasePoint GetProjectBasePoint(Document document) => document.Elements.OfType<BasePoint>().FirstOrDefault(b => !b.IsShared);
    public static BasePoint GetSurveyPoint(Document document) => document.Elements.OfType<BasePoint>().FirstOrDefault(b => b.IsShared);
}

public class ImageType : ElementType
{
    public string Path { get; set; }
    public ImageTypeSource Source { get; set; }
}

public class AreaVolumeSettings : Element
{
    public bool ComputeVolumes { get; set; }
    public static AreaVolumeSettings GetAreaVolumeSettings(Document document) => document.Elements.OfType<AreaVolumeSettings>().FirstOrDefault();
}

public class Reference
{
    public Reference(Element element) { ElementId = element.Id; }
    public ElementId ElementId { get; }
}
