// Stand-in for the host API (Autodesk.Revit.DB): views, sheets, viewports, schedules, tags and
// dimensions, as elements of the in-memory document.
namespace Autodesk.Revit.DB;

public class View : Element
{
    public ViewType ViewType { get; set; }
    /// <summary>The view's scale: 100 draws it at 1:100 on a sheet.</summary>
    public int Scale { get; set; } = 100;
    public bool IsTemplate { get; set; }
    public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
    /// <summary>For a dependent view, the view it depends on.</summary>
    public ElementId PrimaryViewId { get; set; } = ElementId.InvalidElementId;
    public bool CropBoxActive { get; set; }
    public BoundingBoxXYZ CropBox { get; set; }
    public ElementId GetPrimaryViewId() => PrimaryViewId;

    /// <summary>
    /// Whether a model element shows in the view: a plan on a level shows what lies between its level
    /// and the next level up (the host's default view range), and only inside the active crop box.
    /// </summary>
    internal bool Shows(Element element)
    {
        if ((ViewType == ViewType.FloorPlan || ViewType == ViewType.CeilingPlan) && Document?.GetElement(LevelId) is Level level
            && element.BoundingBox is { } range)
        {
            double top = Document.Elements.OfType<Level>().Where(l => l.Elevation > level.Elevation).Select(l => l.Elevation).DefaultIfEmpty(double.MaxValue).Min();
            if (range.Min.Z >= top || range.Max.Z < level.Elevation || (range.Max.Z == level.Elevation && range.Min.Z < level.Elevation)) return false;
        }
        if (!CropBoxActive || CropBox == null) return true;
        BoundingBoxXYZ box = element.BoundingBox;
        if (box == null) return false;
        Transform toView = CropBox.Transform.Inverse;
        XYZ a = toView.OfPoint(box.Min), b = toView.OfPoint(box.Max);
        var min = new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        var max = new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        return new Outline(CropBox.Min, CropBox.Max).Intersects(min, max);
    }
}

public class View3D : View
{
    private bool _sectionBoxActive;
    private BoundingBoxXYZ _sectionBox;

    public bool IsSectionBoxActive
    {
        get => _sectionBoxActive;
        set
        {
            bool old = _sectionBoxActive;
            Document.Modify($"{Id} section box {(value ? "on" : "off")}", () => _sectionBoxActive = old);
            _sectionBoxActive = value;
        }
    }

    public void SetSectionBox(BoundingBoxXYZ box)
    {
        BoundingBoxXYZ old = _sectionBox;
        Document.Modify($"{Id} section box {box.Min} - {box.Max}", () => _sectionBox = old);
        _sectionBox = box;
    }

    /// <summary>Creates an isometric 3D view of the given view family type inside the open transaction.</summary>
    public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
    {
        if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type || type.ViewFamily != ViewFamily.ThreeDimensional)
            throw new ArgumentException("The view family type is not a 3D view type.");
        return (View3D)document.Create(new View3D { Name = "{3D}", ViewType = ViewType.ThreeD, TypeId = viewFamilyTypeId });
    }
}

/// <summary>A section view: its crop box holds the cut plane (the box's XY plane) and the far clip (Min.Z).</summary>
public class ViewSection : View
{
    /// <summary>
    /// Creates a section of the given section view family type inside the open transaction. The box's
    /// transform places the view (BasisX right, BasisY up, BasisZ toward the viewer); the host names it
    /// "Section N" with the first number no view uses.
    /// </summary>
    public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
    {
        if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type || type.ViewFamily != ViewFamily.Section)
            throw new ArgumentException("The view family type is not a section view type.");
        if (sectionBox.Min.X >= sectionBox.Max.X || sectionBox.Min.Y >= sectionBox.Max.Y || sectionBox.Min.Z >= sectionBox.Max.Z)
            throw new ArgumentException("The section box is empty.");
        var names = new HashSet<string>(document.Elements.OfType<View>().Select(v => v.Name), StringComparer.OrdinalIgnoreCase);
        int n = 1;
        while (names.Contains($"Section {n}")) n++;
        var view = (ViewSection)document.Create(new ViewSection
        {
            Name = $"Section {n}", ViewType = ViewType.Section, TypeId = viewFamilyTypeId, CropBox = sectionBox, CropBoxActive = true
        });
        Transform t = sectionBox.Transform;
        XYZ size = sectionBox.Max - sectionBox.Min;
        document.Modify(FormattableString.Invariant(
            $"{view.Id} cut through ({t.Origin.X:0.###}, {t.Origin.Y:0.###}, {t.Origin.Z:0.###}) along ({t.BasisX.X:0.###}, {t.BasisX.Y:0.###}, {t.BasisX.Z:0.###}), {size.X:0.###} x {size.Y:0.###} ft, depth {size.Z:0.###} ft"), null);
        return view;
    }

    /// <summary>A rename inside a transaction is a change of the model.</summary>
    public override string Name
    {
        get => base.Name;
        set
        {
            string old = base.Name;
            Document?.Modify($"{Id} renamed '{old}' -> '{value}'", () => base.Name = old);
            base.Name = value;
        }
    }
}

public class ViewFamilyType : ElementType
{
    public ViewFamily ViewFamily { get; set; }
}

public class ViewSheet : View
{
    public string SheetNumber { get; set; }
    public bool IsPlaceholder { get; set; }
    public ICollection<ElementId> GetAllViewports() =>
        Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();
    public ISet<ElementId> GetAllPlacedViews() =>
        new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
}

/// <summary>A view placed on a sheet; the sheet owns it.</summary>
public class Viewport : Element
{
    public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
    public ElementId SheetId { get => OwnerViewId; set => OwnerViewId = value; }
    /// <summary>The viewport's outline on the sheet, in sheet coordinates (feet).</summary>
    public Outline BoxOutline { get; set; }
    public Outline GetBoxOutline() => BoxOutline;
}

public class ViewSchedule : View
{
    public ScheduleDefinition Definition { get; } = new ScheduleDefinition();
}

public class ScheduleDefinition
{
    private readonly List<ScheduleField> _fields = new List<ScheduleField>();
    public IList<ScheduleFieldId> GetFieldOrder() => _fields.Select(f => f.FieldId).ToList();
    public ScheduleField GetField(ScheduleFieldId fieldId) => _fields.First(f => f.FieldId.IntegerValue == fieldId.IntegerValue);
}

public class ScheduleFieldId
{
    public ScheduleFieldId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
}

public class ScheduleField
{
    internal ScheduleField(ScheduleFieldId fieldId, ElementId parameterId) { FieldId = fieldId; ParameterId = parameterId; }
    public ScheduleFieldId FieldId { get; }
    public ElementId ParameterId { get; }
}

/// <summary>A schedule placed on a sheet; the sheet owns it.</summary>
public class ScheduleSheetInstance : Element
{
    public ElementId ScheduleId { get; set; } = ElementId.InvalidElementId;
}

public class IndependentTag : Element
{
    public ISet<ElementId> TaggedIds { get; } = new HashSet<ElementId>();
    public ISet<ElementId> GetTaggedLocalElementIds() => new HashSet<ElementId>(TaggedIds);
}

public class Dimension : Element
{
    public ReferenceArray References { get; } = new ReferenceArray();
}

public class ReferenceArray : IEnumerable<Reference>
{
    private readonly List<Reference> _list = new List<Reference>();
    public void Append(Reference reference) => _list.Add(reference);
    public IEnumerator<Reference> GetEnumerator() => _list.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
