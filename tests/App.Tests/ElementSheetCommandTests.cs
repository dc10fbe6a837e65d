/*
 * Tests the command that reports, for each picked element, the sheets whose placed views show it.
 * Build makes three levels, a floor plan of each of the first two placed on a sheet through a
 * Viewport, and a desk, a duct and a fan on those levels with bounding boxes. Run picks ids and
 * hands the sheet dialog its steps. SheetViewScan.Find is then called with ExportOptions2 set
 * through Options to check sheet filtering, labels, order, revisions, crop boxes and links.
 */
using System.Windows.Forms;
using AlriLin.Revit.Sheets;
using AlriLin.Revit.Views;
using App.Speech;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;
using static App.Tests.CommandHarness;

namespace App.Tests;

// On which sheet (element-sheets) run through its Execute on a stand-in document, its sheet dialog
// driven by CommandHarness; then the scan rules it rests on.
public class ElementSheetCommandTests
{
    /// <summary>
    /// Holds the document and the elements the tests look up after Build.
    /// </summary>
    private sealed class Model
    {
        public Document Doc = new Document("Office");
        public Element Desk, Duct, Roof;
        public View Plan1;
    }

    /// <summary>Levels at 0, 12 and 24 ft, a plan of each of the first two on its sheet, a desk and a duct under them and a unit on the roof.</summary>
    private static Model Build()
    {
        var m = new Model();
        Element level1 = m.Doc.Add(new Level { Name = "Level 1", Elevation = 0 });
        Element level2 = m.Doc.Add(new Level { Name = "Level 2", Elevation = 12 });
        Element roof = m.Doc.Add(new Level { Name = "Roof", Elevation = 24 });
        m.Plan1 = (View)m.Doc.Add(new View { Name = "Plan 1", ViewType = ViewType.FloorPlan, LevelId = level1.Id });
        View plan2 = (View)m.Doc.Add(new View { Name = "Plan 2", ViewType = ViewType.FloorPlan, LevelId = level2.Id });
        // Only A-102 gets a revision parameter, B; A-101 has none.
        Sheet(m.Doc, "A-102", "Ground Floor", "B", m.Plan1);
        Sheet(m.Doc, "A-101", "Upper Floor", null, plan2);
        var furniture = new Category(BuiltInCategory.OST_Rooms - 1000, "Furniture", CategoryType.Model);
        m.Desk = m.Doc.Add(new Element { Name = "Desk", Category = furniture, LevelId = level1.Id, BoundingBox = Box(4, 0, 3) });
        // The duct spans 19.5 to 20.5 ft, above Level 2 at 12 ft, and is expected on Plan 2's
        // sheet.
        m.Duct = m.Doc.Add(new Element { Name = "Duct", Category = furniture, LevelId = level2.Id, BoundingBox = Box(0, 19.5, 20.5) });
        // The roof level has no plan, so the fan is expected on no sheet.
        m.Roof = m.Doc.Add(new Element { Name = "Fan", Category = furniture, LevelId = roof.Id, BoundingBox = Box(0, 24, 26) });
        return m;
    }

    /// <summary>
    /// Each box is 2 ft wide in x and y, starting at x and at y = 0.
    /// </summary>
    private static BoundingBoxXYZ Box(double x, double bottom, double top) => new BoundingBoxXYZ { Min = new XYZ(x, 0, bottom), Max = new XYZ(x + 2, 2, top) };

