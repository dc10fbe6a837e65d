/*
 * Read-only queries over a Revit document that tolerate elements whose properties throw. The
 * category helpers scan non-type, view-independent elements. One lists category names that have
 * material quantities, and another returns element ids whose category name is in a given list. The
 * name helpers build a "family + separator + type" label and find a level name, trying several
 * sources in turn. SafeGet turns a throwing getter into null, so callers can fall back with ??. On
 * failure, these methods return an empty list or a string from the string table instead of
 * throwing.
 */
using Autodesk.Revit.DB;
using App.Strings;

namespace App.Speech;

internal static class ElementHelpers
{
    public static List<string> GetMaterialCategoryNames(Document doc)
    {
        // SortedSet removes duplicates and sorts, both ignoring case, so the returned list is
        // already ordered.
        var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var element in new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent())
        {
            try
            {
                var category = element.Category;
                // Only categories with material quantities are listed; elements without a category
                // are skipped.
                if (category == null || !category.HasMaterialQuantities) continue;
                var name = category.Name ?? StringTable.GetString113();
                // A name that is empty, or that becomes empty through the fallback, is left out.
                if (name.Length > 0) names.Add(name);
            }
            catch { }
        }
        return names.ToList();
    }

    public static List<ElementId> GetElementIdsByCategoryNames(Document doc, List<string> categoryNames)
    {
        // Matching ignores case, so "walls" selects elements in the "Walls" category.
        var wanted = new HashSet<string>(categoryNames, StringComparer.OrdinalIgnoreCase);
        var ids = new List<ElementId>();
        foreach (var element in new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent())
        {
            try
            {
                var name = element.Category?.Name;
                // The ids come back in collector order, one per matching element.
                if (name != null && wanted.Contains(name)) ids.Add(element.Id);
            }
            catch { }
        }
        return ids;
    }

    internal static List<ElementId> GetPlacedViews(ViewSheet sheet)
    {
        // A sheet that throws yields an empty list instead of an exception.
        try { return sheet.GetAllPlacedViews().ToList(); }
        catch { return new List<ElementId>(); }
    }

    internal static List<ElementId> GetVisibleElementIds(Document doc, ElementId viewId, ElementIdSetFilter filter)
    {
        try
        {
            // Passing viewId limits the collector to elements visible in that view before the
            // caller's id filter is applied.
            return new FilteredElementCollector(doc, viewId)
                .WhereElementIsNotElementType()
                .WherePasses(filter)
                .ToElementIds()
                .ToList();
        }
        catch { return new List<ElementId>(); }
    }

    internal static string GetFamilyTypeName(Document doc, Element element)
    {
        try
        {
            // A family instance is labelled from its symbol, for example family "Desk" and type
            // "1200" joined by the separator string.
            if (element is FamilyInstance instance && instance.Symbol != null)
                return instance.Symbol.FamilyName + StringTable.GetString1340() + instance.Symbol.Name;

            var typeId = element.GetTypeId();
            // Other elements fall back to their type element, if the type id resolves to an
            // ElementType.
            if (typeId != ElementId.InvalidElementId && doc.GetElement(typeId) is ElementType type)
            {
                var family = SafeGet(() => type.FamilyName) ?? StringTable.GetString113();
                var name = SafeGet(() => type.Name) ?? StringTable.GetString113();
                // A family and a type name give the joined label; a type name alone is returned as
                // it is.
                if (family.Length > 0 && name.Length > 0) return family + StringTable.GetString1340() + name;
                if (name.Length > 0) return name;
            }
            // Last resort is the element's own name, then the string-table default.
            return SafeGet(() => element.Name) ?? StringTable.GetString2271();
        }
        catch { return StringTable.GetString2271(); }
    }

    internal static string GetLevelName(Document doc, Element element)
    {
        try
        {
            var levelId = element.LevelId;
            // A valid LevelId wins; the parameters below are read only when the element has no
            // direct level.
            if (levelId != ElementId.InvalidElementId)
                return SafeGet(() => doc.GetElement(levelId)?.Name) ?? StringTable.GetString113();

            // Parameters are tried in this order, and the first one that exists is used even if it
            // holds no value.
            var parameter = element.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM)
                ?? element.get_Parameter(BuiltInParameter.SCHEDULE_LEVEL_PARAM)
                ?? element.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
            // Only an element-id parameter with a value can point at a level element.
            if (parameter != null && parameter.HasValue && parameter.StorageType == StorageType.ElementId)
                return SafeGet(() => doc.GetElement(parameter.AsElementId())?.Name) ?? StringTable.GetString113();

            return StringTable.GetString113();
        }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>
    /// Swallows any exception from the getter and returns null, so the caller's ?? fallback
    /// applies.
    /// </summary>
    private static string? SafeGet(Func<string?> getter)
    {
        try { return getter(); }
        catch { return null; }
    }
}
