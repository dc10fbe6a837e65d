/*
 * Runs the connector-rescue command on picked duct ids through CommandHarness, then calls
 * ConnectorRescueFilter.Show, ConnectorGeometry.GetScope and FindPairs on their own. Duct gives
 * each duct two end connectors facing outward along X. Two ducts laid end to end therefore leave a
 * pair of facing ends a small gap apart for the command to match.
 */
using System.Windows.Forms;
using AlriLin.Revit.Connectors;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DuplicateScan;
using HostTypes;
using static App.Tests.CommandHarness;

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
        // Both connectors are 1 × 1 ft rectangles; the x0 end faces −X and the x1 end faces +X.
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(x0, 0, 0), -XYZ.BasisX, 1, 1);
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(x1, 0, 0), XYZ.BasisX, 1, 1);
        return duct;
    }

    /// <summary>Runs Execute on the picked ids; the command's dialog gets setUp and OK.</summary>
    private static CommandRun Run(Document doc, long[] picked, Action<Form> setUp = null) =>
        new CommandRun(doc, picked).Execute(new RescueCommand(), f => { setUp?.Invoke(f); return f.AcceptButton; });

    [Fact]
    public void Execute_ReconnectsTheFacingDuctEndsAndSavesTheReport()
    {
        var doc = new Document("model");
        Duct first = (Duct)doc.Add(Duct(0, 20));
        // 20.01 − 20 = 0.01 ft, that is 0.01 × 304.8 ≈ 3.05 mm.
        Duct second = (Duct)doc.Add(Duct(20.01, 35));   // 3 mm gap

        var run = Run(doc, new[] { first.Id.Value, second.Id.Value });

        Assert.Equal(Result.Succeeded, run.Result);
        // The first duct's connector 1 (its x = 20 end) is joined to the second's connector 0 (its
        // x = 20.01 end); ids 1 and 2 follow the order the ducts were added.
        Assert.Equal("Connector Rescue: connected 1 connector 1 to 2 connector 0", Assert.Single(doc.Changes));
        Assert.Same(second.ConnectorManager.Connectors.First(), Assert.Single(first.ConnectorManager.Connectors.Last().AllRefs));
        // Both ducts have two open ends, but only the facing pair matches.
        Assert.Contains("4 open connectors, 1 matching pairs: 1 reconnected.", run.Messages);
        Assert.Contains(">Reconnected<", run.Report);
        // Sizes are reported in millimetres: 1 ft gives 304.8.
        Assert.Contains("Rectangular 304.8 x 304.8", run.Report);
    }

    [Fact]
    public void Execute_OnlyReportingLeavesThePairOpen()
    {
        var doc = new Document("model");
        doc.Add(Duct(0, 20));
        doc.Add(Duct(20.01, 35));

        // The last radio button in the dialog switches to reporting only.
        var run = Run(doc, new long[] { 1, 2 }, form => All(form).OfType<RadioButton>().Last().Checked = true);

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Empty(doc.Changes);
        Assert.Contains("1 matching pairs: 0 reconnected", run.Messages);
    }

    [Fact]
    public void Execute_PickWithoutOpenConnector_SaysSoAndChangesNothing()
    {
        var doc = new Document("model");
        Duct first = Duct(0, 20), second = Duct(20, 35);
        // The first duct's x = 20 end is joined to the second duct, and its other end becomes a
        // curve connector, so the first duct has no open end while the second still has one.
        first.ConnectorManager.Connectors.Last().ConnectTo(second.ConnectorManager.Connectors.First());
        first.ConnectorManager.Connectors.First().ConnectorType = ConnectorType.Curve;
        doc.Add(first);
        doc.Add(second);

        // Only the first duct is picked, so the second duct's open end is not looked at.
        var run = Run(doc, new[] { first.Id.Value });

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Empty(doc.Changes);
        Assert.Equal($"TaskDialog '{ConnectorRescueFilter.ConnectorRescueTitle}': None of the picked elements has an open connector.\n", run.Messages);
    }

    [Fact]
    public void Dialog_RefusesADistanceNotAboveZero_AndCancelGivesNull()
    {
        string status = null;

        // The distance box opens with 10; setting 0 keeps the dialog open with a refusal in its
        // last label, and cancelling then makes Show return null.
        var options = Drive(() => ConnectorRescueFilter.Show(new RescueReport.RescueOptions()), null,
            f => { All(f).OfType<TextBox>().First(t => t.Text == "10").Text = "0"; return f.AcceptButton; },
            f => { status = All(f).OfType<Label>().Last().Text; return f.CancelButton; });

        Assert.Null(options);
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
        // Ducts are switched off, so at first only the pipe is in scope.
        var options = new RescueReport.RescueOptions { ReportDucts = false };

        Assert.Equal(new[] { pipe.Id }, ConnectorGeometry.GetScope(doc, options));
        options.ReportFittings = true;
        // Fittings join the scope when asked for; the result is sorted because the assertion
        // doesn't rest on order.
        Assert.Equal(new[] { pipe.Id, fitting.Id }, ConnectorGeometry.GetScope(doc, options).OrderBy(id => id.Value));
        options.ReportFittings = false;
        // With picked ids the duct still drops out, as ducts are off, but the picked fitting stays
        // even though fittings aren't asked for.
        options.ElementIds = new[] { duct.Id, fitting.Id };
        Assert.Equal(new[] { fitting.Id }, ConnectorGeometry.GetScope(doc, options));
    }

    [Fact]
    public void Pairs_MatchProfileSizeAndDistance_ClosestFirst_EachConnectorOnce()
    {
        // Every end is 1 ft high; only the shape, width and x position vary.
        ConnectorElement End(long element, double x, ProfileShape shape = ProfileShape.Rectangular, double width = 1) =>
            new ConnectorElement { ElementId = element, Shape = shape, WidthOrRadius = width, Height = 1, Origin = new XYZ(x, 0, 0) };
        var a = End(1, 0);
        var c = End(3, 0.005);
        // c lies 0.005 ft and b 0.012 ft from a, and they are 0.007 ft apart, all within 0.05; a
        // with c is the closest pair and takes both, so b is left unmatched though it lies closer
        // to c than to a.
        var b = End(2, 0.012);
        var open = new List<ConnectorElement>
        {
            a, b, c,
            End(4, 0.001, ProfileShape.Oval),           // another profile
            End(5, 0.001, width: 1.02),                 // wider by more than 0.01 ft
            End(6, 0.001, ProfileShape.Unknown), End(7, 0.001, ProfileShape.Unknown),
            End(8, 0.1),                                // beyond the distance of every other end
        };

        // Of the rest, the oval, the wider end and both Unknown ends find no partner, though the
        // Unknown ends would fit each other; end 8 at 0.1 ft is 0.088 ft from b, its nearest,
        // which is past 0.05.
        var pair = Assert.Single(ConnectorGeometry.FindPairs(open, 0.05));

        Assert.Equal((a, c), (pair.A, pair.B));
        Assert.Empty(ConnectorGeometry.FindPairs(new[] { End(1, 0), End(1, 0.001) }, 0.05));   // ends of one element
    }
}
