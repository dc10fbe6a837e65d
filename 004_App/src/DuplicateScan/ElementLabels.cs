/*
 * Reads a Revit document to produce display text: sorted labels of the non-template sheets, the
 * views placed on a sheet, the elements a view collects, the ids referenced by tags and
 * dimensions, and readable category and element labels. Most API calls sit inside try/catch, which
 * turns a failure into false, an empty list, null or a fallback string, so one bad element does
 * not stop a scan. GetSheetLabels is built on GetNonTemplateSheets, and TryGet shields the
 * individual property reads inside GetElementLabel.
 */
namespace DuplicateScan;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using StringTable = App.Strings.StringTable;

// Revit document helpers: sheet listing, placed views, tag and dimension
// references, and readable element labels.
internal static partial class ElementLabels
{
    // Builds a sorted list of sheet number and name labels for all
    // non-template ViewSheets in the document.
    public static List<string> GetSheetLabels(Document document)
    {
        List<string> labels = new();
        foreach (ViewSheet sheet in GetNonTemplateSheets(document))
        {
            // A null number or name is replaced by the table's fallback string before formatting.
            labels.Add(RevitSchema.SheetLabel.Format(sheet.SheetNumber ?? StringTable.GetString113(), sheet.Name ?? StringTable.GetString113()));
        }

        // The ordinal, case-insensitive sort ignores culture. "A101" and "a101" compare equal, so
        // their relative order is not fixed.
        labels.Sort(StringComparer.OrdinalIgnoreCase);
        return labels;
    }

    private static IEnumerable<ViewSheet> GetNonTemplateSheets(Document document)
    {
        // The filter is lazy and runs during enumeration. A sheet whose IsTemplate throws counts
        // as excluded.
        return new FilteredElementCollector(document).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Where(sheet =>
        {
            try
            {
                return !sheet.IsTemplate;
            }
            catch
            {
                return false;
            }
        });
    }

    private static List<ElementId> GetPlacedViewIds(ViewSheet sheet)
    {
        try
        {
            // On failure the sheet is treated as having no placed views.
            return sheet.GetAllPlacedViews().ToList();
        }
        catch
        {
            return new();
        }
    }

    /// <summary>
    /// Runs nothing until enumerated, and a null id gives an empty sequence. The collector is
    /// copied into a list inside the try because C# forbids yield return inside a try block that
    /// has a catch.
    /// </summary>
    private static IEnumerable<Element> GetViewElements(Document document, ElementId viewId)
    {
        if (viewId == null)
        {
            yield break;
        }

        List<Element> elements;
        try
        {
            elements = new FilteredElementCollector(document, viewId).WhereElementIsNotElementType().Cast<Element>().ToList();
        }
        catch
        {
            yield break;
        }

        foreach (Element element in elements)
        {
            yield return element;
        }
    }

    /// <summary>
    /// Categories that GetCategoryLabel rejects, some written as raw negative values cast to the
    /// enum. The HashSet gives constant-time lookups.
    /// </summary>
    private static readonly HashSet<BuiltInCategory> ExcludedCategories = new()
    {
        BuiltInCategory.OST_TextNotes,
        BuiltInCategory.OST_GenericAnnotation,
        BuiltInCategory.OST_Dimensions,
        BuiltInCategory.OST_Grids,
        BuiltInCategory.OST_Levels,
        BuiltInCategory.OST_CLines,
        (BuiltInCategory)(-2000278),
        BuiltInCategory.OST_Cameras,
        BuiltInCategory.OST_SectionBox,
        BuiltInCategory.OST_Lines,
        BuiltInCategory.OST_DetailComponents,
        (BuiltInCategory)(-2000190),
        BuiltInCategory.OST_RasterImages,
        (BuiltInCategory)(-2000710),
        BuiltInCategory.OST_SpotElevations,
        BuiltInCategory.OST_RevisionClouds,
        (BuiltInCategory)(-2000193),
        (BuiltInCategory)(-2000570),
        BuiltInCategory.OST_TitleBlocks,
        BuiltInCategory.OST_Sheets,
        BuiltInCategory.OST_Views,
        (BuiltInCategory)(-2008043),
        (BuiltInCategory)(-2008015),
        (BuiltInCategory)(-2001001),
        (BuiltInCategory)(-2008101),
        (BuiltInCategory)(-2001352),
    };

