/*
 * Model() builds one small sheet fixture that every test reads. The Execute tests go through
 * CommandRun, whose callback sets up the dialog and returns the button to press. The dialog test
 * calls Drive with one handler for each showing of the dialog, in turn. Each handler returns
 * AcceptButton, and a refused press shows the dialog again, so the next handler reads the status
 * label the refusal left. The scan test calls ElementLabels and SheetGeometry directly, without
 * the dialog.
 */
using System.Windows.Forms;
using View = Autodesk.Revit.DB.View;
using AlriLin.Revit.Annotations;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using ExportOptions = DuplicateScan.ExportOptions;
using static App.Tests.CommandHarness;

namespace App.Tests;

// The sheet annotations command through Execute, the dialog's refusals, and the scan and placement
// rules it rests on, on a stand-in document.
public class AnnotationCommandTests
{
    /// <summary>
    /// Shared by the fixture's elements, so the labels in the expected messages read "[Walls]" and
    /// "[Furniture]" and the category filter can match "Walls" by name.
    /// </summary>
    private static readonly Category Walls = new Category((BuiltInCategory)(-2000011), "Walls");
    private static readonly Category Furniture = new Category((BuiltInCategory)(-2000080), "Furniture");

    /// <summary>
    /// Sheet A-101 with plan "Level 1" at 1:100 in a viewport centred at (1, 1) ft on the sheet; walls
    /// 10 (tagged by 30) and 11, a desk 12, a dimension 31 from wall 11 to the desk.
    /// </summary>
    private static Document Model()
    {
        var doc = new Document("model");
        var plan = doc.Add(new View { Id = new ElementId(40), Name = "Level 1", ViewType = ViewType.FloorPlan });
        doc.Add(new ViewSheet { Id = new ElementId(50), Name = "Ground Floor", SheetNumber = "A-101" });
        // A 1 x 1 ft box from (0.5, 0.5) to (1.5, 1.5) puts the viewport's centre at (1, 1) ft,
        // which the placement numbers in the scan test are built on.
        doc.Add(new Viewport { Id = new ElementId(52), ViewId = plan.Id, SheetId = new ElementId(50), BoxOutline = new Outline(new XYZ(0.5, 0.5, 0), new XYZ(1.5, 1.5, 0)) });
        doc.Add(new Wall { Id = new ElementId(10), Name = "Basic Wall", Category = Walls, Location = new LocationCurve(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(20, 0, 0))), BoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, -0.5, 0), Max = new XYZ(20, 0.5, 10) } });
        doc.Add(new Wall { Id = new ElementId(11), Name = "Basic Wall", Category = Walls, Location = new LocationCurve(Line.CreateBound(new XYZ(0, 10, 0), new XYZ(20, 10, 0))), BoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 9.5, 0), Max = new XYZ(20, 10.5, 10) } });
        doc.Add(new FamilyInstance { Id = new ElementId(12), Name = "Desk", Category = Furniture, Location = new LocationPoint(new XYZ(10, 5, 0)), BoundingBox = new BoundingBoxXYZ { Min = new XYZ(9, 4, 0), Max = new XYZ(11, 6, 3) } });
        // Owned by the plan view, so the scan of that view finds it. Wall 10 is its only target,
        // which leaves walls 11 and desk 12 untagged.
        var tag = new IndependentTag { Id = new ElementId(30), Name = "Wall Tag", OwnerViewId = plan.Id };
        tag.TaggedIds.Add(new ElementId(10));
        doc.Add(tag);
        var dimension = new Dimension { Id = new ElementId(31), Name = "Linear", OwnerViewId = plan.Id };
        // GetElement looks the targets up by id, so wall 11 and desk 12 must be added before these
        // references are made.
        dimension.References.Append(new Reference(doc.GetElement(new ElementId(11))));
        dimension.References.Append(new Reference(doc.GetElement(new ElementId(12))));
        doc.Add(dimension);
        return doc;
    }

    [Fact]
    public void Execute_ListsTheTagsAndDimensionsPerSheetAndSavesTheReport()
    {
        // The handler ticks the plan in the views list and presses OK. The sheets and categories
        // stay as the dialog opens them.
        var run = new CommandRun(Model()).Execute(new AnnotationCommand(), form =>
        {
            // Draw the plan on its own too (the views list is the third list).
            All(form).OfType<CheckedListBox>().Last().SetItemChecked(0, true);
            return form.AcceptButton;
        });

        Assert.Equal(Result.Succeeded, run.Result);
        // Two elements are untagged: wall 11 and desk 12, because the tag covers only wall 10 and
        // the dimension doesn't count as a tag.
        Assert.Equal($"TaskDialog '{SheetAnnotationsFilter.SheetAnnotationsTitle}': A-101 Ground Floor: 1 tags, 1 dimensions, 2 elements untagged\n" +
                     "  tag 30 -> Basic Wall [Walls] 10\n" +
                     "  dimension 31 -> Basic Wall [Walls] 11, Desk [Furniture] 12\n" +
                     "Report: " + run.ReportPath + "\n", run.Messages);
        Assert.Contains("<svg class=\"sheet\"", run.Report);
        Assert.Contains("<svg class=\"vw\"", run.Report);
        // The report's copy action carries the ids of the untagged elements, 11 and 12, and their
        // count, 2.
        Assert.Contains("copyAll('11,12',2)", run.Report);
    }

    [Fact]
    public void Execute_WithoutSheets_SaysSo()
    {
        // No handler is given: with no ViewSheet in the model the command returns Cancelled after
        // its TaskDialog, before the filter dialog would open.
        var run = new CommandRun(new Document("empty")).Execute(new AnnotationCommand());

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Equal($"TaskDialog '{SheetAnnotationsFilter.SheetAnnotationsTitle}': The model has no sheets.\n", run.Messages);
    }

    [Fact]
    public void Dialog_RefusesNoSheetThenNoKindAndPassesAllAsEmpty()
    {
        var statuses = new List<string>();
        bool untaggedWithoutTags = true;
        CheckedListBox List(Form f, int i) => All(f).OfType<CheckedListBox>().ElementAt(i);
        CheckBox Box(Form f, string text) => All(f).OfType<CheckBox>().Single(c => c.Text == text);
        string Status(Form f) => All(f).OfType<Label>().Last().Text;

        // First press: no sheet is ticked, so it is refused. Second: sheet A-102 is ticked, Doors
        // is unticked and both kinds are cleared, so it is refused again. Third: Dimensions is
        // ticked, so it is accepted. The views list is never touched.
        ExportOptions options = Drive(() => SheetAnnotationsFilter.Show(new[] { "A-101 x", "A-102 y" }, new[] { "Walls", "Doors" }, new[] { "Level 1" }), null,
            f =>
            {
                List(f, 0).SetItemChecked(0, false);
                List(f, 0).SetItemChecked(1, false);
                return f.AcceptButton;
            },
            f =>
            {
                statuses.Add(Status(f));
                List(f, 0).SetItemChecked(1, true);
                List(f, 1).SetItemChecked(1, false);
                Box(f, "Tags").Checked = false;
                Box(f, "Dimensions").Checked = false;
                return f.AcceptButton;
            },
            f =>
            {
                statuses.Add(Status(f));
                // Read while Tags is still unticked from the second round, so it shows the
                // untagged option switched off without tags.
                untaggedWithoutTags = Box(f, "Mark the elements left untagged").Enabled;
                Box(f, "Dimensions").Checked = true;
                return f.AcceptButton;
            });

        Assert.Equal(new[] { StringTable.GetNoPrimarySelectedMessage(), StringTable.GetNoOptionSelectedMessage() }, statuses);
        Assert.False(untaggedWithoutTags);
        // Only the second sheet is ticked back on in the second round, so it is the only one left.
        Assert.Equal(new[] { "A-102 y" }, options.SheetLabels);
        Assert.Equal(new[] { "Walls" }, options.CategoryNames);
        Assert.Empty(options.ViewNames);
        Assert.False(options.IncludeTags);
        Assert.True(options.IncludeDimensions);
        // Tags ended unticked, so marking the untagged elements stays off too.
        Assert.False(options.MarkUntagged);
    }

    [Fact]
    public void Scan_KeepsTheChosenKindsAndCategoriesAndPlacesTheViewOnTheSheet()
    {
        Document doc = Model();
        var sheet = (ViewSheet)doc.GetElement(new ElementId(50));

        // With only Walls chosen, dimension 31 keeps wall 11 and drops desk 12. A default
        // ExportOptions leaves dimensions out, so only tag 30 remains.
        var walls = ElementLabels.ScanSheet(doc, sheet, "A-101", new ExportOptions { IncludeDimensions = true, CategoryNames = new List<string> { "Walls" } }).Views.Single();
        var tagsOnly = ElementLabels.ScanSheet(doc, sheet, "A-101", new ExportOptions()).Views.Single();
        var scanned = ElementLabels.ScanSheet(doc, sheet, "A-101", new ExportOptions { IncludeDimensions = true });
        int placed = SheetGeometry.PlaceSheet(doc, sheet, scanned);

        // The dimension keeps only its wall when walls alone are chosen; without dimensions only the tag is left.
        Assert.Equal(new[] { "30: 10", "31: 11" }, walls.Rows.Select(r => $"{r.Id}: {string.Join(",", r.Targets.Select(t => t.Id))}"));
        Assert.Equal(new long[] { 30 }, tagsOnly.Rows.Select(r => r.Id));
        var view = scanned.Views.Single();
        // PlaceSheet's return is checked only as a count here, and it is 3 for this sheet.
        Assert.Equal(3, placed);
        Assert.Equal(new long[] { 11, 12 }, view.Untagged().Select(t => t.Id));
        // The view's middle (10, 5) ft lands on the viewport's centre (1, 1) ft at 1:100: wall 10 runs
        // from (0.9, 0.95) to (1.1, 0.95) ft on the sheet.
        var wall = view.Placements.First(p => p.GetElementId() == 10);
        Assert.Equal(RevitSchema.PlacementKind.Line, wall.GetKind());
        // Placements are in millimetres: 0.9 ft × 304.8 = 274.32, 0.95 ft gives 289.56 and 1.1 ft
        // gives 335.28. The model x of 0..20 sits 10 ft either side of the middle, and 10 / 100 =
        // 0.1 ft from centre 1. The wall at y 0 lies 5 ft below the middle, 0.05 ft on the sheet,
        // which gives 0.95.
        Assert.Equal(new[] { 274.32, 289.56, 335.28, 289.56 }, new[] { wall.GetX1(), wall.GetY1(), wall.GetX2(), wall.GetY2() }.Select(v => Math.Round(v, 2)));
        // The desk has a LocationPoint, so it is placed as a point, where the wall's LocationCurve
        // gives a line.
        Assert.Equal(RevitSchema.PlacementKind.Point, view.Placements.First(p => p.GetElementId() == 12).GetKind());
    }
}
