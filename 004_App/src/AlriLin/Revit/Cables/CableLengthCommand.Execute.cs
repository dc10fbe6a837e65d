using System.Globalization;
using System.IO;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Reporting;

namespace AlriLin.Revit.Cables;

public partial class CableLengthCommand
{
    /// <summary>
    /// The ribbon button's job: finds the elements that carry the cable length parameter, asks in
    /// the dialog for the unit, the factor, the elements and the report's file, converts each
    /// element's length (unit, times the factor), saves the report and shows each length and the
    /// total. The model is not changed.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uiDocument = commandData.Application.ActiveUIDocument;
        Document document = uiDocument.Document;
        List<(Element Element, Parameter Parameter)> cables = FindCables(document, out List<string> parameterNames);
        if (cables.Count == 0)
        {
            TaskDialog.Show(UiTheme.AppTitle, $"No element of the model carries the cable length parameter ({StringTable.CableParameterName()}).");
            return Result.Cancelled;
        }

        string parameter = string.Join(", ", parameterNames);
        var choice = UiTheme.ShowReportDialog(null, parameter, cables.Select(c => (c.Element.Id.Value, c.Element.Category?.Name ?? "", c.Element.Name)).ToList(),
            uiDocument.Selection.GetElementIds().Select(id => id.Value).ToList());
        if (choice == null) return Result.Cancelled;
        var (unit, factor, ids, path, options) = choice.Value;
        var issues = new List<IssueDetail>();
        List<ElementRecord2> rows = ReadLengths(document, cables.Where(c => ids.Contains(c.Element.Id.Value)).ToList(), UnitOf(unit), factor, issues);
        File.WriteAllText(path, ReportWriter.BuildCableReport(UiTheme.AppTitle, document.Title, parameter, unit, factor, rows, issues, options));

        TaskDialog.Show(UiTheme.AppTitle, string.Concat(rows.Select(r => $"{r.Id} {r.Name}: {Format(r.Length)} {unit}\n"))
            + $"Total of {rows.Count} elements: {Format(rows.Sum(r => r.Length))} {unit}"
            + (issues.Count > 0 ? $"\n{issues.Count} without a length: {string.Join(", ", issues.Select(i => i.Name))}" : "")
            + $"\nReport: {path}");
        return Result.Succeeded;
    }

    /// <summary>
    /// The model's elements (not types) that carry the parameter ParameterLookup matches, each with
    /// that parameter, and the parameter's display names (group, separator, label).
    /// </summary>
    internal static List<(Element Element, Parameter Parameter)> FindCables(Document document, out List<string> parameterNames)
    {
        var cables = new List<(Element, Parameter)>();
        var matched = new List<RevitSchema.SchemaParameter>();
        foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType())
        {
            foreach (Parameter parameter in element.Parameters)
            {
                RevitSchema.SchemaParameter entry = ToSchema(parameter.Definition);
                if (!ParameterLookup.Instance.IsMatchingParameter(entry)) continue;
                cables.Add((element, parameter));
                matched.Add(entry);
                break;
            }
        }
        parameterNames = matched.Select(ParameterLookup.Instance.FormatParameterName).Distinct().ToList();
        return cables;
    }

    /// <summary>A parameter's name, the label of the group it is shown under, and its label.</summary>
    private static RevitSchema.SchemaParameter ToSchema(Definition definition)
    {
        var entry = new RevitSchema.SchemaParameter();
        entry.SetName(definition.Name);
        entry.SetGroupName(LabelUtils.GetLabelForGroup(definition.GetGroupTypeId()));
        entry.SetLabel(definition.Name);
        return entry;
    }

    /// <summary>
    /// Each element's length converted from internal units to the unit and multiplied by the
    /// factor, numbered in order; an element whose parameter holds no length is listed among the
    /// issues instead.
    /// </summary>
    internal static List<ElementRecord2> ReadLengths(Document document, IList<(Element Element, Parameter Parameter)> cables, ForgeTypeId unit, double factor, List<IssueDetail> issues)
    {
        var rows = new List<ElementRecord2>();
        foreach (var (element, parameter) in cables)
        {
            string category = element.Category?.Name ?? "";
            if (parameter.StorageType != StorageType.Double || !parameter.HasValue)
            {
                issues.Add(new IssueDetail
                {
                    Title = "No length", Name = element.Name, Kind = category, Value = parameter.AsValueString() ?? "", Priority = 1,
                    Detail = parameter.HasValue ? "The value is not a length." : "The parameter has no value."
                });
                continue;
            }
            rows.Add(new ElementRecord2
            {
                Id = element.Id.Value, Sequence = rows.Count + 1, Category = category, Class = element.GetType().Name,
                Type = document.GetElement(element.GetTypeId())?.Name ?? "", Name = element.Name,
                Length = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), unit) * factor
            });
        }
        return rows;
    }

    /// <summary>The dialog's second unit is feet; the first (and any other) is metres.</summary>
    internal static ForgeTypeId UnitOf(string unit) => unit == StringTable.SecondaryUnit() ? UnitTypeId.Feet : UnitTypeId.Meters;

    private static string Format(double length) => length.ToString("0.00", CultureInfo.InvariantCulture);
}
