using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;

namespace AlriLin.Revit.Families
{
    public partial class NestedFamilyCommand
    {
        /// <summary>
        /// The ribbon button's job: the dialog chooses the family categories and what to report; the
        /// nested family instances are tallied with their host families, and the families in use
        /// counted, as asked (linked models too, when asked); the report is saved where the save
        /// dialog says and the tally is shown. The model is not changed.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            ExportSettings settings = NestedFamiliesFilter.Show(FamilyCatalog.CollectFamilyCategories(document));
            if (settings == null) return Result.Cancelled;

            var nested = settings.GetIncludeNestedTally() ? FamilyCatalog.TallyNested(document, settings) : null;
            var families = settings.GetIncludeFamiliesInUse() ? FamilyCatalog.ListFamilies(document, settings) : null;
            if ((nested?.Count ?? 0) == 0 && (families?.Count ?? 0) == 0)
            {
                TaskDialog.Show(NestedFamiliesFilter.NestedFamiliesTitle, nested != null ? "No nested family instances were found." : "No family in use was found.");
                return Result.Succeeded;
            }

            bool hosts = settings.GetIncludeHostFamilies();
            string path = SavePath(null, Safe(document.Title) + " - nested families.html", "HTML report (*.html)|*.html");
            if (path != null)
                File.WriteAllText(path, Reporting.HtmlReport2.BuildNestedFamilyReport(NestedFamiliesFilter.NestedFamiliesTitle, document.Title, LogoBase64(), hosts,
                    nested?.Select(t => (t.Source, t.Family, t.Category, t.Tally.GetCount(), (IList<string>)t.Tally.GetHostNames())).ToList(), families));

            var lines = new List<string>();
            if (nested != null)
            {
                lines.Add($"{nested.Sum(t => t.Tally.GetCount())} nested instance(s) of {nested.Count} nested family(ies):");
                lines.AddRange(nested.Select(t => $"{t.Family} ({t.Category}, {t.Source}): {t.Tally.GetCount()}" + (hosts ? " in " + string.Join(", ", t.Tally.GetHostNames()) : "")));
            }
            if (families != null)
            {
                lines.Add($"{families.Count} family(ies) in use:");
                lines.AddRange(families.Select(f => $"{f.Family} ({f.Category}, {f.Source}): {f.Instances} instance(s)"));
            }
            if (path != null) lines.Add($"Report: {path}");
            TaskDialog.Show(NestedFamiliesFilter.NestedFamiliesTitle, string.Join("\n", lines));
            return Result.Succeeded;
        }
    }
}
