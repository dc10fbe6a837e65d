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
    /// Moves each element that the options pick to the workset options.Index through
    /// TrySetWorkset, inside the caller's open transaction. Elements already on that workset are
    /// passed over. Returns how many moved and how many refused the move.
    /// </summary>
    public static (int Moved, int Refused) AssignWorksets(Autodesk.Revit.DB.Document doc,
        System.Collections.Generic.IEnumerable<Autodesk.Revit.DB.Element> elements, FilterOptions options) {
        int moved = 0, refused = 0;
        foreach (Autodesk.Revit.DB.Element el in elements) {
            if (el.WorksetId.IntegerValue == options.Index || !Picks(doc, el, options)) continue;
            if (TrySetWorkset(el, options.Index.Value)) moved++;
            else refused++;
        }
        return (moved, refused);
    }

    /// <summary>
    /// Category: an element of the category whose name holds Title (any name when blank) and, when
    /// parameters are named, one of them reads Path. Family: its family (else type) name reads
    /// Path. Parameter: one of the named parameters reads Path. Source: an element on the workset
    /// named Title when IsEnabled, else any element. Texts compare ignoring case.
    /// </summary>
    private static bool Picks(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element el, FilterOptions options) {
        System.Func<string, bool> reads = value => string.Equals(value, options.Path, System.StringComparison.OrdinalIgnoreCase);
        switch (options.Mode) {
            case ViewProxies.FilterMode.Category:
                return el.Category?.Name == options.Category
                    && ReadName(el).IndexOf(options.Title ?? string.Empty, System.StringComparison.OrdinalIgnoreCase) >= 0
                    && (options.Names.Count == 0 || options.Names.Any(n => reads(ReadParameter(doc, el, n))));
            case ViewProxies.FilterMode.Family:
                return reads(ReadCategory(doc, el));
            case ViewProxies.FilterMode.Parameter:
                return options.Names.Any(n => reads(ReadParameter(doc, el, n)));
            default:
                return !options.IsEnabled || doc.GetWorksetTable().GetWorkset(el.WorksetId)?.Name == options.Title;
        }
    }

    /// <summary>
    /// The grouping page's data. The model's elements (not types) of model categories are bucketed
    /// by user workset (in name order, each counted live) and by category (in name order); each
    /// bucket lists their names with counts, and each name gets its family with the worksets and
    /// categories its elements sit in. Elements on no user workset are counted as NoWorkset.
    /// </summary>
    public static (Reporting2.ModelManifest Manifest, System.Collections.Generic.List<Reporting2.ListItem> Worksets,
        System.Collections.Generic.List<Reporting2.ListItem> Categories, System.Collections.Generic.List<Reporting2.FamilyEntry> Families)
        GroupElements(Autodesk.Revit.DB.Document doc) {
        System.Collections.Generic.Dictionary<int, int> counts = LiveWorksetCounts(doc);
        System.Collections.Generic.List<Workset> worksets = UserWorksets(doc);
        var elements = new Autodesk.Revit.DB.FilteredElementCollector(doc).WhereElementIsNotElementType()
            .Where(e => e.Category?.CategoryType == Autodesk.Revit.DB.CategoryType.Model).ToList();
        int CountOn(Workset w) => counts.TryGetValue(w.Id.IntegerValue, out int n) ? n : 0;
        Reporting2.ListItem Bucket(string name, int count, System.Collections.Generic.IEnumerable<Autodesk.Revit.DB.Element> members) =>
            new Reporting2.ListItem {
                Name = name, Count = count,
                Items = members.GroupBy(ReadName).OrderBy(g => g.Key, System.StringComparer.OrdinalIgnoreCase)
                    .Select(g => new Reporting2.LabelEntry { Label = g.Key, Count = g.Count() }).ToList()
            };
        var byWorkset = worksets.Select(w => Bucket(w.Name, CountOn(w), elements.Where(e => e.WorksetId.Equals(w.Id)))).ToList();
        var byCategory = elements.GroupBy(e => e.Category.Name).OrderBy(g => g.Key, System.StringComparer.OrdinalIgnoreCase)
            .Select(g => Bucket(g.Key, g.Count(), g)).ToList();
        var families = elements.GroupBy(ReadName).OrderBy(g => g.Key, System.StringComparer.OrdinalIgnoreCase)
            .Select(g => new Reporting2.FamilyEntry {
                Label = g.Key, Family = ReadCategory(doc, g.First()) ?? string.Empty, Count = g.Count(),
                Worksets = worksets.Where(w => g.Any(e => e.WorksetId.Equals(w.Id))).Select(w => w.Name).ToList(),
                Categories = g.Select(e => e.Category.Name).Distinct().ToList()
            }).ToList();
        int total = counts.Values.Sum();
        var manifest = new Reporting2.ModelManifest { ModelName = doc.Title, ElementCount = total, NoWorkset = total - worksets.Sum(CountOn) };
        return (manifest, byWorkset, byCategory, families);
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