    private static void Sheet(Document doc, string number, string name, string revision, View view)
    {
        var sheet = (ViewSheet)doc.Add(new ViewSheet { Name = name, SheetNumber = number, ViewType = ViewType.DrawingSheet });
        if (revision != null) sheet.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.SHEET_CURRENT_REVISION, "Revision"), StorageType.String, revision));
        doc.Add(new Viewport { ViewId = view.Id, SheetId = sheet.Id });
    }

    private static CommandRun Run(Document doc, long[] pick, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc, pick).Execute(new ElementSheetCommand(), steps);

    private static CheckBox Box(Form form, string startsWith) => All(form).OfType<CheckBox>().First(b => b.Text.StartsWith(startsWith));

    /// <summary>
    /// Pairs a change to the form with the button to press, so one dialog step can do both.
    /// </summary>
    private static Func<Form, IButtonControl> Set(Action<Form> change, Func<Form, IButtonControl> button) => f => { change(f); return button(f); };

    [Fact]
    public void Execute_ReportsTheSheetsWhosePlacedViewsShowEachPickedElement()
    {
        Model m = Build();

        var run = Run(m.Doc, [m.Desk.Id.Value, m.Duct.Id.Value, m.Roof.Id.Value], f => f.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        // The command only reads the model, so nothing is changed.
        Assert.Empty(m.Doc.Changes);
        string sep = App.Strings.StringTable.GetSheetSeparator();
        // One line per pick, in pick order: sheet number, the separator, sheet name and the view
        // in brackets.
        Assert.Contains($"{m.Desk.Id} Desk: A-102{sep}Ground Floor (Plan 1)\n{m.Duct.Id} Duct: A-101{sep}Upper Floor (Plan 2)\n{m.Roof.Id} Fan: on no sheet", run.Messages);
        // The report adds the revision, "rev B", only for the sheet that has one.
        Assert.Contains($"A-102{sep}Ground Floor (Plan 1) rev B</td>", run.Report);
        Assert.Contains($"<td>A-101{sep}Upper Floor (Plan 2)</td>", run.Report);
        Assert.Contains("o-skip\">No sheet", run.Report);
        Assert.Contains("class=\"note\"", run.Report);
    }

    [Fact]
    public void Execute_PickingNothing_ShowsTheMessageAndOpensNoDialog()
    {
        Model m = Build();

        // Only a view is picked, so the command is expected to show its pick message first and
        // cancel without a report.
        var run = Run(m.Doc, [m.Plan1.Id.Value]);

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.StartsWith($"TaskDialog '{SheetSelectionDialog.SheetSelectionCaption}': Pick", run.Messages);
        Assert.Null(run.Report);
    }

    [Fact]
    public void Dialog_RefusesNoCheckedSheetWhenNamedOnly_AndNeitherRevisionsNorSorting_CancelGivesNothing()
    {
        Model m = Build();
        // Each accept here is refused and leaves the dialog open for the next step; the third step
        // cancels.
        var run = Run(m.Doc, [m.Desk.Id.Value],
            Set(f => Box(f, "Only").Checked = true, f => f.AcceptButton),
            Set(f => { Box(f, "Only").Checked = false; Box(f, "Current").Checked = false; }, f => f.AcceptButton),
            f => f.CancelButton);

        // Had either been taken, the dialog would have closed and the report been saved.
        Assert.Equal(Result.Cancelled, run.Result);
        // Nothing written to the console, so neither refusal showed a task dialog.
        Assert.Empty(run.Messages);
        Assert.Null(run.Report);
    }

    private static ExportOptions2 Options(Action<ExportOptions2> set)
    {
        var options = new ExportOptions2();
        set(options);
        return options;
    }

    [Fact]
    public void Scan_NamedSheetsOnly_LabelsWithoutTitles_OrderByName_AndRevisionOnlyWhenAsked()
    {
        Model m = Build();
        // The duct also shows on a third sheet holding the upper plan: by number it comes first, by name last.
        View plan2 = new FilteredElementCollector(m.Doc).OfClass(typeof(View)).Cast<View>().Single(v => v.Name == "Plan 2");
        // A third sheet, A-100 with revision C, also holds Plan 2.
        Sheet(m.Doc, "A-100", "Zone", "C", plan2);
        ElementId[] pick = [m.Duct.Id];

        // Sorted by number, A-100 comes before A-101; with titles off the labels are bare numbers,
        // and A-101 has an empty revision.
        var byNumber = SheetViewScan.Find(m.Doc, pick, Options(o => o.SetIncludeTitles(false))).Single().Sheets;
        Assert.Equal(new[] { ("A-100", "C"), ("A-101", "") }, byNumber.Select(s => (s.Sheet, s.Revision)));

        // By name "Upper Floor" sorts before "Zone", and with revisions off each revision is null.
        var byName = SheetViewScan.Find(m.Doc, pick, Options(o => { o.SetSortByName(true); o.SetIncludeRevisions(false); o.SetIncludeTitles(false); })).Single().Sheets;
        Assert.Equal(new[] { ("A-101", (string)null), ("A-100", null) }, byName.Select(s => (s.Sheet, s.Revision)));

        // Selecting the label of the first sheet GetSheets returns limits the result to that sheet
        // alone.
        var zone = SheetViewScan.Find(m.Doc, pick, Options(o => o.SetSelectedNames([SheetViewScan.Label(SheetViewScan.GetSheets(m.Doc)[0])]))).Single().Sheets;
        Assert.Equal(new[] { SheetViewScan.Label(SheetViewScan.GetSheets(m.Doc)[0]) }, zone.Select(s => s.Sheet));
    }

    [Fact]
    public void Scan_CountsLevelElementsThePlanDoesNotShowOnlyWhenAsked_AndLinksOnlyWhenAsked()
    {
        Model m = Build();
        // Plan 1 is cropped to the west; the desk stands east of it on its level.
        m.Plan1.CropBoxActive = true;
        // The crop reaches x = 2, while the desk's box spans x 4 to 6, so the plan does not show
        // it.
        m.Plan1.CropBox = new BoundingBoxXYZ { Min = new XYZ(-10, -10, -1), Max = new XYZ(2, 10, 11) };
        // A link instance whose box, x 0 to 2 and z 0 to 3, lies inside Plan 1's crop.
        Element link = m.Doc.Add(new RevitLinkInstance { Name = "Structure", Category = new Category(BuiltInCategory.OST_RvtLinks, "Links", CategoryType.Model), BoundingBox = Box(0, 0, 3) });
        ElementId[] pick = [m.Desk.Id, link.Id];

        // With default options the link is dropped, and the desk is kept but on no sheet because
        // the crop hides it.
        var plain = SheetViewScan.Find(m.Doc, pick, new ExportOptions2());
        Assert.Equal(new[] { m.Desk.Id }, plain.Select(r => r.Id));
        Assert.Empty(plain[0].Sheets);

        // Counting hidden elements puts the desk on Plan 1 through its level, and counting links
        // adds the link on the same plan.
        var all = SheetViewScan.Find(m.Doc, pick, Options(o => { o.SetIncludeHidden(true); o.SetIncludeLinks(true); }));
        Assert.Equal(new[] { m.Desk.Id, link.Id }, all.Select(r => r.Id));
        Assert.Equal(new[] { "Plan 1" }, all[0].Sheets.Select(s => s.View));
        Assert.Equal(new[] { "Plan 1" }, all[1].Sheets.Select(s => s.View));
    }
}
