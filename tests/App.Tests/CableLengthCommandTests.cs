/*
 * Builds a small model in memory and runs the cable length command through Execute. The Confirm
 * step picks a unit index, puts the factor in the dialog's first text box and the report path in
 * its second, then presses OK. CommandRun collects the console messages and any saved report for
 * the assertions. FindCables, ReadLengths, UnitOf and ReportWriter.BuildCableReport are then
 * called directly, with FindCables' result feeding ReadLengths as the command does.
 */
using System.Windows.Forms;
using AlriLin.Revit.Cables;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Reporting;
using Form = System.Windows.Forms.Form;
using ReportOptions = Reporting.ReportOptions;
using static App.Tests.CommandHarness;

namespace App.Tests;

// Cable lengths (cable-length) through its Execute on a stand-in document, its dialog (which takes
// the report's path itself) driven by CommandHarness; then the rules the lengths rest on.
public class CableLengthCommandTests
{
    /// <summary>
    /// One shared definition with the exact parameter name, so every element built with it matches
    /// the name FindCables looks for; the lower- and upper-case variants further down do not.
    /// </summary>
    private static readonly Definition Cable = new Definition(StringTable.CableParameterName());

    /// <summary>A tray of 30 ft, a conduit of 10 ft, a wire whose parameter is empty, and a pipe without it.</summary>
    private static Document Model()
    {
        var doc = new Document("Plant");
        Add(doc, "Tray", BuiltInCategory.OST_CableTray, new Parameter(Cable, StorageType.Double, 30.0));
        Add(doc, "Conduit", BuiltInCategory.OST_Conduit, new Parameter(Cable, StorageType.Double, 10.0));
        Add(doc, "Wire", BuiltInCategory.OST_Conduit, new Parameter(Cable, StorageType.Double, null));
        Add(doc, "Pipe", BuiltInCategory.OST_PipeCurves);
        return doc;
    }

    private static Element Add(Document doc, string name, BuiltInCategory category, params Parameter[] parameters)
    {
        // The category name drops the first four characters of the enum name, so OST_CableTray
        // becomes "CableTray", the same form used for ElementRecord2.Category in the report test.
        var element = new MEPCurve { Name = name, Category = new Category(category, category.ToString().Substring(4)) };
        foreach (Parameter parameter in parameters) element.Parameters.Insert(parameter);
        return doc.Add(element);
    }

    /// <summary>
    /// Index counts text boxes in the depth-first order All returns; Confirm relies on 0 being the
    /// factor box and 1 the path box.
    /// </summary>
    private static TextBox Box(Form form, int index) => All(form).OfType<TextBox>().ElementAt(index);

    /// <summary>Sets the unit, the factor and the report's path; gives OK.</summary>
    private static IButtonControl Confirm(Form form, string path, int unit, string factor)
    {
        // Single throws unless the dialog holds exactly one combo box, so an extra combo box would
        // break every step built on Confirm.
        All(form).OfType<ComboBox>().Single().SelectedIndex = unit;
        Box(form, 0).Text = factor;
        Box(form, 1).Text = path;
        return form.AcceptButton;
    }

    [Fact]
    public void Execute_SavesAndShowsEachLengthAndTheTotalInTheChosenUnitTimesTheFactor()
    {
        var run = new CommandRun(Model());
        run.Execute(new CableLengthCommand(), f => Confirm(f, run.ReportPath, 1, "1.5"));

        Assert.Equal(Result.Succeeded, run.Result);
        string unit = StringTable.SecondaryUnit();
        // Unit index 1 applies only the factor, so the tray gives 30 × 1.5 = 45 and the conduit 10
        // × 1.5 = 15, for 60 in all; the wire has no value and is listed apart, and the pipe lacks
        // the parameter and is left out.
        Assert.Contains($"1 Tray: 45.00 {unit}\n2 Conduit: 15.00 {unit}\nTotal of 2 elements: 60.00 {unit}\n1 without a length: Wire", run.Messages);
        Assert.Contains("<b>60.00</b>", run.Report);
        Assert.Contains(">45.00</td>", run.Report);
    }

    [Fact]
    public void Execute_WithASelection_StartsWithOnlyTheSelectedElementsChecked()
    {
        // Picks id 2, which the total shows is the conduit: unit index 0 turns 10 into 10 × 0.3048
        // = 3.048, shown as 3.05 with factor 1.
        var run = new CommandRun(Model(), 2);
        run.Execute(new CableLengthCommand(), f => Confirm(f, run.ReportPath, 0, "1"));

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Contains($"Total of 1 elements: 3.05 {StringTable.GetString278()}", run.Messages);
    }