    // Extracts the IDs of the elements a tag or dimension references.
    // Returns an empty sequence on any API error so callers don't need to
    // guard against reference exceptions.
    private static IEnumerable<long> GetTaggedIds(IndependentTag tag)
    {
        List<long> list = new();
        try
        {
            // Reads only local tagged ids and skips invalid ones. If an exception is thrown
            // partway, the ids already collected are still returned.
            foreach (ElementId taggedId in tag.GetTaggedLocalElementIds())
            {
                if (taggedId != ElementId.InvalidElementId)
                {
                    list.Add(taggedId.Value);
                }
            }
        }
        catch
        {
        }

        return list;
    }

    private static IEnumerable<long> GetReferencedIds(Dimension dimension)
    {
        List<long> list = new();
        try
        {
            // Follows the same rule as for tags: invalid references are skipped, and a partial
            // list survives an exception.
            foreach (Reference reference in dimension.References)
            {
                if (reference.ElementId != ElementId.InvalidElementId)
                {
                    list.Add(reference.ElementId.Value);
                }
            }
        }
        catch
        {
        }

        return list;
    }

    // Returns the category name of an element, or null when it has no
    // category, belongs to an excluded category, or its name is empty or
    // ends with the excluded suffix.
    private static string GetCategoryLabel(Element element)
    {
        try
        {
            Category category = element.Category;
            if (category == null)
            {
                return null;
            }

            // A category id that is not a built-in value casts to a number outside the set and
            // passes.
            BuiltInCategory bic = (BuiltInCategory)category.Id.Value;
            if (ExcludedCategories.Contains(bic))
            {
                return null;
            }

            string name = category.Name ?? StringTable.GetString113();
            if (name.Length == 0)
            {
                return null;
            }

            // The suffix test ignores case.
            if (name.EndsWith(StringTable.knk(), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return name;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Labels are chosen in this order: a non-blank named parameter for conduit, cable tray, pipe
    /// and duct runs; then family and type name for family instances; then family and type from the
    /// element type, or the type name alone; then the element name; and finally the ilj fallback. A
    /// family instance of family "Desk" with type "1500" gives "Desk", the hbo separator, then
    /// "1500".
    /// </summary>
    private static string GetElementLabel(Document document, Element element)
    {
        try
        {
            // An element without a category maps to 0, which matches none of the run categories.
            BuiltInCategory builtInCategory = (BuiltInCategory)(element.Category?.Id.Value ?? 0L);
            bool isRunElement = builtInCategory == BuiltInCategory.OST_Conduit
                || builtInCategory == BuiltInCategory.OST_CableTray
                || builtInCategory == BuiltInCategory.OST_FlexPipeCurves
                || builtInCategory == BuiltInCategory.OST_PipeCurves
                || builtInCategory == BuiltInCategory.OST_FlexDuctCurves
                || builtInCategory == BuiltInCategory.OST_DuctCurves;

            if (isRunElement)
            {
                Parameter parameter = element.LookupParameter(StringTable.hkr());
                string text = ((parameter != null && parameter.HasValue) ? parameter.AsString() : null);
                // A missing, empty or whitespace value falls through to the family-based labels.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }

            if (element is FamilyInstance familyInstance && familyInstance.Symbol != null)
            {
                return familyInstance.Symbol.FamilyName + StringTable.hbo() + familyInstance.Symbol.Name;
            }

            ElementId typeId = element.GetTypeId();
            if (typeId != ElementId.InvalidElementId)
            {
                if (document.GetElement(typeId) is ElementType elementType)
                {
                    string familyName = TryGet(() => elementType.FamilyName) ?? StringTable.GetString113();
                    string typeName = TryGet(() => elementType.Name) ?? StringTable.GetString113();
                    if (familyName.Length > 0 && typeName.Length > 0)
                    {
                        return familyName + StringTable.hbo() + typeName;
                    }

                    // A family name without a type name does not count as a label, so that case
                    // falls through to the element name.
                    if (typeName.Length > 0)
                    {
                        return typeName;
                    }
                }
            }

            return TryGet(() => element.Name) ?? StringTable.ilj();
        }
        catch
        {
            return StringTable.ilj();
        }
    }

    /// <summary>
    /// Returns the getter's value, or null on any exception, so callers can supply a fallback with
    /// ??.
    /// </summary>
    private static string TryGet(Func<string> getter)
    {
        try
        {
            return getter();
        }
        catch
        {
            return null;
        }
    }
}
