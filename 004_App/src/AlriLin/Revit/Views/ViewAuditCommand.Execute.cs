using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlriLin.Core;
using App.Speech;

namespace AlriLin.Revit.Views;

public partial class ViewAuditCommand
{
    /// <summary>
    /// Audits the model's views (sheets, template, dependent views, owned elements), asks in the
    /// dialog what to list and report, saves the report to the file chosen in the save dialog (none
    /// when it is cancelled) and shows each listed view with its sheets and dependents. The model is
    /// not changed.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        List<string> types = ViewSheetHelper.GetViewTypeNames(doc, out int dependentCount);
        List<ViewAuditRow> audit = ViewSheetHelper.Audit(doc, out int sheetCount);
        List<string> sheets = audit.SelectMany(r => r.Sheets).Distinct().OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToList();

        ExportOptions options = DependencyViewDialog.Show(null, sheets, types, dependentCount);
        if (options == null) return Result.Cancelled;
        List<ViewAuditRow> rows = ViewSheetHelper.Select(audit, options);

        string path = SavePath(null, Safe(doc.Title) + " - view dependencies.html", "HTML report (*.html)|*.html");
        if (path != null)
            File.WriteAllText(path, Reporting.HtmlReport2.BuildViewReport(DependencyViewDialog.ViewDependenciesCaption, doc.Title, LogoBase64(), sheetCount,
                options.IncludeSheets, options.IncludeViews, options.IncludeLegends, options.IncludeTemplates, options.IncludeDetails,
                rows.Select(r => (r.View.exportName, r.Type, (IList<string>)r.Sheets, r.Template, (IList<string>)r.Dependents, r.OwnedElements)).ToList()));

        TaskDialog.Show(DependencyViewDialog.ViewDependenciesCaption, (rows.Count == 0 ? "No view is listed." : "") + string.Join("\n", rows.Select(r => r.View.displayName
            + (options.IncludeSheets ? " - sheets: " + (r.Sheets.Count == 0 ? "none" : string.Join(", ", r.Sheets)) : "")
            + (options.IncludeViews ? " - dependent views: " + (r.Dependents.Count == 0 ? "none" : string.Join(", ", r.Dependents)) : "")))
            + (path != null ? $"\nReport: {path}" : ""));
        return Result.Succeeded;
    }
}
