using System.IO;
using System.IO.Compression;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace App.Speech;

/// <summary>
/// Data-collection helpers for the Worksets command.
/// </summary>
internal static class WorksetHelpers
{
    public sealed class FilterOptions
    {
        public ViewProxies.FilterMode Mode { get; set; }

        public string Title { get; set; }

        public System.Collections.Generic.List<string> Names { get; set; }

        public string Category { get; set; }

        public string Path { get; set; }

        public bool IsEnabled { get; set; }

        public ViewProxies.LayerMode Layer { get; set; }

        public int? Index { get; set; }

        public bool IsHidden { get; set; }
    }

    /// <summary>Live count of every element that currently sits on each workset id.</summary>
    private static System.Collections.Generic.Dictionary<int, int> LiveWorksetCounts(
        Autodesk.Revit.DB.Document doc) {
        // Counts are keyed by the workset's integer id; elements whose workset cannot be read are
        // skipped rather than aborting the count.
        var counts = new System.Collections.Generic.Dictionary<int, int>();
        foreach (Autodesk.Revit.DB.Element el in
                 new Autodesk.Revit.DB.FilteredElementCollector(doc).WhereElementIsNotElementType()) {
            try {
                int key = el.WorksetId.IntegerValue;
                counts[key] = counts.TryGetValue(key, out int prev) ? prev + 1 : 1;
            }
            catch { }
        }
        return counts;
    }

    /// <summary>User workset (kind=UserWorkset) collector ordered by name.</summary>
    private static System.Collections.Generic.List<Workset> UserWorksets(Autodesk.Revit.DB.Document doc) =>
        new Autodesk.Revit.DB.FilteredWorksetCollector(doc)
            .OfKind(Autodesk.Revit.DB.WorksetKind.UserWorkset)
            .ToWorksets()
            .OrderBy(w => w.Name, System.StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Any exception from the API is swallowed and reported as null, so callers must treat null as
    /// "unknown".
    /// </summary>
    private static string ReadCategory(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element el) {
        // Family instances use their family's name; other elements use the
        // type name, else the category name when a type exists, else null.
        try {
            if (el is Autodesk.Revit.DB.FamilyInstance fi)
                return fi.Symbol?.Family?.Name;
            Autodesk.Revit.DB.Element type = doc.GetElement(el.GetTypeId());
            string typeName = type?.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString();
            return !string.IsNullOrEmpty(typeName) ? typeName : type != null ? el.Category?.Name : null;
        } catch { return null; }
    }

    private static string ReadParameter(
        Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element el, string name)
    {
        // The type prefix routes the lookup to the element's type; Substring(10) and Substring(6)
        // assume the instance and type prefixes are exactly 10 and 6 characters long.
        bool typeLevel = name.StartsWith(StringTable.GetString132(), System.StringComparison.Ordinal);
        string pureName = name.StartsWith(StringTable.GetString133(), System.StringComparison.Ordinal) ? name.Substring(10)
            : typeLevel ? name.Substring(6)
            : name;
        try {
            Autodesk.Revit.DB.Element target = typeLevel
                ? doc.GetElement(el.GetTypeId())
                : el;
            Autodesk.Revit.DB.Parameter p = target?.LookupParameter(pureName);
            // Missing parameters, parameters without a value and lookup failures all return the
            // same placeholder string.
            if (p is null || !p.HasValue) return StringTable.GetString113();
            // String values win; other storage types fall back to their display string, then the
            // placeholder.
            return p.AsString() ?? p.AsValueString() ?? StringTable.GetString113();
        } catch { return StringTable.GetString113(); }
    }

    /// <summary>
    /// Returns false instead of throwing when the workset parameter is absent, read-only, rejects
    /// the value or the call fails; the caller must already hold an open transaction.
    /// </summary>
    private static bool TrySetWorkset(Autodesk.Revit.DB.Element el, int worksetId)
    {
        try
        {
            Autodesk.Revit.DB.Parameter p = el.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ELEM_PARTITION_PARAM);
            return p is not null && !p.IsReadOnly && p.Set(worksetId);
        }
        catch { return false; }
    }

    private static string ReadName(Autodesk.Revit.DB.Element el)
    {
        try { return el.Name ?? StringTable.GetString113(); }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>
    /// Sorted names of the model categories that have at least one element.
    /// </summary>
    public static System.Collections.Generic.List<string> GetCategoryNames(Autodesk.Revit.DB.Document doc) {
        var names = new System.Collections.Generic.SortedSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (Autodesk.Revit.DB.Element el in
                 new Autodesk.Revit.DB.FilteredElementCollector(doc).WhereElementIsNotElementType()) {
            string n = el.Category?.Name;
            // Skip null/empty and non-model categories.
            if (n is null or { Length: 0 }) continue;
            // Annotation and other non-model categories are excluded even when they have a name.
            if (el.Category?.CategoryType != Autodesk.Revit.DB.CategoryType.Model) continue;
            names.Add(n);
        }
        return names.ToList();
    }

    /// <summary>
    /// Instance parameter names of the elements in the source category plus the
    /// parameter names of their types, each marked with its own prefix.
    /// </summary>
    public static System.Collections.Generic.List<string> GetParameterNames(
        Autodesk.Revit.DB.Document doc, string sourceCategory) {
        var names = new System.Collections.Generic.SortedSet<string>(System.StringComparer.OrdinalIgnoreCase);
        // Records each type once so its parameters are read only for the first instance of that
        // type.
        var typeIdsSeen = new System.Collections.Generic.HashSet<long>();
        // Stop after 200 matching elements once a type has been seen.
        int scanned = 0;
        const int cap = 200;
        foreach (Autodesk.Revit.DB.Element el in
                 new Autodesk.Revit.DB.FilteredElementCollector(doc)
                     .WhereElementIsNotElementType()
                     .Where(e => string.Equals(e.Category?.Name, sourceCategory, System.StringComparison.Ordinal))) {
            foreach (Autodesk.Revit.DB.Parameter p in el.Parameters) {
                string name = p.Definition?.Name;
                // Instance names get the instance prefix so they stay distinct from type names
                // with the same text.
                if (!string.IsNullOrEmpty(name)) names.Add(StringTable.GetString133() + name);
            }
            // Union in the type-level parameters once per type.
            try {
                Autodesk.Revit.DB.ElementId typeId = el.GetTypeId();
                if (typeId != Autodesk.Revit.DB.ElementId.InvalidElementId && typeIdsSeen.Add(typeId.Value)) {
                    Autodesk.Revit.DB.Element type = doc.GetElement(typeId);
                    if (type is not null) {
                        foreach (Autodesk.Revit.DB.Parameter tp in type.Parameters) {
                            string tn = tp.Definition?.Name;
                            if (!string.IsNullOrEmpty(tn)) names.Add(StringTable.GetString132() + tn);
                        }
                    }
                }
            } catch { }
            // If no element had a readable type, scanning continues past the cap until one does or
            // the category runs out.
            if (++scanned >= cap && typeIdsSeen.Count > 0) break;
        }
        return names.ToList();
    }

    /// <summary>
    /// Returns (id, name) pairs in name order, ignoring case.
    /// </summary>
    public static System.Collections.Generic.List<(int, string)> GetWorksetPairs(Autodesk.Revit.DB.Document doc) {
        // Non-workshared documents have no user worksets.
        if (!doc.IsWorkshared) return new System.Collections.Generic.List<(int, string)>();
        return UserWorksets(doc).Select(w => (w.Id.IntegerValue, w.Name)).ToList();
    }
}
