using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Strings;
using Autodesk.Revit.DB;

namespace App.Speech;

/// <summary>
/// View/sheet usage queries: which view types exist, how many views are
/// dependent views, and which sheets each view is placed on.
/// </summary>
internal static partial class ViewSheetHelper
{
    /// <summary>
    /// View types that are never listed: browsers, sheets and internal views.
    /// Templates are skipped separately.
    /// </summary>
    private static readonly HashSet<ViewType> Excluded = new()
    {
        ViewType.Undefined, ViewType.DrawingSheet, ViewType.ProjectBrowser,
        ViewType.SystemBrowser, ViewType.Internal
    };

    /// <summary>
    /// Templates are dropped whatever their view type.
    /// </summary>
    private static bool IsExcluded(View v)
    {
        if (v.IsTemplate) return true;
        return Excluded.Contains(v.ViewType);
    }

    /// <summary>Splits an enum name into words, e.g. "FloorPlan" → "Floor Plan".</summary>
    private static string Label(string name)
    {
        // Capacity leaves room for a few inserted spaces.
        var sb = new StringBuilder(name.Length + 6);
        for (int i = 0; i < name.Length; i++)
        {
            // Space only at a lower-to-upper change, so runs of capitals stay together.
            if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
            sb.Append(name[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Sorted, readable names of the view types in the model; also counts
    /// the views that depend on a primary view.
    /// </summary>
    public static List<string> GetViewTypeNames(Document doc, out int dependentCount)
    {
        // Set removes duplicates; names differing only in case count as one.
        var types = new System.Collections.Generic.SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        dependentCount = 0;
        foreach (View view in new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>())
        {
            try
            {
                if (IsExcluded(view)) continue;
                types.Add(Label(view.ViewType.ToString()));
                // An invalid primary id means the view is not a dependent.
                if (view.GetPrimaryViewId() != ElementId.InvalidElementId) dependentCount++;
            }
            catch { }
        }
        return types.ToList();
    }

    /// <summary>
    /// View id → labels of the sheets it is placed on, from viewports and
    /// schedule sheet instances.
    /// </summary>
    private static Dictionary<long, List<string>> BuildSheetRelationships(Document doc, out int sheetCount)
    {
        var sheetNames = new Dictionary<long, string>();
        sheetCount = 0;
        foreach (ViewSheet sheet in new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>())
        {
            try
            {
                // Templates are not counted in sheetCount.
                if (sheet.IsTemplate) continue;
                sheetCount++;
                string num = sheet.SheetNumber ?? StringTable.GetString113();
                // Empty number gives the bare sheet name; otherwise "number separator name".
                sheetNames[sheet.Id.Value] = num.Length > 0 ? num + StringTable.GetSheetSeparator() + sheet.Name : sheet.Name ?? StringTable.GetString113();
            }
            catch { }
        }

        var rel = new Dictionary<long, List<string>>();
        // A view placed on several sheets collects one label per placement.
        void Record(long viewId, long sheetId)
        {
            if (!rel.TryGetValue(viewId, out var list)) { list = new(); rel[viewId] = list; }
            // Sheet ids not collected above get a fixed unknown label instead of throwing.
            list.Add(sheetNames.TryGetValue(sheetId, out var n) ? n : StringTable.GetUnknownSheetLabel());
        }

        foreach (Viewport vp in new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>())
        {
            try { Record(vp.ViewId.Value, vp.SheetId.Value); } catch { }
        }
        foreach (ScheduleSheetInstance s in new FilteredElementCollector(doc).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>())
        {
            // For a schedule instance the owner view is the sheet it sits on.
            try { Record(s.ScheduleId.Value, s.OwnerViewId.Value); } catch { }
        }
        return rel;
    }

    /// <summary>
    /// Number of non-type elements owned by the given view.
    /// </summary>
    private static int CountOwnedElements(Document doc, long viewId)
    {
        try
        {
            var ownerId = new ElementId(viewId);
            // Collector scoped to the view also yields model elements; the owner filter keeps only
            // view-specific ones.
            return new FilteredElementCollector(doc, ownerId)
                .WhereElementIsNotElementType()
                .Count(e => e.OwnerViewId == ownerId);
        }
        catch { return 0; }
    }

    private static string ViewTemplateName(Document doc, View view)
    {
        try
        {
            var tid = view.ViewTemplateId;
            // No template assigned returns the same fallback text as an unreadable one.
            if (tid == ElementId.InvalidElementId) return StringTable.GetString113();
            return doc.GetElement(tid)?.Name ?? StringTable.GetString113();
        }
        catch { return StringTable.GetString113(); }
    }
}
