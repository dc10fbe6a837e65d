using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AlriLin.Core;
using AlriLin.Revit.Views;
using App.Speech;

namespace AlriLin.Revit.Sheets;

public partial class ElementSheetCommand
{
    /// <summary>
    /// Picks the elements, asks which sheets to search and what the report holds, finds the sheets
    /// whose placed views show each element, saves the report to the file chosen in the save dialog
    /// (none when it is cancelled) and tells on which sheets each element appears.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uidoc = commandData.Application.ActiveUIDocument;
        Document doc = uidoc.Document;
        List<ElementId> ids = uidoc.Selection.PickObjects(ObjectType.Element, new ModelElementFilter(), "Pick the elements to find on sheets")
            .Select(r => r.ElementId).Distinct().ToList();
        if (ids.Count == 0)
        {
            TaskDialog.Show(SheetSelectionDialog.SheetSelectionCaption, "Pick one or more model elements to find on the sheets.");
            return Result.Cancelled;
        }

        ExportOptions2 options = SheetSelectionDialog.Show(null, SheetViewScan.GetSheets(doc).Select(SheetViewScan.Label).ToList(), ids.Count);
        if (options == null) return Result.Cancelled;
        List<ElementSheetRow> rows = SheetViewScan.Find(doc, ids, options);

        string path = SavePath(null, Safe(doc.Title) + " - sheets.html", "HTML report (*.html)|*.html");
        if (path != null)
            File.WriteAllText(path, Reporting.HtmlReport2.BuildSheetReport(SheetSelectionDialog.SheetSelectionCaption, doc.Title, LogoBase64(), options.GetShowLegend(),
                rows.Select(r => (r.Id.Value, r.Name, r.Category, r.Level, (IList<(string, string, string)>)r.Sheets)).ToList()));

        TaskDialog.Show(SheetSelectionDialog.SheetSelectionCaption, string.Join("\n", rows.Select(r =>
            $"{r.Id} {r.Name}: " + (r.Sheets.Count == 0 ? "on no sheet" : string.Join(", ", r.Sheets.Select(s => $"{s.Sheet} ({s.View})")))))
            + (path != null ? $"\nReport: {path}" : ""));
        return Result.Succeeded;
    }

    /// <summary>Model elements only: those with a category that no view owns, as the views placed on sheets show them.</summary>
    private sealed class ModelElementFilter : ISelectionFilter
    {
        public bool AllowElement(Element e) => e.Category != null && !e.ViewSpecific && e is not ElementType && e is not View;
        public bool AllowReference(Reference r, XYZ p) => false;
    }
}
