/*
 * Tests duplicate finding and deleting. Wall places a wall at a point in one shared category,
 * optionally with a fixed id, and Run ticks the dialog's last check box and accepts.
 * DuplicateFinder.FindDuplicates groups elements at nearly the same point, marks the keeper and
 * gives a reason for each item held back, and DeleteDuplicates then removes items. The cases cover
 * the distance limit, cell edges, links, groups, grouping by type, filtering by the active view
 * and the category list.
 */
using System.Windows.Forms;
using View = Autodesk.Revit.DB.View;
using AlriLin.Revit.Duplicates;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using static App.Tests.CommandHarness;

namespace App.Tests;

// The duplicates command through Execute, and the scan rules it rests on, on a stand-in document.
public class DuplicatesCommandTests
{
    /// <summary>
    /// Takes bound parameters, which the category-name test below shows a category needs to be
    /// listed.
    /// </summary>
    private static readonly Category Walls = new Category((BuiltInCategory)(-2000011), "Walls") { AllowsBoundParameters = true };

    private static Element Wall(Document doc, double x, double y = 0, long id = 0)
    {
        var wall = new Wall { Category = Walls, Location = new LocationPoint(new XYZ(x, y, 0)) };
        // An id above zero replaces the one the document assigns; 0 keeps the assigned id.
        if (id > 0) wall.Id = new ElementId(id);
        return doc.Add(wall);
    }

    /// <summary>Runs Execute; the command's dialog gets the delete option ticked and OK.</summary>
    private static CommandRun Run(Document doc) =>
        new CommandRun(doc).Execute(new DuplicatesCommand(), f => { All(f).OfType<CheckBox>().Last().Checked = true; return f.AcceptButton; });

    [Fact]
    public void Execute_DeletesTheSecondWallAndSavesTheReport()
    {
        var doc = new Document("model");
        Wall(doc, 10);
        var twin = Wall(doc, 10.01);   // 3 mm away
        Wall(doc, 20);

        var run = Run(doc);

        Assert.Equal(Result.Succeeded, run.Result);
        // The twin no longer exists, two walls remain and exactly one change names the deleted
        // second wall.
        Assert.False(twin.IsValidObject);
        Assert.Equal(2, new FilteredElementCollector(doc).Count());
        Assert.Contains("deleted Wall 2", Assert.Single(doc.Changes));
        // The report marks both the kept and the deleted item.
        Assert.Contains("id-keep", run.Report);
        Assert.Contains("id-go", run.Report);
        Assert.Contains("1 deleted", run.Messages);
    }

    [Fact]
    public void Execute_WithoutDuplicates_SaysSoAndChangesNothing()
    {
        var doc = new Document("model");
        Wall(doc, 10);
        Wall(doc, 10.02);   // 6 mm away: outside the 5 mm tolerance

        var run = Run(doc);

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Empty(doc.Changes);
        Assert.Contains("No duplicate", run.Messages);
    }

    [Fact]
    public void Scan_ComparesAcrossCellEdgesAndKeepsTheHostsLowestId()
    {
        var doc = new Document("model");
        // 3.7 mm apart on both sides of a cell edge (x = 0): one group; its keeper is the lowest id.
        Wall(doc, 0.006, id: 5);
        Wall(doc, -0.006, id: 7);
        var options = new DuplicateFinder.ScanOptions();

        // Expects one group although the walls lie on either side of x = 0, so neighbouring cells
        // are compared too.
        var group = Assert.Single(DuplicateFinder.FindDuplicates(doc, options));

        Assert.Equal(new long[] { 5, 7 }, group.Items.Select(i => i.Id));
        Assert.True(group.Items[0].Keep);
        // The deletable item carries an empty reason.
        Assert.Equal("", group.Items[1].Reason);
    }

