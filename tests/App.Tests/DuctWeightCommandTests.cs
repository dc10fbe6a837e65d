/*
 * Tests the duct weight command and the pieces it rests on. Duct builds a 1 × 1 ft rectangular
 * duct along x with its own type, Fitting builds a duct fitting ready for connectors, and Run
 * accepts the command's dialog as it opens. The command tests check stored weights, messages and
 * the saved report. DuctWeightFilter.Show is driven directly to check its input rules, and
 * DuctAreaCalculator.Calculate is checked for the measuring method each element gets and the
 * weight derived from its area, sheet thickness, density and waste.
 */
using System.Windows.Forms;
using AlriLin.Revit.DuctWeight;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DuplicateScan;
using HtmlReport;
using Form = System.Windows.Forms.Form;
using static App.Tests.CommandHarness;

namespace App.Tests;

// Duct weight (duct-weight) through its Execute on a stand-in document, its dialog driven by
// CommandHarness; then the measuring and weighing rules the job rests on.
public class DuctWeightCommandTests
{
    /// <summary>
    /// Shared fitting category, so every fitting built here counts as a duct fitting.
    /// </summary>
    private static readonly Category Fittings = new Category(BuiltInCategory.OST_DuctFitting, "Duct Fittings");
    /// <summary>
    /// Taken from MaterialCatalog so the test adds the same parameter name the command writes to.
    /// </summary>
    private static readonly string WeightName = new MaterialCatalog().WeightParameter;

