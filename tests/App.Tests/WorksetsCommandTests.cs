/*
 * Checks moving elements between worksets. Model builds a workshared document with worksets
 * Architecture (2) and MEP (3), three walls with Mark values, a desk instance with its family and
 * type, and an active view. The command tests choose a target workset and category in the dialog
 * and read the report's embedded group-data JSON. The AssignWorksets tests call WorksetHelpers
 * inside a Transaction through Assign, which returns the moved and refused counts. On lists the
 * ids found on one workset.
 */
using System.Text.Json;
using System.Windows.Forms;
using AlriLin.Revit.Worksets;
using App.Speech;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;
using static App.Tests.CommandHarness;

namespace App.Tests;

public class WorksetsCommandTests
{
    private static readonly Category Walls = new Category((BuiltInCategory)(-2000011), "Walls");
    private static readonly Category Furniture = new Category((BuiltInCategory)(-2000080), "Furniture");

    /// <summary>Worksets Architecture (2) and MEP (3); walls 10-12 (Mark W1, W1, W2; 12 pinned) and a desk, all on Architecture.</summary>
    private static Document Model(bool workshared = true)
    {
        // A model that is not workshared is used to show the command failing before any dialog.
        var doc = new Document("Office") { IsWorkshared = workshared };
        doc.AddWorkset(new Workset(2, "Architecture"));
        doc.AddWorkset(new Workset(3, "MEP"));
        foreach ((long id, string mark) in new[] { (10L, "W1"), (11L, "W1"), (12L, "W2") })
        {
            // Wall 12 is pinned, which the command path leaves in place.
            var wall = new Wall { Id = new ElementId(id), Name = "Basic Wall", Category = Walls, WorksetId = new WorksetId(2), Pinned = id == 12 };
            wall.Parameters.Insert(new Parameter(new Definition("Mark"), StorageType.String, mark));
            doc.Add(wall);
        }
        doc.Add(new Family { Id = new ElementId(24), Name = "Desk", Category = Furniture });
        doc.Add(new FamilySymbol { Id = new ElementId(25), Name = "Desk 1600", Category = Furniture, FamilyId = new ElementId(24) });
        // The instance links to its type by TypeId, and the type links to the family by FamilyId.
        // Only the instance is given a workset.
        doc.Add(new FamilyInstance { Id = new ElementId(26), Name = "Desk 1600", Category = Furniture, TypeId = new ElementId(25), WorksetId = new WorksetId(2) });
        // View 40 is later the owner of the view note.
        doc.ActiveView = (View)doc.Add(new View { Id = new ElementId(40), Name = "Level 1" });
        return doc;
    }

