/*
 * Shared helpers for the model checks on a Revit document. They collect elements by class or
 * category and filter levels, views, sheets and in-use types. They also convert level elevations
 * to millimetres in a chosen coordinate system, count solid edges and read parameter values. Most
 * Revit calls sit in try/catch, so an element that throws gets a default value instead of stopping
 * the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;

namespace App.Speech;

internal static partial class ModelChecks
{
    /// <summary>
    /// Revit stores lengths in feet, so multiplying by this gives millimetres: 10 ft becomes 3048
    /// mm.
    /// </summary>
    private const double FeetToMm = 304.8;
    private static readonly HashSet<ViewType> PlacementViewTypes;
    private const string FamiliesUnavailableMessage = "Families could not be opened in this model (linked models are read-only) - run the tool from inside that model to check its families.";
    private static readonly string[] ReservedNames;
    private static readonly (BuiltInParameter Parameter, string Label)[] RequiredParameters;
    private static readonly HashSet<string> PlaceholderValues;

    private static long Id(Element e) => e.Id.Value;
    private static string Num(double d) => d.ToString("0.###");
    private static string Q(string s) => "\"" + s + "\"";
    private static IEnumerable<T> Typed<T>(Document d) where T : Element
        => new FilteredElementCollector(d).OfClass(typeof(T)).Cast<T>();
    private static IList<Element> OfCat(Document d, BuiltInCategory c)
        => new FilteredElementCollector(d).OfCategory(c).WhereElementIsNotElementType().ToElements();
    private static bool HasCat(Element e, BuiltInCategory c) => e.Category != null && e.Category.Id.Value == (long)c;

    /// <summary>
    /// Splitting with a null separator array splits on any whitespace and drops the empty runs. The
    /// pieces are joined with underscores and lowercased, so "  Level  01 Ground" gives
    /// "level_01_ground" and null gives "".
    /// </summary>
    private static string Norm(string name)
        => string.Join("_", (name ?? "").Split(default(char[]), StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

    private static string CoordinateLabel(string kind) => kind switch
    {
        "unshifted" => StringTable.GetString1474(),
        "true" => StringTable.GetString2569(),
        _ => StringTable.GetString2570(),
    };

    /// <summary>
    /// "true" converts the raw elevation. "unshifted" first passes it through
    /// SharedCoordinateHelper.InverseElevation. Any other value measures from the project base
    /// point's Z, or from 0 if there is none. For example, 12 ft with the base point at 2 ft gives
    /// 10 ft, which is 3048 mm.
    /// </summary>
    public static double ElevationIn(Level lvl, Document doc, string coordinateSystem)
    {
        double ft = lvl.Elevation;
        if (coordinateSystem == "true")
        {
            return ft * FeetToMm;
        }
        if (coordinateSystem == "unshifted")
        {
            return SharedCoordinateHelper.InverseElevation(doc, ft) * FeetToMm;
        }
        var pbp = BasePoint.GetProjectBasePoint(doc);
        double baseElevation = pbp?.Position.Z ?? 0.0;
        return (ft - baseElevation) * FeetToMm;
    }

    public static List<Level> FilterLevelsByWorkset(Document doc, Embedded.AuditConfig config, out int skipped)
    {
        // The substrings are lowercased once here, and workset names are lowercased below, so the
        // match ignores case.
        var skipWorksets = config.WorksetSkipSubstrings.Select(s => s.ToLowerInvariant()).ToList();
        var all = Typed<Level>(doc).ToList();
        var kept = new List<Level>();
        skipped = 0;

        // A document without worksharing has no workset table, so every level is kept and skipped
        // stays 0.
        WorksetTable table = doc.IsWorkshared ? doc.GetWorksetTable() : null;
        foreach (var lvl in all)
        {
            if (table != null && skipWorksets.Count > 0)
            {
                string wsname = "";
                // If the lookup throws, the name stays empty, and an empty name only matches an
                // empty skip substring.
                try { wsname = table.GetWorkset(lvl.WorksetId)?.Name?.ToLowerInvariant() ?? ""; } catch { /* name unavailable */ }
                if (skipWorksets.Any(sk => wsname.Contains(sk)))
                {
                    skipped++;
                    continue;
                }
            }
            kept.Add(lvl);
        }
        return kept;
    }

    /// <summary>
    /// Excludes templates, views whose type is in PlacementViewTypes, and views whose name starts
    /// with a string-table prefix, ignoring case.
    /// </summary>
    private static IEnumerable<View> UsableViews(Document d)
        => Typed<View>(d).Where(v => !v.IsTemplate
            && !PlacementViewTypes.Contains(v.ViewType)
            && !(v.Name ?? "").StartsWith(StringTable.GetString3935(), StringComparison.OrdinalIgnoreCase));

    private static bool ContainsIgnoreCase(string text, string fragment)
        => (text ?? "").IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0;

    internal static long CountEdges(GeometryElement geometry)
    {
        long count = 0L;
        foreach (GeometryObject obj in geometry)
        {
            if (obj is Solid solid)
            {
                // Each edge of a solid counts twice, so a solid with 12 edges adds 24.
                count += solid.Edges.Size * 2L;
            }
            else if (obj is GeometryInstance instance)
            {
                // Recurses into the instance's geometry, and an instance that throws adds nothing
                // without stopping the count.
                try { count += CountEdges(instance.GetInstanceGeometry()); } catch { }
            }
        }
        return count;
    }

    /// <summary>
    /// Only a trailing '*' acts as a wildcard, so "Level*" matches "level 2". Any other pattern
    /// needs an exact match that ignores case, and a '*' anywhere else is taken literally.
    /// </summary>
    private static bool MatchesWildcard(string name, string pattern)
    {
        if (!pattern.EndsWith('*'))
        {
            return string.Equals(name, pattern, StringComparison.OrdinalIgnoreCase);
        }
        return name.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<ViewSheet> RealSheets(Document d)
        => Typed<ViewSheet>(d).Where(s => !s.IsPlaceholder);

    /// <summary>
    /// Runs in two passes: it collects the type ids of all non-type elements, then keeps the
    /// element types whose id is in that set. Elements whose GetTypeId throws are ignored.
    /// </summary>
    private static List<ElementType> UsedTypes(Document d)
    {
        var typeIdsInUse = new HashSet<long>();
        foreach (Element element in new FilteredElementCollector(d).WhereElementIsNotElementType())
        {
            try
            {
                ElementId typeId = element.GetTypeId();
                if (typeId != null && typeId != ElementId.InvalidElementId)
                {
                    typeIdsInUse.Add(typeId.Value);
                }
            }
            catch { }
        }
        return new FilteredElementCollector(d).WhereElementIsElementType().OfType<ElementType>()
            .Where(t => typeIdsInUse.Contains(t.Id.Value)).ToList();
    }

    private static string TypeLabel(ElementType type)
    {
        if (!string.IsNullOrEmpty(type.FamilyName))
        {
            return type.FamilyName + StringTable.GetString126() + type.Name;
        }
        return type.Name;
    }

    /// <summary>
    /// Checks whether the image path or name ends with a string-table suffix and whether its source
    /// is Import. A null image gives (false, false), and a property that throws leaves its flag
    /// false.
    /// </summary>
    private static (bool HasSuffix, bool IsImported) DescribeImage(ImageType image)
    {
        if (image == null)
        {
            return (false, false);
        }
        string path = "";
        try { path = image.Path ?? ""; } catch { }
        string suffix = StringTable.GetString2908();
        bool hasSuffix = path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
            || (image.Name ?? "").EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        bool isImported = false;
        try { isImported = image.Source == ImageTypeSource.Import; } catch { }
        return (hasSuffix, isImported);
    }

    internal static string BoolToText(bool value)
        => value ? StringTable.GetString2695() : StringTable.GetString2704();

    /// <summary>
    /// Counts as filled when the parameter exists and has a value. Strings must contain
    /// non-whitespace text, element ids must not be InvalidElementId, and any other storage type
    /// counts as filled. Any exception returns false.
    /// </summary>
    internal static bool HasNonEmptyParameter(Element e, Definition definition)
    {
        try
        {
            Parameter p = e.get_Parameter(definition);
            if (p == null || !p.HasValue)
            {
                return false;
            }
            switch (p.StorageType)
            {
                case StorageType.String:
                    return !string.IsNullOrWhiteSpace(p.AsString());
                case StorageType.ElementId:
                    return p.AsElementId() != ElementId.InvalidElementId;
                default:
                    return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A missing parameter or a null AsString result gives an empty string, and other text is
    /// trimmed.
    /// </summary>
    internal static string GetParameterText(Element e, BuiltInParameter parameter)
        => (e.get_Parameter(parameter)?.AsString() ?? "").Trim();
}
