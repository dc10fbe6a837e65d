// Stand-in for the host API (Autodesk.Revit.DB): the element collector and the element filters
// the add-in uses, evaluated over the in-memory document.
namespace Autodesk.Revit.DB;

/// <summary>Collects a document's elements (in id order) and narrows them by each filter applied.</summary>
public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _elements;

    public FilteredElementCollector(Document document) { _elements = document.Elements; }

    /// <summary>The elements visible in a view: those it owns, and for a non-sheet view the model elements it shows.</summary>
    public FilteredElementCollector(Document document, ElementId viewId)
    {
        View view = document.GetElement(viewId) as View ?? throw new ArgumentException("The id is not a view.", nameof(viewId));
        _elements = document.Elements.Where(e => e.OwnerViewId == viewId
            || (!e.ViewSpecific && e is not ElementType && e is not View && view is not ViewSheet && e.Category != null && view.Shows(e)));
    }

    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
    {
        var ids = new HashSet<ElementId>(elementIds);
        _elements = document.Elements.Where(e => ids.Contains(e.Id));
    }

    private FilteredElementCollector Where(Func<Element, bool> predicate) { _elements = _elements.Where(predicate); return this; }

    /// <summary>
    /// Any type passes here through IsInstanceOfType, while Revit throws for classes it cannot
    /// filter on natively, such as Room.
    /// </summary>
    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
    public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.BuiltInCategory == category);
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category?.Id == categoryId);
    public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
    public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => !e.ViewSpecific);
    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
    public IList<Element> ToElements() => _elements.ToList();
    public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
    public Element FirstElement() => _elements.FirstOrDefault();
    public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class ElementFilter
{
    public abstract bool PassesFilter(Element element);
}

public class ElementLevelFilter : ElementFilter
{
    private readonly ElementId _levelId;
    public ElementLevelFilter(ElementId levelId) { _levelId = levelId; }
    public override bool PassesFilter(Element element) => element.LevelId == _levelId;
}

public class ElementIdSetFilter : ElementFilter
{
    private readonly HashSet<ElementId> _ids;
    public ElementIdSetFilter(ICollection<ElementId> ids) { _ids = new HashSet<ElementId>(ids); }
    public override bool PassesFilter(Element element) => _ids.Contains(element.Id);
}

/// <summary>Passes elements whose box meets the outline.</summary>
public class BoundingBoxIntersectsFilter : ElementFilter
{
    private readonly Outline _outline;
    public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
    public override bool PassesFilter(Element element) =>
        element.BoundingBox is { } box && _outline.Intersects(box.Min, box.Max);
}

/// <summary>Passes elements whose box meets the (box) solid.</summary>
public class ElementIntersectsSolidFilter : ElementFilter
{
    private readonly Solid _solid;
    public ElementIntersectsSolidFilter(Solid solid) { _solid = solid; }
    /// <summary>
    /// Only the element's box and the solid's box are compared here, while Revit tests the
    /// element's geometry against the solid itself, so elements whose boxes overlap but whose
    /// shapes do not still pass.
    /// </summary>
    public override bool PassesFilter(Element element) =>
        element.BoundingBox is { } box && new Outline(_solid.Min, _solid.Max).Intersects(box.Min, box.Max);
}

public class ElementParameterFilter : ElementFilter
{
    private readonly List<FilterRule> _rules;
    public ElementParameterFilter(FilterRule rule) { _rules = new List<FilterRule> { rule }; }
    public IList<FilterRule> GetRules() => _rules.ToList();
    public override bool PassesFilter(Element element) => _rules.All(r => r.Matches(element));
}

public abstract class ElementLogicalFilter : ElementFilter
{
    public abstract IList<ElementFilter> GetFilters();
}

/// <summary>A rule on one parameter: here, that its element id equals a value.</summary>
public class FilterRule
{
    private readonly ElementId _parameterId;
    private readonly ElementId _value;
    internal FilterRule(ElementId parameterId, ElementId value) { _parameterId = parameterId; _value = value; }
    public ElementId GetRuleParameter() => _parameterId;
    internal bool Matches(Element element) =>
        element.Parameters.Any(p => p.Id == _parameterId && p.StorageType == StorageType.ElementId && p.AsElementId() == _value);
}

public static class ParameterFilterRuleFactory
{
    /// <summary>
    /// Only element-id equality exists in this stub; Revit's factory also builds rules on string,
    /// integer and double values.
    /// </summary>
    public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new FilterRule(parameter, value);
}

/// <summary>A saved view filter element holding its filter.</summary>
public class ParameterFilterElement : Element
{
    public ElementFilter ElementFilter { get; set; }
    public ElementFilter GetElementFilter() => ElementFilter;
}
