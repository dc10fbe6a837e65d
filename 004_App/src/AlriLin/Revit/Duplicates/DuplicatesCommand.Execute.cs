using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;

namespace AlriLin.Revit.Duplicates
{
    public partial class DuplicatesCommand
    {
        /// <summary>
        /// The ribbon button's job: the dialog chooses categories, scope and whether to delete; the
        /// scan groups the duplicates (the current selection, when there is one, is the scope); the
        /// duplicates not held back are deleted when asked; the keep/delete report is saved where the
        /// save dialog says, and a summary is shown.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDocument = commandData.Application.ActiveUIDocument;
            Document document = uiDocument.Document;
            var choice = DuplicateElementsFilter.Show(DuplicateFinder.GetCategoryNames(document));
            if (choice == null) return Result.Cancelled;

            DuplicateFinder.ScanOptions options = choice.Value.Options;
            ICollection<ElementId> selected = uiDocument.Selection.GetElementIds();
            if (selected.Count > 0) options.SelectedIds = selected;
            List<HostTypes.ExportRoot> groups = DuplicateFinder.FindDuplicates(document, options);
            if (groups.Count == 0)
            {
                TaskDialog.Show(DuplicateElementsFilter.DuplicateElementsTitle, "No duplicate elements were found.");
                return Result.Succeeded;
            }

            int deleted = choice.Value.Delete ? DuplicateFinder.DeleteDuplicates(document, groups) : 0;
            string path = SavePath(null, Safe(document.Title) + " - duplicates.html", "HTML report (*.html)|*.html");
            if (path != null) File.WriteAllText(path, DuplicateFinder.BuildReport(document, options, groups, choice.Value.Delete, LogoBase64()));

            var items = groups.SelectMany(g => g.Items).ToList();
            TaskDialog.Show(DuplicateElementsFilter.DuplicateElementsTitle,
                $"{groups.Count} groups of duplicates, {items.Count(i => !i.Keep)} duplicates: {deleted} deleted, " +
                $"{items.Count(i => !i.Keep && !string.IsNullOrEmpty(i.Reason))} held back." +
                (path != null ? $"\nReport: {path}" : ""));
            return Result.Succeeded;
        }
    }
}