    [Fact]
    public void Scan_LinkedAndGroupedDuplicatesAreHeldBack()
    {
        var link = new Document("Structure");
        // Placed at the link's origin; the link instance below moves it by 10 along x, onto the
        // host walls.
        Wall(link, 0, id: 1);                       // at host x = 10 after the link's move
        var doc = new Document("model");
        Wall(doc, 10, id: 4);
        var grouped = Wall(doc, 10, id: 5);
        // Putting the wall in a group makes it be held back with the kbv reason.
        grouped.GroupId = new ElementId(99);
        Wall(doc, 10, id: 6);
        doc.Add(new RevitLinkInstance { Id = new ElementId(50), LinkDocument = link, TotalTransform = Transform.CreateTranslation(new XYZ(10, 0, 0)) });

        var groups = DuplicateFinder.FindDuplicates(doc, new DuplicateFinder.ScanOptions());
        int deleted = DuplicateFinder.DeleteDuplicates(doc, groups);

        var items = Assert.Single(groups).Items;
        // Host items come in id order with the lowest, 4, kept; the grouped 5 and the linked 1 are
        // held back, and only 6, with an empty reason, is deleted, as the count of 1 confirms.
        Assert.Equal(new[] { "4 keep", "5 " + StringTable.kbv(), "6 ", "1 " + StringTable.kbu() }, items.Select(i => $"{i.Id} {(i.Keep ? "keep" : i.Reason)}"));
        Assert.Equal("Structure", items[3].Source);
        Assert.Equal(1, deleted);
        Assert.Null(doc.GetElement(new ElementId(6)));
        Assert.NotNull(doc.GetElement(new ElementId(5)));
    }

    [Fact]
    public void Scan_GroupsByCategoryUnlessByTypeAndSkipsLinksHiddenInTheActiveView()
    {
        var doc = new Document("model");
        var typeA = doc.Add(new ElementType { Name = "A" });
        var typeB = doc.Add(new ElementType { Name = "B" });
        // Two walls at the same point but of different types: one group by category, none by type.
        Wall(doc, 10).TypeId = typeA.Id;
        Wall(doc, 10).TypeId = typeB.Id;
        var view = (View)doc.Add(new View { Name = "Plan" });
        doc.ActiveView = view;
        var link = new Document("Structure");
        // Two coincident walls in a link that has no move and is hidden in the active view.
        Wall(link, 30);
        Wall(link, 30);
        var instance = (RevitLinkInstance)doc.Add(new RevitLinkInstance { LinkDocument = link });
        instance.HiddenInViews.Add(view.Id);

        // By category there are two groups, the host pair and the linked pair; by type only the
        // linked pair, whose walls share the same unset type.
        Assert.Equal(2, DuplicateFinder.FindDuplicates(doc, new DuplicateFinder.ScanOptions()).Count);
        Assert.Single(DuplicateFinder.FindDuplicates(doc, new DuplicateFinder.ScanOptions { Grouping = HostTypes.GroupingMode.ByType }));
        // Restricting to the active view drops the hidden link's pair unless hidden links are
        // included.
        Assert.Single(DuplicateFinder.FindDuplicates(doc, new DuplicateFinder.ScanOptions { UseActiveView = true }));
        Assert.Equal(2, DuplicateFinder.FindDuplicates(doc, new DuplicateFinder.ScanOptions { UseActiveView = true, IncludeHiddenLinks = true }).Count);
    }

    [Fact]
    public void CategoryNames_KeepOnlyModelElementsThatTakeParameters()
    {
        var doc = new Document("model");
        // Gives each element a location at the origin, so only its category and kind decide
        // whether it is listed.
        Element Add(Element e, Category category)
        {
            e.Category = category;
            e.Location = new LocationPoint(XYZ.Zero);
            return doc.Add(e);
        }
        var conduits = new Category(BuiltInCategory.OST_Conduit, "Conduits") { AllowsBoundParameters = true };
        var lines = new Category(BuiltInCategory.OST_Lines, "Lines") { AllowsBoundParameters = false };
        var tags = new Category(BuiltInCategory.OST_TextNotes, "Text Notes", CategoryType.Annotation) { AllowsBoundParameters = true };
        var view = (View)doc.Add(new View { Name = "Plan" });
        Add(new Element(), conduits);
        Add(new Element(), lines);
        Add(new Element(), tags);
        Add(new Element(), conduits).OwnerViewId = view.Id;
        Add(new ElementType(), conduits);

        // Lines, which take no bound parameters, and annotation text notes drop out, and Conduits
        // is listed once although three conduit elements exist.
        Assert.Equal(new[] { "Conduits" }, DuplicateFinder.GetCategoryNames(doc));
    }
}
