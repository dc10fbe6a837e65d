/*
 * Checks the section command. Elements with a bound line location are picked by id in a model that
 * holds a section view type, a 3D view type and an existing view named "Cut 1". The test fills the
 * dialog's name and depth boxes before accepting, then inspects the created ViewSection names,
 * type, crop box transforms and extents. Other cases cover elements skipped for lacking plan
 * length or height, a pick with no linear element, and refused depths.
 */
using System.Windows.Forms;
using AlriLin.Revit.Sections;
using App.Speech;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;
using static App.Tests.CommandHarness;

namespace App.Tests;

// The section maker (section-maker) run through its Execute on a stand-in document, its dialog
// driven by CommandHarness.
public class SectionCommandTests
{
    private static Document Model(out ViewFamilyType type)
    {
        var doc = new Document("model");
        // The section type is handed back so each new section's type id can be checked against it.
        // The 3D type sits beside it as a type of another family.
        type = (ViewFamilyType)doc.Add(new ViewFamilyType { Name = "Building Section", ViewFamily = ViewFamily.Section });
        doc.Add(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
        // The name "Cut 1" is already taken, so new sections named "Cut" number from 2.
        doc.Add(new View { Name = "Cut 1", ViewType = ViewType.Section });
        return doc;
    }

    /// <summary>
    /// A null box is allowed here, as the grid case uses.
    /// </summary>
    private static Element Linear(Document doc, XYZ start, XYZ end, BoundingBoxXYZ box) =>
        doc.Add(new Element { Location = new LocationCurve(Line.CreateBound(start, end)), BoundingBox = box });

    private static CommandRun Run(Document doc, long[] pick, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc, pick).Execute(new SectionCommand(), steps);

    /// <summary>The section dialog's boxes: the name, then the depth.</summary>
    private static TextBox Box(Form form, int index) => All(form).OfType<TextBox>().ElementAt(index);

    [Fact]
    public void Execute_MakesOneSectionAlongEachPickedElement_NamedWithTheFirstFreeNumbers()
    {
        Document doc = Model(out ViewFamilyType type);
        // The wall runs 30 along X and is 12 high.
        Element wall = Linear(doc, new XYZ(0, 0, 0), new XYZ(30, 0, 0), new BoundingBoxXYZ { Min = new XYZ(0, -0.5, 0), Max = new XYZ(30, 0.5, 12) });
        // The duct runs 20 along Y at height 20.
        Element duct = Linear(doc, new XYZ(0, 5, 20), new XYZ(0, 25, 20), new BoundingBoxXYZ { Min = new XYZ(-0.5, 5, 19.5), Max = new XYZ(0.5, 25, 20.5) });

        // The wall is picked twice and still gets one section; 1524 mm is 5 ft.
        var run = Run(doc, [wall.Id.Value, duct.Id.Value, wall.Id.Value],
            f => { Box(f, 0).Text = "Cut"; Box(f, 1).Text = "1524"; return f.AcceptButton; });

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Contains("2 section(s) created: Cut 2, Cut 3", run.Messages);
        var sections = new FilteredElementCollector(doc).OfClass(typeof(ViewSection)).Cast<ViewSection>().ToList();
        Assert.Equal(new[] { "Cut 2", "Cut 3" }, sections.Select(s => s.Name));
        Assert.All(sections, s => Assert.Equal(type.Id, s.GetTypeId()));
        BoundingBoxXYZ wallBox = sections[0].CropBox, ductBox = sections[1].CropBox;
        // The origin is the line's midpoint (15, 0, 0), BasisX follows the line and BasisY points
        // up. BasisZ is their cross product, (1,0,0) × (0,0,1) = (0, -1, 0).
        Assert.Equal("(15, 0, 0) (1, 0, 0) (0, 0, 1) (0, -1, 0)", Describe(wallBox.Transform));
        // X spans ±15, half the 30 length. Y spans the box's height 0..12. Z spans -5..0, the 5 ft
        // depth taken behind the cut.
        Assert.Equal("(-15, 0, -5) (15, 12, 0)", $"{wallBox.Min} {wallBox.Max}");
        // The duct's direction is (0,1,0), and (0,1,0) × (0,0,1) = (1, 0, 0) gives BasisZ. The
        // midpoint is (0, 15, 20).
        Assert.Equal("(0, 15, 20) (0, 1, 0) (0, 0, 1) (1, 0, 0)", Describe(ductBox.Transform));
        // X spans ±10, half of 20. Y spans box Z 19.5..20.5 less the origin's 20, which gives
        // -0.5..0.5.
        Assert.Equal("(-10, -0.5, -5) (10, 0.5, 0)", $"{ductBox.Min} {ductBox.Max}");
    }

    private static string Describe(Transform t) => $"{t.Origin} {t.BasisX} {t.BasisY} {t.BasisZ}";

    [Fact]
    public void Execute_SkipsElementsWithoutLengthInPlanOrHeight()
    {
        Document doc = Model(out _);
        Element wall = Linear(doc, new XYZ(0, 0, 0), new XYZ(10, 0, 0), new BoundingBoxXYZ { Min = new XYZ(0, -0.5, 0), Max = new XYZ(10, 0.5, 10) });
        // The riser is vertical, so it has no length in plan.
        Element riser = Linear(doc, new XYZ(2, 2, 0), new XYZ(2, 2, 12), new BoundingBoxXYZ { Min = new XYZ(1.9, 1.9, 0), Max = new XYZ(2.1, 2.1, 12) });
        // The grid has no bounding box, so it has no height.
        Element grid = Linear(doc, new XYZ(0, 0, 0), new XYZ(0, 60, 0), null);

        var run = Run(doc, [riser.Id.Value, grid.Id.Value, wall.Id.Value], f => f.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        // Only the wall yields a section.
        Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ViewSection)));
    }

    [Fact]
    public void Execute_PickingNoLinearElement_ShowsTheMessageAndChangesNothing()
    {
        Document doc = Model(out _);
        // A point location makes this element not linear.
        Element desk = doc.Add(new Element { Location = new LocationPoint(new XYZ(5, 5, 0)) });

        // No dialog steps are given, because the pick alone ends the run.
        var run = Run(doc, [desk.Id.Value]);

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.StartsWith($"TaskDialog '{SectionMakerDialog.SectionMakerCaption}': Pick", run.Messages);
        Assert.Empty(doc.Changes);
    }

    [Fact]
    public void Dialog_RefusesADepthThatIsNoNumberAboveZero_AndCancelCreatesNothing()
    {
        Document doc = Model(out _);
        Element wall = Linear(doc, new XYZ(0, 0, 0), new XYZ(10, 0, 0), new BoundingBoxXYZ { Min = new XYZ(0, -0.5, 0), Max = new XYZ(10, 0.5, 10) });
        var run = Run(doc, [wall.Id.Value],
            f => { Box(f, 1).Text = "0"; return f.AcceptButton; },
            f => { Box(f, 1).Text = "deep"; return f.AcceptButton; },
            f => f.CancelButton);

        // Had either depth been taken, the dialog would have closed and a section been made.
        Assert.Equal(Result.Cancelled, run.Result);
        // No task dialog or summary is raised.
        Assert.Empty(run.Messages);
        Assert.Empty(doc.Changes);
    }
}
