using System.Reflection;
using System.Windows.Forms;
using AlriLin.Revit.Connectors;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DuplicateScan;
using HostTypes;

namespace App.Tests;

// The connector-rescue command through Execute, and the scope and matching rules it rests on.
public class RescueCommandTests
{
    private static readonly Category Ducts = new Category(BuiltInCategory.OST_DuctCurves, "Ducts");
    private static readonly Category Pipes = new Category(BuiltInCategory.OST_PipeCurves, "Pipes");
    private static readonly Category PipeFittings = new Category(BuiltInCategory.OST_PipeFitting, "Pipe Fittings");

    /// <summary>A 1 ft x 1 ft duct along X from x0 to x1, with an end connector at each end.</summary>
    private static Duct Duct(double x0, double x1)
    {
        var duct = new Duct { Category = Ducts };
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(x0, 0, 0), -XYZ.BasisX, 1, 1);
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(x1, 0, 0), XYZ.BasisX, 1, 1);
        return duct;
    }

    private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Runs Execute on the picked ids with the forms driven by a timer: the command's dialog gets
    /// <paramref name="setUp"/> and OK, the save dialog gets <paramref name="reportPath"/>, message
    /// boxes are read and closed. Whatever is still open after 15 s is closed, so the test cannot hang.
    /// </summary>
    private static (Result Result, List<string> Messages) Run(Document doc, long[] picked, string reportPath, Action<Form> setUp = null)
    {
        var messages = new List<string>();
        var started = DateTime.Now;
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (DateTime.Now - started > TimeSpan.FromSeconds(15)) form.Close();
                else if (form.GetType() == typeof(Form) && form.Text == ConnectorRescueFilter.ConnectorRescueTitle)
                {
                    setUp?.Invoke(form);
                    form.AcceptButton.PerformClick();
                }
                else if (form.GetType().Name == "DialogForm")   // Mono's save dialog
                {
                    All(form).OfType<ComboBox>().First(c => c.Text.EndsWith(".html")).Text = reportPath;
                    form.AcceptButton.PerformClick();
                }
                else
                {
                    // Mono's message box draws its text, which it keeps in this field.
                    messages.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text);
                    form.Close();
                }
            }
        };
        timer.Start();
        string message = "";
        var app = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("test")) { ActiveUIDocument = new UIDocument(doc) };
        app.ActiveUIDocument.Selection.SetElementIds(picked.Select(id => new ElementId(id)).ToList());
        Result result = new RescueCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet());
        return (result, messages);
    }

    [Fact]
    public void Execute_ReconnectsTheFacingDuctEndsAndSavesTheReport()
    {
        var doc = new Document("model");
        Duct first = (Duct)doc.Add(Duct(0, 20));
        Duct second = (Duct)doc.Add(Duct(20.01, 35));   // 3 mm gap
        string path = Path.Combine(Path.GetTempPath(), "rescue-" + Guid.NewGuid() + ".html");

        var (result, messages) = Run(doc, new[] { first.Id.Value, second.Id.Value }, path);

        Assert.Equal(Result.Succeeded, result);
        Assert.Equal("Connector Rescue: connected 1 connector 1 to 2 connector 0", Assert.Single(doc.Changes));
        Assert.Same(second.ConnectorManager.Connectors.First(), Assert.Single(first.ConnectorManager.Connectors.Last().AllRefs));
        Assert.Contains("4 open connectors, 1 matching pairs: 1 reconnected.", Assert.Single(messages));
        string report = File.ReadAllText(path);
        File.Delete(path);
        Assert.Contains(">Reconnected<", report);
        Assert.Contains("Rectangular 304.8 x 304.8", report);
    }

    [Fact]
    public void Execute_OnlyReportingLeavesThePairOpen()
    {
        var doc = new Document("model");
        doc.Add(Duct(0, 20));
        doc.Add(Duct(20.01, 35));

        string path = Path.Combine(Path.GetTempPath(), "rescue-" + Guid.NewGuid() + ".html");

        var (result, messages) = Run(doc, new long[] { 1, 2 }, path, form => All(form).OfType<RadioButton>().Last().Checked = true);

        Assert.Equal(Result.Succeeded, result);
        Assert.Empty(doc.Changes);
        Assert.Contains("1 matching pairs: 0 reconnected", Assert.Single(messages));
        File.Delete(path);
    }

    [Fact]
    public void Execute_PickWithoutOpenConnector_SaysSoAndChangesNothing()
    {
        var doc = new Document("model");
        Duct first = Duct(0, 20), second = Duct(20, 35);
        first.ConnectorManager.Connectors.Last().ConnectTo(second.ConnectorManager.Connectors.First());
        first.ConnectorManager.Connectors.First().ConnectorType = ConnectorType.Curve;
        doc.Add(first);
        doc.Add(second);

        var (result, messages) = Run(doc, new[] { first.Id.Value }, "unused.html");

        Assert.Equal(Result.Cancelled, result);
        Assert.Empty(doc.Changes);
        Assert.Equal("None of the picked elements has an open connector.", Assert.Single(messages));
    }

    [Fact]
    public void Dialog_RefusesADistanceNotAboveZero_AndCancelGivesNull()
    {
        string status = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == ConnectorRescueFilter.ConnectorRescueTitle);
            if (form == null) return;
            if (status == null)
            {
                All(form).OfType<TextBox>().First(t => t.Text == "10").Text = "0";
                form.AcceptButton.PerformClick();
                status = All(form).OfType<Label>().Last().Text;
            }
            form.CancelButton.PerformClick();
        };
        timer.Start();

        Assert.Null(ConnectorRescueFilter.Show(new RescueReport.RescueOptions()));
        Assert.Contains("above 0", status);
    }

    [Fact]
    public void Scope_TakesTheTickedKindsAndFittingsWhenPickedOrAskedFor()
    {
        var doc = new Document("model");
        var pipe = doc.Add(new MEPCurve { Category = Pipes });
        var duct = doc.Add(Duct(0, 10));
        var fitting = new FamilyInstance { Category = PipeFittings };
        fitting.MEPModel = new MEPModel(fitting);
        doc.Add(fitting);
        var options = new RescueReport.RescueOptions { ReportDucts = false };

        Assert.Equal(new[] { pipe.Id }, ConnectorGeometry.GetScope(doc, options));
        options.ReportFittings = true;
        Assert.Equal(new[] { pipe.Id, fitting.Id }, ConnectorGeometry.GetScope(doc, options).OrderBy(id => id.Value));
        options.ReportFittings = false;
        options.ElementIds = new[] { duct.Id, fitting.Id };
        Assert.Equal(new[] { fitting.Id }, ConnectorGeometry.GetScope(doc, options));
    }

    [Fact]
    public void Pairs_MatchProfileSizeAndDistance_ClosestFirst_EachConnectorOnce()
    {
        ConnectorElement End(long element, double x, ProfileShape shape = ProfileShape.Rectangular, double width = 1) =>
            new ConnectorElement { ElementId = element, Shape = shape, First = width, Second = 1, Origin = new XYZ(x, 0, 0) };
        var a = End(1, 0);
        var c = End(3, 0.005);
        var b = End(2, 0.012);
        var open = new List<ConnectorElement>
        {
            a, b, c,
            End(4, 0.001, ProfileShape.Oval),           // another profile
            End(5, 0.001, width: 1.02),                 // wider by more than 0.01 ft
            End(6, 0.001, ProfileShape.Unknown), End(7, 0.001, ProfileShape.Unknown),
            End(8, 0.1),                                // beyond the distance of every other end
        };

        var pair = Assert.Single(ConnectorGeometry.FindPairs(open, 0.05));

        Assert.Equal((a, c), (pair.A, pair.B));
        Assert.Empty(ConnectorGeometry.FindPairs(new[] { End(1, 0), End(1, 0.001) }, 0.05));   // ends of one element
    }
}
