using System.Windows.Forms;
using AlriLin.Revit.Cables;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Reporting;
using Control = System.Windows.Forms.Control;
using Form = System.Windows.Forms.Form;
using ReportOptions = Reporting.ReportOptions;

namespace App.Tests;

// Cable lengths (cable-length) through its Execute on a stand-in document: a timer drives the dialog
// (sets its boxes, types the report's path, presses a button) and closes every other window (the
// warnings, the message, whose text the stand-in writes to the console); then the rules the lengths
// rest on.
public class CableLengthCommandTests
{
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
        var element = new MEPCurve { Name = name, Category = new Category(category, category.ToString().Substring(4)) };
        foreach (Parameter parameter in parameters) element.Parameters.Insert(parameter);
        return doc.Add(element);
    }

    /// <summary>Runs the command; the dialog gets onDialog (which may press a button); returns the result, the console and the report.</summary>
    private static (Result Result, string Messages, string Report) Run(Document doc, Action<Form, string> onDialog, params long[] selected)
    {
        var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("test")) { ActiveUIDocument = new UIDocument(doc) };
        uiApp.ActiveUIDocument.Selection.SetElementIds(selected.Select(id => new ElementId(id)).ToList());
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
        int ticks = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
            if (form == null) return;
            if (ticks++ > 200 || form.Text != UiTheme.AppTitle || !All(form).OfType<TreeView>().Any()) form.Close();
            else onDialog(form, path);
        };
        timer.Start();
        string message = "";
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Result result;
        try { result = new CableLengthCommand().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()); }
        finally { Console.SetOut(console); }
        string report = File.Exists(path) ? File.ReadAllText(path) : null;
        File.Delete(path);
        return (result, output.ToString(), report);
    }

    private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    private static TextBox Box(Form form, int index) => All(form).OfType<TextBox>().ElementAt(index);

    private static void Confirm(Form form, string path, int unit, string factor)
    {
        All(form).OfType<ComboBox>().Single().SelectedIndex = unit;
        Box(form, 0).Text = factor;
        Box(form, 1).Text = path;
        // Pressed after the tick returns, so the timer goes on ticking under the warning box it may open.
        form.BeginInvoke(new Action(((Button)form.AcceptButton).PerformClick));
    }

    [Fact]
    public void Execute_SavesAndShowsEachLengthAndTheTotalInTheChosenUnitTimesTheFactor()
    {
        var (result, messages, report) = Run(Model(), (form, path) => Confirm(form, path, 1, "1.5"));

        Assert.Equal(Result.Succeeded, result);
        string unit = StringTable.SecondaryUnit();
        Assert.Contains($"1 Tray: 45.00 {unit}\n2 Conduit: 15.00 {unit}\nTotal of 2 elements: 60.00 {unit}\n1 without a length: Wire", messages);
        Assert.Contains("<b>60.00</b>", report);
        Assert.Contains(">45.00</td>", report);
    }

    [Fact]
    public void Execute_WithASelection_StartsWithOnlyTheSelectedElementsChecked()
    {
        var (result, messages, _) = Run(Model(), (form, path) => Confirm(form, path, 0, "1"), 2);

        Assert.Equal(Result.Succeeded, result);
        Assert.Contains($"Total of 1 elements: 3.05 {StringTable.GetString278()}", messages);
    }

    [Fact]
    public void Execute_WithoutTheParameter_ShowsItsMessageAndOpensNoDialog()
    {
        var doc = new Document("Plant");
        Add(doc, "Tray", BuiltInCategory.OST_CableTray, new Parameter(new Definition(StringTable.CableParameterName().ToLowerInvariant()), StorageType.Double, 30.0));
        bool opened = false;

        var (result, messages, report) = Run(doc, (form, _) => { opened = true; form.Close(); });

        Assert.Equal(Result.Cancelled, result);
        Assert.False(opened);
        Assert.Contains("No element of the model carries the cable length parameter", messages);
        Assert.Null(report);
    }

    [Theory]
    [InlineData("0", true)]
    [InlineData("2", false)]
    public void Dialog_RefusesABadFactorOrNoCheckedElementAndStaysOpen(string factor, bool checkAll)
    {
        bool tried = false, stayed = false;

        var (result, _, report) = Run(Model(), (form, path) =>
        {
            if (tried) { stayed = true; form.Close(); return; }
            tried = true;
            if (!checkAll)
                foreach (TreeNode node in All(form).OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()))
                    node.Checked = false;
            Confirm(form, path, 0, factor);
        });

        Assert.True(stayed);
        Assert.Equal(Result.Cancelled, result);
        Assert.Null(report);
    }

    [Fact]
    public void FindCables_MatchesTheExactNameOnElementsAndNamesItsGroupAndLabel()
    {
        var doc = Model();
        var grouped = new Definition(StringTable.CableParameterName()) { GroupTypeId = GroupTypeId.Electrical };
        Add(doc, "Grouped", BuiltInCategory.OST_CableTray, new Parameter(grouped, StorageType.Double, 1.0));
        Add(doc, "Upper", BuiltInCategory.OST_CableTray, new Parameter(new Definition(StringTable.CableParameterName().ToUpperInvariant()), StorageType.Double, 1.0));
        var type = new ElementType { Name = "Tray type" };
        type.Parameters.Insert(new Parameter(Cable, StorageType.Double, 5.0));
        doc.Add(type);

        var cables = CableLengthCommand.FindCables(doc, out List<string> names);

        Assert.Equal(new[] { "Tray", "Conduit", "Wire", "Grouped" }, cables.Select(c => c.Element.Name));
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

        Assert.Equal(new[] { 18.288, 6.096 }, rows.Select(r => Math.Round(r.Length, 3)));
        Assert.Equal(new long[] { 1, 2 }, rows.Select(r => r.Sequence));
        Assert.Equal(new[] { ("Wire", "", "The parameter has no value."), ("Text", "long", "The value is not a length.") },
            issues.Select(i => (i.Name, i.Value, i.Detail)));
    }

    [Fact]
    public void BuildCableReport_LeavesOutTheIdsAndWarningsWhenTheyAreNotAsked()
    {
        var rows = new List<ElementRecord2> { new ElementRecord2 { Id = 7, Name = "Tray", Category = "CableTray", Length = 2, Sequence = 1 } };
        var issues = new List<IssueDetail> { new IssueDetail { Name = "Wire", Detail = "The parameter has no value." } };

        string full = ReportWriter.BuildCableReport("t", "m", "p", "u", 1, rows, issues, new ReportOptions());
        string bare = ReportWriter.BuildCableReport("t", "m", "p", "u", 1, rows, issues, new ReportOptions { ShowIds = false, ShowWarnings = false });

        Assert.Contains("copyId('7')", full);
        Assert.Contains(">Wire<", full);
        Assert.DoesNotContain("copyId('", bare);
        Assert.DoesNotContain(">Wire<", bare);
    }
}
