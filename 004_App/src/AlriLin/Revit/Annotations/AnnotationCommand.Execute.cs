using System.IO;
using App.Speech;
using ExportOptions = DuplicateScan.ExportOptions;
using AssetReport;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using RevitSchema;

namespace AlriLin.Revit.Annotations;

public partial class AnnotationCommand
{
    /// <summary>
    /// The ribbon button's job: the dialog chooses the sheets, the categories of the annotated
    /// elements, the views drawn on their own and the options; each chosen sheet's views are scanned
    /// for their tags and dimensions and what they annotate, and drawn onto the sheet, with the
    /// progress window showing the sheet at hand; the report is saved where the save dialog says, and
    /// the counts per sheet are shown.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document document = commandData.Application.ActiveUIDocument.Document;
        List<string> sheetLabels = ElementLabels.GetSheetLabels(document);
        if (sheetLabels.Count == 0)
        {
            TaskDialog.Show(SheetAnnotationsFilter.SheetAnnotationsTitle, "The model has no sheets.");
            return Result.Cancelled;
        }
        ExportOptions options = SheetAnnotationsFilter.Show(sheetLabels, ElementLabels.GetCategoryLabels(document), ElementLabels.GetPlacedViewNames(document));
        if (options == null) return Result.Cancelled;

        var sheets = new List<SheetAnnotations>();
        var context = new AnnotationContext { Document = document };
        using (var progress = new ProgressDialog(SheetAnnotationsFilter.SheetAnnotationsTitle))
        {
            context.Progress = progress;
            var chosen = ElementLabels.GetSheets(document, options.SheetLabels);
            for (int i = 0; i < chosen.Count; i++)
            {
                if (progress.CancelRequested) return Result.Cancelled;
                context.WriteReport(chosen[i].Label, 100.0 * i / chosen.Count);
                SheetAnnotations sheet = ElementLabels.ScanSheet(document, chosen[i].Sheet, chosen[i].Label, options);
                SheetGeometry.PlaceSheet(document, chosen[i].Sheet, sheet);
                sheets.Add(sheet);
            }
        }

        string path = SavePath(null, Safe(document.Title) + " - sheet annotations.html", "HTML report (*.html)|*.html");
        if (path != null) File.WriteAllText(path, HtmlReport2.BuildAnnotationReport(document.Title, sheets, options, LogoBase64()));

        var lines = sheets.Select(s =>
        {
            var rows = s.Views.SelectMany(v => v.Rows).ToList();
            return $"{s.Label}: {rows.Count(r => r.IsTag)} tags, {rows.Count(r => !r.IsTag)} dimensions" +
                (options.MarkUntagged ? $", {s.Views.Sum(v => v.Untagged().Count)} elements untagged" : "") +
                string.Concat(rows.Select(r => $"\n  {(r.IsTag ? "tag" : "dimension")} {r.Id} -> " + string.Join(", ", r.Targets.Select(t => $"{t.Label} [{t.Category}] {t.Id}"))));
        });
        TaskDialog.Show(SheetAnnotationsFilter.SheetAnnotationsTitle, string.Join("\n", lines) + (path != null ? $"\nReport: {path}" : ""));
        return Result.Succeeded;
    }

    private sealed partial class AnnotationContext
    {
        /// <summary>The progress window the scan reports into (a ProgressDialog).</summary>
        public IDisposable Progress;
    }
}
