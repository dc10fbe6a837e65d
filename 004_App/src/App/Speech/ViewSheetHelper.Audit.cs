using System;
using System.Collections.Generic;
using System.Linq;
using AlriLin.Core;
using Autodesk.Revit.DB;
using DuplicateScan;

namespace App.Speech;

internal static partial class ViewSheetHelper
{
    /// <summary>
    /// The audit loop: every listed view (no templates, sheets or browsers), in order of name, with its
    /// type, the sheets it is placed on, its template, the views that depend on it and the number of
    /// elements it owns; also counts the sheets.
    /// </summary>
    public static List<ViewAuditRow> Audit(Document doc, out int sheetCount)
    {
        Dictionary<long, List<string>> sheets = BuildSheetRelationships(doc, out sheetCount);
        List<View> views = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !IsExcluded(v))
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
        return views.Select(view =>
        {
            // Only plans, ceilings, 3D views and sections have a label; the others get their type's words.
            string type = ViewTypeNames.ViewTypeLabel(view) ?? Label(view.ViewType.ToString());
            var entry = new ViewEntry { ViewId = view.Id.Value, RevitView = view, displayName = type + ": " + view.Name, exportName = view.Name };
            return new ViewAuditRow(entry, type, sheets.TryGetValue(view.Id.Value, out var on) ? on : new List<string>(),
                ViewTemplateName(doc, view), views.Where(d => d.GetPrimaryViewId() == view.Id).Select(d => d.Name).ToList(),
                CountOwnedElements(doc, view.Id.Value));
        }).ToList();
    }

    /// <summary>
    /// The rows the dialog's choices keep. Schedules sit only on sheets, so they stay only when sheets
    /// and schedules are both asked for. While sheets are included, each row keeps the sheets named
    /// (every sheet when none is), and with PlacedOnly a view on none of them is left out.
    /// </summary>
    public static List<ViewAuditRow> Select(IEnumerable<ViewAuditRow> rows, ExportOptions options)
    {
        bool schedules = options.IncludeSheets && options.IncludeSchedules;
        rows = rows.Where(r => schedules || r.View.RevitView.ViewType != ViewType.Schedule);
        if (!options.IncludeSheets) return rows.ToList();
        List<string> named = options.SheetNames;
        return rows.Select(r => r with { Sheets = r.Sheets.Where(s => named.Count == 0 || named.Contains(s)).ToList() })
            .Where(r => !options.PlacedOnly || r.Sheets.Count > 0).ToList();
    }
}