    [Fact]
    public void Execute_WithoutTheParameter_ShowsItsMessageAndOpensNoDialog()
    {
        var doc = new Document("Plant");
        // The name differs only in case, and the command still finds no cable, so the match is
        // case-sensitive.
        Add(doc, "Tray", BuiltInCategory.OST_CableTray, new Parameter(new Definition(StringTable.CableParameterName().ToLowerInvariant()), StorageType.Double, 30.0));
        bool opened = false;

        // The step flags any dialog it is handed; the test expects it never to be called because
        // the command cancels first.
        var run = new CommandRun(doc).Execute(new CableLengthCommand(), _ => { opened = true; return null; });

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.False(opened);
        Assert.Contains("No element of the model carries the cable length parameter", run.Messages);
        Assert.Null(run.Report);
    }

    [Theory]
    [InlineData("0", true)]
    [InlineData("2", false)]
    public void Dialog_RefusesABadFactorOrNoCheckedElementAndStaysOpen(string factor, bool checkAll)
    {
        // Each case has one fault: factor 0 with every element checked, or factor 2 with none; the
        // second step only runs if the refused dialog is still open, and returning null from it
        // leaves the dialog to be closed, giving Cancelled.
        bool stayed = false;
        var run = new CommandRun(Model());

        run.Execute(new CableLengthCommand(),
            f =>
            {
                // Unchecks the second level of the tree, the element nodes under each top-level
                // node, leaving nothing checked.
                if (!checkAll)
                    foreach (TreeNode node in All(f).OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()))
                        node.Checked = false;
                return Confirm(f, run.ReportPath, 0, factor);
            },
            _ => { stayed = true; return null; });

        Assert.True(stayed);
        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Null(run.Report);
    }

    [Fact]
    public void FindCables_MatchesTheExactNameOnElementsAndNamesItsGroupAndLabel()
    {
        var doc = Model();
        var grouped = new Definition(StringTable.CableParameterName()) { GroupTypeId = GroupTypeId.Electrical };
        Add(doc, "Grouped", BuiltInCategory.OST_CableTray, new Parameter(grouped, StorageType.Double, 1.0));
        Add(doc, "Upper", BuiltInCategory.OST_CableTray, new Parameter(new Definition(StringTable.CableParameterName().ToUpperInvariant()), StorageType.Double, 1.0));
        // An element type carrying the parameter is added, and the expected names below leave it
        // out, so types are not counted as cables.
        var type = new ElementType { Name = "Tray type" };
        type.Parameters.Insert(new Parameter(Cable, StorageType.Double, 5.0));
        doc.Add(type);

        var cables = CableLengthCommand.FindCables(doc, out List<string> names);

        Assert.Equal(new[] { "Tray", "Conduit", "Wire", "Grouped" }, cables.Select(c => c.Element.Name));
        // One label per distinct parameter group in first-seen order: the plain definition gives
        // "Other", the grouped one "Electrical", each joined to the parameter name by the
        // GetString254 text.
        Assert.Equal(new[] { "Other", "Electrical" }.Select(g => g + StringTable.GetString254() + StringTable.CableParameterName()), names);
    }

    [Fact]
    public void ReadLengths_ConvertsToMetresTimesTheFactorAndListsValuesThatAreNoLength()
    {
        var doc = Model();
        Element text = Add(doc, "Text", BuiltInCategory.OST_Conduit, new Parameter(Cable, StorageType.String, "long"));
        var cables = CableLengthCommand.FindCables(doc, out _);
        var issues = new List<IssueDetail>();

        var rows = CableLengthCommand.ReadLengths(doc, cables, CableLengthCommand.UnitOf(StringTable.GetString278()), 2, issues);

        // 30 × 0.3048 × 2 = 18.288 and 10 × 0.3048 × 2 = 6.096; only rows with a length are
        // numbered, 1 and 2.
        Assert.Equal(new[] { 18.288, 6.096 }, rows.Select(r => Math.Round(r.Length, 3)));
        Assert.Equal(new long[] { 1, 2 }, rows.Select(r => r.Sequence));
        // An empty value gives an empty Value string, while a string value keeps its text as
        // Value.
        Assert.Equal(new[] { ("Wire", "", "The parameter has no value."), ("Text", "long", "The value is not a length.") },
            issues.Select(i => (i.Name, i.Value, i.Detail)));
    }

    [Fact]
    public void BuildCableReport_LeavesOutTheIdsAndWarningsWhenTheyAreNotAsked()
    {
        var rows = new List<ElementRecord2> { new ElementRecord2 { Id = 7, Name = "Tray", Category = "CableTray", Length = 2, Sequence = 1 } };
        var issues = new List<IssueDetail> { new IssueDetail { Name = "Wire", Detail = "The parameter has no value." } };

        // A default ReportOptions includes both the copy-id links and the warnings, as the
        // assertions on full show.
        string full = ReportWriter.BuildCableReport("t", "m", "p", "u", 1, rows, issues, new ReportOptions());
        string bare = ReportWriter.BuildCableReport("t", "m", "p", "u", 1, rows, issues, new ReportOptions { ShowIds = false, ShowWarnings = false });

        Assert.Contains("copyId('7')", full);
        Assert.Contains(">Wire<", full);
        Assert.DoesNotContain("copyId('", bare);
        Assert.DoesNotContain(">Wire<", bare);
    }
}
