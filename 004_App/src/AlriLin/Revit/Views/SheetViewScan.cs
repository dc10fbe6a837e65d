using Autodesk.Revit.DB;
using AlriLin.Core;
using App.Speech;
using App.Strings;

namespace AlriLin.Revit.Views;

/// <summary>
/// The loop over the sheets and the views placed on them: which of the picked elements each view
/// shows, so that each element gets the sheets it appears on.
/// </summary>
internal static class SheetViewScan
{
    /// <summary>The model's sheets (no templates) in order of their numbers.</summary>
    public static List<ViewSheet> GetSheets(Document doc) =>
        new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
            .Where(s => !s.IsTemplate).OrderBy(s => s.SheetNumber, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>A sheet as the dialog lists it: its number, the separator and its name, as ViewSheetHelper labels sheets.</summary>
    public static string Label(ViewSheet sheet)
    {
        string number = sheet.SheetNumber ?? StringTable.GetString113();
        return number.Length > 0 ? number + StringTable.GetSheetSeparator() + sheet.Name : sheet.Name ?? StringTable.GetString113();
    }

    /// <summary>
    /// For each picked element (linked models only when asked), the sheets whose placed views show it:
    /// the sheets named in the options or all, in order of number or name, labelled with or without
    /// their names, with their current revision when asked. Elements a placed plan does not show count
    /// for it too when hidden ones are asked for and they stand on the plan's level.
    /// </summary>
    public static List<ElementSheetRow> Find(Document doc, IEnumerable<ElementId> picked, ExportOptions2 options)
    {
        List<Element> elements = picked.Select(doc.GetElement)
            .Where(e => e != null && (options.GetIncludeLinks() || e is not RevitLinkInstance)).ToList();
        var filter = new ElementIdSetFilter(elements.Select(e => e.Id).ToList());
        var found = elements.ToDictionary(e => e.Id, _ => new List<(string Sheet, string Revision, string View)>());
        List<string> names = options.GetSelectedNames();
        IEnumerable<ViewSheet> sheets = GetSheets(doc).Where(s => names.Count == 0 || names.Contains(Label(s)));
        if (options.GetSortByName()) sheets = sheets.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase);

        foreach (ViewSheet sheet in sheets)
        {
            string label = options.GetIncludeTitles() ? Label(sheet) : sheet.SheetNumber;
            string revision = options.GetIncludeRevisions()
                ? sheet.get_Parameter(BuiltInParameter.SHEET_CURRENT_REVISION)?.AsString() ?? StringTable.GetString113()
                : null;
            foreach (ElementId viewId in ElementHelpers.GetPlacedViews(sheet))
            {
                var shown = new HashSet<ElementId>(ElementHelpers.GetVisibleElementIds(doc, viewId, filter));
                View view = doc.GetElement(viewId) as View;
                if (options.GetIncludeHidden() && view != null && view.LevelId != ElementId.InvalidElementId)
                    shown.UnionWith(new FilteredElementCollector(doc).WhereElementIsNotElementType()
                        .WherePasses(new ElementLevelFilter(view.LevelId)).WherePasses(filter).ToElementIds());
                foreach (ElementId id in shown)
                    found[id].Add((label, revision, view?.Name ?? StringTable.GetString113()));
            }
        }
        return elements.Select(e => new ElementSheetRow(e.Id, ElementHelpers.GetFamilyTypeName(doc, e), e.Category?.Name ?? StringTable.GetString113(),
            ElementHelpers.GetLevelName(doc, e), found[e.Id])).ToList();
    }
}