    private static CommandRun Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new WorksetsCommand(), steps);

    [Fact]
    public void Execute_MovesTheChosenCategoryButItsPinnedWallAndSavesTheGroupingPage()
    {
        Document doc = Model();

        var run = Run(doc, form =>
        {
            // The combos are found by position: the first takes the target workset and the second
            // takes the category.
            ComboBox[] combos = All(form).OfType<ComboBox>().ToArray();
            combos[0].SelectedItem = "MEP";
            combos[1].SelectedItem = "Walls";
            CheckBox[] checks = All(form).OfType<CheckBox>().ToArray();
            checks[1].Checked = true;
            checks[2].Checked = true;
            return form.AcceptButton;
        });

        Assert.Equal(Result.Succeeded, run.Result);
        // Pinned wall 12 is not moved, and it is not counted as refused either.
        Assert.StartsWith("2 element(s) moved to MEP, 0 refused.", run.Message);
        // Each move is logged as the element's ELEM_PARTITION_PARAM going from 2 to 3.
        Assert.Equal(new[] { "Worksets: 10 'ELEM_PARTITION_PARAM': 2 -> 3", "Worksets: 11 'ELEM_PARTITION_PARAM': 2 -> 3" }, doc.Changes);
        // The pinned wall stays on Architecture.
        Assert.Equal(2, doc.GetElement(new ElementId(12)).WorksetId.IntegerValue);
        // The JSON is cut out between the group-data script tag's opening and its closing tag.
        string json = run.Report.Split(new[] { "id=\"group-data\">" }, StringSplitOptions.None)[1].Split(new[] { "</script>" }, StringSplitOptions.None)[0];
        using JsonDocument data = JsonDocument.Parse(json);
        JsonElement root = data.RootElement;
        // After the move, Architecture holds wall 12 and the desk, and MEP holds walls 10 and 11.
        Assert.Equal(new[] { "Architecture:2", "MEP:2" }, root.GetProperty("worksets").EnumerateArray().Select(b => b.GetProperty("name").GetString() + ":" + b.GetProperty("n").GetInt32()));
        Assert.Equal(2, root.GetProperty("noWorkset").GetInt32());
        JsonElement wall = root.GetProperty("families").EnumerateArray().Single(f => f.GetProperty("label").GetString() == "Basic Wall");
        Assert.Equal(new[] { "Architecture", "MEP" }, wall.GetProperty("worksets").EnumerateArray().Select(w => w.GetString()));
        // The Basic Wall family spans both worksets with its three walls.
        Assert.Equal(3, wall.GetProperty("n").GetInt32());
    }

    [Fact]
    public void Execute_OnAModelThatIsNotWorkshared_FailsWithItsMessageAndNoDialog()
    {
        Document doc = Model(workshared: false);
        bool shown = false;

        var run = Run(doc, form => { shown = true; return null; });

        Assert.Equal(Result.Failed, run.Result);
        Assert.StartsWith("The model is not workshared", run.Message);
        // The step never ran, so no dialog opened.
        Assert.False(shown);
        Assert.Empty(doc.Changes);
    }

    [Fact]
    public void Dialog_FamilyModeWithoutAName_StaysOpenWithItsNote()
    {
        Document doc = Model();
        string note = null;

        var run = Run(doc,
            form =>
            {
                // Family mode is chosen without typing a family name.
                All(form).OfType<RadioButton>().Single(r => r.Text == nameof(ViewProxies.FilterMode.Family)).Checked = true;
                return form.AcceptButton;
            },
            form => { note = All(form).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t == "Enter the family name."); return null; });

        Assert.Equal("Enter the family name.", note);
        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Empty(doc.Changes);
    }

    private static (int, int) Assign(Document doc, WorksetHelpers.FilterOptions options)
    {
        using var t = new Transaction(doc, "t");
        t.Start();
        // The collector excludes element types, so the family and desk type are never candidates.
        var done = WorksetHelpers.AssignWorksets(doc, new FilteredElementCollector(doc).WhereElementIsNotElementType(), options);
        t.Commit();
        return done;
    }

    /// <summary>
    /// Returns the ids on a workset in collector order.
    /// </summary>
    private static long[] On(Document doc, int workset) =>
        new FilteredElementCollector(doc).Where(e => e.WorksetId.IntegerValue == workset).Select(e => e.Id.Value).ToArray();

    [Fact]
    public void AssignWorksets_PicksByFamilyAndByParameterValueIgnoringCase()
    {
        Document doc = Model();

        // The family name "desk" matches "Desk" ignoring case, which moves the desk instance 26 to
        // workset 3.
        Assert.Equal((1, 0), Assign(doc, new WorksetHelpers.FilterOptions { Mode = ViewProxies.FilterMode.Family, Path = "desk", Index = 3, Names = new List<string>() }));
        // Mark "w1" matches walls 10 and 11 ignoring case, while wall 12 (W2) stays.
        Assert.Equal((2, 0), Assign(doc, new WorksetHelpers.FilterOptions { Mode = ViewProxies.FilterMode.Parameter, Names = new List<string> { "Mark" }, Path = "w1", Index = 3 }));

        Assert.Equal(new long[] { 10, 11, 26 }, On(doc, 3));
    }

    [Fact]
    public void AssignWorksets_FromASourceWorkset_PassesOverTheTargetsOwnAndCountsRefusals()
    {
        Document doc = Model();
        // The note is owned by view 40, which makes it the element that refuses.
        var viewNote = new Element { Id = new ElementId(50), Name = "Note", Category = Walls, WorksetId = new WorksetId(2), OwnerViewId = new ElementId(40) };
        doc.Add(viewNote);
        // Wall 11 is put on MEP first, so it is passed over rather than moved.
        doc.GetElement(new ElementId(11)).WorksetId = new WorksetId(3);

        var done = Assign(doc, new WorksetHelpers.FilterOptions { Mode = ViewProxies.FilterMode.Source, IsEnabled = true, Title = "Architecture", Index = 3, Names = new List<string>() });

        // 10, 12 and the desk move; 11 is already there; the view-owned note refuses; the view sits on no user workset.
        Assert.Equal((3, 1), done);
        // Pinned wall 12 is among the elements moved in Source mode.
        Assert.Equal(new long[] { 10, 11, 12, 26 }, On(doc, 3));
        // The refused note keeps its Architecture workset.
        Assert.Equal(2, viewNote.WorksetId.IntegerValue);
    }
}