    /// <summary>A 1 ft × 1 ft rectangular duct along x, <paramref name="length"/> feet long.</summary>
    private static Duct Duct(Document doc, double length)
    {
        // Each call adds its own rectangular DuctType and links the duct to it through TypeId.
        Element type = doc.Add(new DuctType { Name = "Rectangular Duct", Shape = ConnectorProfileType.Rectangular });
        // The location line runs from the origin to x = length, which gives the duct's length.
        var duct = new Duct { Name = "Rectangular Duct", TypeId = type.Id, Category = new Category(BuiltInCategory.OST_DuctCurves, "Ducts"),
            Location = new LocationCurve(Line.CreateBound(XYZ.Zero, new XYZ(length, 0, 0))) };
        // With width and height both 1 ft the perimeter is 4 ft, which the perimeter method
        // multiplies by the length.
        duct.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, "Width"), StorageType.Double, 1.0));
        duct.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, "Height"), StorageType.Double, 1.0));
        return (Duct)doc.Add(duct);
    }

    private static FamilyInstance Fitting(Document doc, string name)
    {
        var fitting = new FamilyInstance { Name = name, Category = Fittings };
        // The MEPModel is built over the fitting, so its ConnectorManager can take the connectors
        // added in the tests.
        fitting.MEPModel = new MEPModel(fitting);
        return (FamilyInstance)doc.Add(fitting);
    }

    /// <summary>
    /// Presses OK on the first dialog with its defaults; the save dialog is given the run's
    /// ReportPath by CommandRun.
    /// </summary>
    private static CommandRun Run(Document doc) => new CommandRun(doc).Execute(new DuctWeightCommand(), f => f.AcceptButton);

    [Fact]
    public void Execute_WeighsTheDuctsStoresTheWeightsAndSavesTheReport()
    {
        var doc = new Document("Office");
        Duct duct = Duct(doc, 10);
        duct.Parameters.Insert(new Parameter(new Definition(WeightName), StorageType.Double, 0.0));
        Duct locked = Duct(doc, 10);
        // A read-only copy of the weight parameter: the test expects it to keep 0 while the other
        // duct gets 47.
        locked.Parameters.Insert(new Parameter(new Definition(WeightName), StorageType.Double, 0.0, isReadOnly: true));

        var run = Run(doc);

        // 4 ft × 10 ft = 3.716 m² of 1.63 mm sheet (the sixth gauge) at 7850 kg/m³: 47.55 kg, rounded down.
        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Equal(47, duct.LookupParameter(WeightName).AsDouble());
        Assert.Equal(0, locked.LookupParameter(WeightName).AsDouble());
        // Both ducts are weighed and listed, though only the writable one receives a weight.
        Assert.Contains($"2 element(s), {new MaterialCatalog().DefaultMaterial}, ", run.Messages);
        // 2 × 3.716 = 7.43 m² and 2 × 47 = 94 kg, so the totals add the already rounded-down
        // weights.
        Assert.Contains(": 7.43 m², 94 kg in total.\n", run.Messages);
        Assert.Contains($"  {duct.Id} Rectangular Duct: 3.72 m², 47 kg\n", run.Messages);
        Assert.Contains("Weight written to 1 element(s).", run.Messages);
        Assert.Contains("<span class=\"m m-perim\">", run.Report);
        Assert.Contains("<div class=\"total\"><b>94</b>", run.Report);
    }

    [Fact]
    public void Execute_WithoutDucts_SaysSoAndChangesNothing()
    {
        var doc = new Document("Office");
        doc.Add(new Wall { Name = "Wall" });

        var run = Run(doc);

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Contains("No ducts were found.", run.Messages);
        Assert.Null(run.Report);
        // Changes stays empty, so no weight was written when nothing was found.
        Assert.Empty(doc.Changes);
    }

    [Fact]
    public void Dialog_RefusesAWasteThatIsNoNumber_AndUntickingFittingsClearsFlexDucts()
    {
        string status = null;
        bool flexCleared = false;
        var catalog = new MaterialCatalog();

        // Drive is given no save path, so any save dialog that opens is closed without a file.
        var chosen = Drive(() => DuctWeightFilter.Show(catalog, "Office"), null,
            f =>
            {
                var boxes = All(f).OfType<CheckBox>().ToList();
                // Ticking fittings then flex and unticking fittings checks that the flex box is
                // cleared together with fittings.
                boxes.First(b => b.Text.Contains("fittings")).Checked = true;
                boxes.First(b => b.Text.Contains("flex")).Checked = true;
                boxes.First(b => b.Text.Contains("fittings")).Checked = false;
                flexCleared = !boxes.First(b => b.Text.Contains("flex")).Checked;
                // Text that is not a number; the second step then reads the status label of the
                // dialog that stayed open.
                All(f).OfType<TextBox>().Single().Text = "ten";
                return f.AcceptButton;
            },
            f => { status = All(f).OfType<Label>().Last().Text; return f.CancelButton; });

        // Null because the second step cancels, and WastePercent staying 0 shows the refused input
        // was not stored in the catalog.
        Assert.Null(chosen);
        Assert.True(flexCleared);
        Assert.Equal("The waste allowance must be a number.", status);
        Assert.Equal(0, catalog.WastePercent);
    }

    [Fact]
    public void Calculate_MeasuresEachElementTheFirstWayThatGivesAnArea_AndWeighsItWithTheWaste()
    {
        var doc = new Document("Office");
        // A 10 % waste multiplies each weight by 1.1.
        var catalog = new MaterialCatalog { WastePercent = 10 };
        Duct run = Duct(doc, 10);
        Duct known = Duct(doc, 10);
        // A stored area of 50 ft² is used ahead of the 40 ft² the perimeter would give.
        known.Parameters.Insert(new Parameter(new Definition(catalog.AreaParameter), StorageType.Double, 50.0));
        // A transition from 1 × 1 to 1 × 0.5 ft over 2 ft: two sides lean by 0.25 ft.
        FamilyInstance transition = Fitting(doc, "Transition");
        // Connectors 2 ft apart facing away from each other, sized 1 × 1 and 1 × 0.5, make the
        // transition method apply.
        transition.MEPModel.ConnectorManager.Add(ConnectorProfileType.Rectangular, XYZ.Zero, -XYZ.BasisX, 1, 1);
        transition.MEPModel.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(2, 0, 0), XYZ.BasisX, 1, 0.5);
        // An elbow's ends do not face away from each other: its box less the 1 × 1 open ends, 4 × 2 ft².
        FamilyInstance elbow = Fitting(doc, "Elbow");
        // A 2 × 1 × 1 ft box has 2 × (2 + 2 + 1) = 10 ft² of surface, less two 1 ft² ends, giving
        // 8 ft².
        elbow.Geometry.Add(new Solid(XYZ.Zero, new XYZ(2, 1, 1)));
        elbow.MEPModel.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(0, 0.5, 0.5), -XYZ.BasisX, 1, 1);
        elbow.MEPModel.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(1.5, 1, 0.5), XYZ.BasisY, 1, 1);
        // Neither connectors nor geometry: expected to fail with zero weight and a note.
        FamilyInstance bare = Fitting(doc, "Bare");

        // RoundDownWeights false keeps the decimals, so weights can be compared to nine places.
        var rows = DuctAreaCalculator.Calculate(doc, new WeightSettings { IncludeFittings = true, RoundDownWeights = false }, catalog, catalog.DefaultMaterial)
            .ToDictionary(r => r.Id);

        // Square metres in one square foot.
        const double SquareFoot = 0.09290304;
        // 4 ft perimeter × 10 ft = 40 ft², and 10 ft × 0.3048 = 3.048 m.
        Assert.Equal((DuctAreaCalculator.PerimeterMethod, 40 * SquareFoot, 3.048), (rows[run.Id.Value].Method, rows[run.Id.Value].Area, rows[run.Id.Value].Length));
        Assert.Equal((DuctAreaCalculator.ParameterMethod, 50 * SquareFoot), (rows[known.Id.Value].Method, rows[known.Id.Value].Area));
        Assert.Equal(DuctAreaCalculator.TransitionMethod, rows[transition.Id.Value].Method);
        // The two faces that lean have slant length √(2² + 0.25²) = √4.0625 and width 1; the two
        // flat sides are trapezoids of mean height (1 + 0.5) / 2 = 0.75 over 2 ft.
        Assert.Equal((2 * Math.Sqrt(4.0625) + 2 * 0.75 * 2) * SquareFoot, rows[transition.Id.Value].Area, 9);
        Assert.Equal((DuctAreaCalculator.GeometryMethod, 8 * SquareFoot), (rows[elbow.Id.Value].Method, rows[elbow.Id.Value].Area));
        Assert.Equal((DuctAreaCalculator.FailedMethod, 0d, "No size or geometry to measure."), (rows[bare.Id.Value].Method, rows[bare.Id.Value].Weight, rows[bare.Id.Value].Notes));
        // Area in m² × 1.63 mm as metres × 7850 kg/m³ × 1.1 waste.
        Assert.Equal(40 * SquareFoot * 1.63 / 1000 * 7850 * 1.1, rows[run.Id.Value].Weight, 9);
        // Without fittings only the duct runs are taken.
        Assert.Equal(2, DuctAreaCalculator.Calculate(doc, new WeightSettings(), catalog, catalog.DefaultMaterial).Count);
    }
}
