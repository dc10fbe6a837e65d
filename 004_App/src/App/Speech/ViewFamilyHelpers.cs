/*
 * Helpers for section-view types and element naming. Name lookups fall back to a string-table
 * value when a name is null or throws. FillTypeNames copies family and type names into an
 * ElementRecord.
 */
using Autodesk.Revit.DB;
using App.Strings;

namespace App.Speech;

internal static class ViewFamilyHelpers
{
    /// <summary>
    /// Revit's internal lengths are in feet, so 1000 mm / 304.8 ≈ 3.281 ft.
    /// </summary>
    public const double MillimetersPerFoot = 304.8;

    public delegate void StatusCallback(string message, double fraction);

    public static List<ViewFamilyType> GetSectionViewTypes(Document doc)
    {
        // Sections are chosen by their ViewFamily and ordered by name, ignoring case.
        return new FilteredElementCollector(doc)
            .OfClass(typeof(ViewFamilyType))
            .Cast<ViewFamilyType>()
            .Where(t => t.ViewFamily == ViewFamily.Section)
            .OrderBy(t => GetElementName(t), StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static string GetElementName(Element element)
    {
        try { return element.Name ?? StringTable.GetString113(); }
        catch { return StringTable.GetString113(); }
    }

    private static void FillTypeNames(Document doc, Element element, ViewProxies.ElementRecord record)
    {
        try
        {
            // When the type id does not resolve to an ElementType, the record gets only a type
            // name, taken from the element itself.
            if (doc.GetElement(element.GetTypeId()) is ElementType type)
            {
                record.SetFamilyName(type.FamilyName ?? StringTable.GetString113());
                record.SetTypeName(GetElementName(type));
            }
            else
            {
                record.SetTypeName(GetElementName(element));
            }
        }
        catch { }
    }

    private static string GetViewName(View view)
    {
        try { return view.Name ?? StringTable.GetString113(); }
        catch { return StringTable.GetString113(); }
    }
}
