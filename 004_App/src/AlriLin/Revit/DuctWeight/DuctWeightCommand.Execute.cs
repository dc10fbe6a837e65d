using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using HtmlReport;
using WeightRow = DuplicateScan.DuctAreaCalculator.WeightRow;

namespace AlriLin.Revit.DuctWeight
{
    public partial class DuctWeightCommand
    {
        /// <summary>
        /// The ribbon button's job: the dialog picks the material, gauge, waste allowance and the
        /// elements to take; the calculator measures and weighs each one; each weight goes into the
        /// element's weight parameter where it has one; the report is saved where the save dialog
        /// says (with a CSV beside it when asked), and a summary is shown.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            var catalog = new MaterialCatalog();
            var choice = DuctWeightFilter.Show(catalog, document.Title);
            if (choice == null) return Result.Cancelled;

            WeightSettings settings = choice.Value.Settings;
            List<WeightRow> rows = DuctAreaCalculator.Calculate(document, settings, catalog, choice.Value.Material.Material);
            if (rows.Count == 0)
            {
                TaskDialog.Show(DuctWeightFilter.DuctWeightTitle, "No ducts were found.");
                return Result.Succeeded;
            }

            int stored = StoreWeights(document, rows, catalog.WeightParameter);
            KeyValuePair<string, double> gauge = DuctAreaCalculator.GetGauges(catalog)[(int)settings.GaugeIndex];
            var lines = rows.Select(r => (settings.Grouping == HostTypes.GroupingMode.ByType ? r.Name : r.Category, r.Id, r.Category, r.Name, r.Shape.ToString(),
                r.SizeMm, r.Length, r.Area, r.Method, r.Weight, r.Notes)).ToList();
            string path = SavePath(null, Safe(document.Title) + " - duct weight.html", "HTML report (*.html)|*.html");
            if (path != null)
            {
                var facts = new[]
                {
                    ("Material", choice.Value.Material.Material),
                    ("Density", catalog.GetDensities()[choice.Value.Material.Material].ToString(CultureInfo.InvariantCulture) + " kg/m³"),
                    ("Gauge", gauge.Key + ", " + gauge.Value.ToString(CultureInfo.InvariantCulture) + " mm"),
                    ("Waste", catalog.WastePercent.ToString(CultureInfo.InvariantCulture) + " %"),
                    ("Weights", settings.RoundDownWeights ? "rounded down to whole kg" : "exact"),
                };
                File.WriteAllText(path, ReportHtml.DuctWeightPage(document.Title, LogoBase64(), facts, lines));
                if (settings.ExportCsv) File.WriteAllText(Path.ChangeExtension(path, ".csv"), ReportHtml.DuctWeightCsv(lines));
            }

            TaskDialog.Show(DuctWeightFilter.DuctWeightTitle, Summary(rows, settings, choice.Value.Material.Material + ", " + gauge.Key, stored, path));
            return Result.Succeeded;
        }

        /// <summary>
        /// Writes each measured weight (kg) into the element's parameter of the catalogue's weight
        /// name, where it has a writable one, in one transaction. Returns how many were written.
        /// </summary>
        internal static int StoreWeights(Document document, IEnumerable<WeightRow> rows, string parameterName)
        {
            using var transaction = new Transaction(document, DuctWeightFilter.DuctWeightTitle);
            transaction.Start();
            int stored = rows.Where(r => r.Method != DuctAreaCalculator.FailedMethod)
                .Count(r => document.GetElement(new ElementId(r.Id))?.LookupParameter(parameterName) is Parameter p
                    && !p.IsReadOnly && p.StorageType == StorageType.Double && p.Set(r.Weight));
            transaction.Commit();
            return stored;
        }

        /// <summary>
        /// The totals, the first ten elements with their area and weight, how many weights were
        /// stored, the elements that could not be measured (when warnings are on) and the report.
        /// </summary>
        internal static string Summary(List<WeightRow> rows, WeightSettings settings, string material, int stored, string path)
        {
            var text = new List<string>
            {
                $"{rows.Count} element(s), {material}: {Round(rows.Sum(r => r.Area))} m², {Round(rows.Sum(r => r.Weight))} kg in total."
            };
            text.AddRange(rows.Take(10).Select(r => $"  {r.Id} {r.Name}: {Round(r.Area)} m², {Round(r.Weight)} kg"));
            if (rows.Count > 10) text.Add($"  ... and {rows.Count - 10} more in the report.");
            if (stored > 0) text.Add($"Weight written to {stored} element(s).");
            List<WeightRow> failed = rows.Where(r => r.Method == DuctAreaCalculator.FailedMethod).ToList();
            if (settings.ShowWarnings && failed.Count > 0)
                text.Add($"{failed.Count} element(s) could not be measured: " + string.Join(", ", failed.Select(r => r.Id)));
            if (path != null) text.Add($"Report: {path}");
            return string.Join("\n", text);
        }

        private static string Round(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
