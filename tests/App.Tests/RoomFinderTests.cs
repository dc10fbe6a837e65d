/*
 * Checks the command that writes into each furniture element the name and number of the room it
 * stands in. Model builds a level with two rooms and desks placed at given points. Run executes
 * RoomElementsCommand with dialog steps, and Value reads a written parameter back. The first two
 * tests go through the command and its dialog. The third calls RevitHelpers.FindElementRooms
 * directly and reruns it on the same document, so each pass starts from the values the previous
 * pass wrote.
 */
using System.Windows.Forms;
using AlriLin.Revit.RoomElements;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using static App.Tests.CommandHarness;

namespace App.Tests;

public class RoomFinderTests
{
    /// <summary>
    /// One instance is shared by every desk and by SurveyOptions.Categories in the third test, so
    /// the category chosen in the options is the very object the desks carry.
    /// </summary>
    private static readonly Category Furniture = new Category((BuiltInCategory)(-2000080), "Furniture") { AllowsBoundParameters = true };

    /// <summary>Office 101 (0..15) and Meeting 102 (15..30) on a level at 0, both 20 deep and 12 high; the desks are added by each test.</summary>
    private static Document Model(params (long Id, double X, double Y, double Z)[] desks)
    {
        var doc = new Document("Rooms");
        doc.Add(new Level { Id = new ElementId(1), Name = "Level 1" });
        doc.Add(Room(20, "101", "Office", new XYZ(0, 0, 0), new XYZ(15, 20, 12)));
        doc.Add(Room(21, "102", "Meeting", new XYZ(15, 0, 0), new XYZ(30, 20, 12)));
        // Desks are added after the level and rooms they refer to by id.
        foreach (var d in desks) doc.Add(Desk(d.Id, new XYZ(d.X, d.Y, d.Z)));
        return doc;
    }

    /// <summary>
    /// The room's extent is only its axis-aligned bounding box. ROOM_AREA is the plan footprint,
    /// for example Office (15 - 0) × (20 - 0) = 300.
    /// </summary>
    private static Room Room(long id, string number, string name, XYZ min, XYZ max)
    {
        var room = new Room { Id = new ElementId(id), Category = new Category(BuiltInCategory.OST_Rooms, "Rooms"), LevelId = new ElementId(1), BoundingBox = new BoundingBoxXYZ { Min = min, Max = max } };
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_NUMBER, "ROOM_NUMBER"), StorageType.String, number));
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_NAME, "ROOM_NAME"), StorageType.String, name));
        room.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.ROOM_AREA, "ROOM_AREA"), StorageType.Double, (max.X - min.X) * (max.Y - min.Y)));
        return room;
    }

    /// <summary>
    /// Carries a point location and the two parameters the command fills, keyed by StringTable's
    /// names. The name always starts empty, and a non-empty number stands for a value already set
    /// before the run.
    /// </summary>
    private static FamilyInstance Desk(long id, XYZ point, string number = "")
    {
        var desk = new FamilyInstance { Id = new ElementId(id), Category = Furniture, LevelId = new ElementId(1), Location = new LocationPoint(point) };
        desk.Parameters.Insert(new Parameter(new Definition(StringTable.RoomNameKey()), StorageType.String, ""));
        desk.Parameters.Insert(new Parameter(new Definition(StringTable.RoomNumberKey()), StorageType.String, number));
        return desk;
    }

    /// <summary>
    /// Reads the element's parameter by key as a string.
    /// </summary>
    private static string Value(Document doc, long id, string key) => doc.GetElement(new ElementId(id)).LookupParameter(key).AsString();

    private static CommandRun Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new RoomElementsCommand(), steps);

    [Fact]
    public void Execute_WritesEachElementsRoomAndReportsThoseInNone()
    {
        // Desk 30 at X 5 falls in Office (X 0..15), desk 31 at X 20 falls in Meeting (X 15..30),
        // and desk 32 at (45, 40) falls in neither box.
        var doc = Model((30, 5, 5, 0), (31, 20, 10, 0), (32, 45, 40, 0));

        // The single step accepts the dialog with its initial choices.
        var run = Run(doc, form => form.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Equal(("Office", "101"), (Value(doc, 30, StringTable.RoomNameKey()), Value(doc, 30, StringTable.RoomNumberKey())));
        Assert.Equal(("Meeting", "102"), (Value(doc, 31, StringTable.RoomNameKey()), Value(doc, 31, StringTable.RoomNumberKey())));
        Assert.Equal("", Value(doc, 32, StringTable.RoomNameKey()));
        // There are two changes, name and number, for each of the two placed desks, and none for
        // desk 32.
        Assert.Equal(4, doc.Changes.Count);
        // The unplaced desk is listed in the report by its id.
        Assert.Contains("<td>32</td>", run.Report);
        Assert.Contains("(no room)", run.Report);
        Assert.Contains("Office", run.Report);
    }

    [Fact]
    public void Dialog_RefusesNoCategoryAndCancelChangesNothing()
    {
        var doc = Model((30, 5, 5, 0));
        string shown = null;

        var run = Run(doc,
            form =>
            {
                // The dialog is expected to hold exactly one checked list; Single throws
                // otherwise.
                var list = All(form).OfType<CheckedListBox>().Single();
                for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, false);
                return form.AcceptButton;
            },
            form => { shown = All(form).OfType<FlowLayoutPanel>().First().Controls.OfType<Label>().Last().Text; return form.CancelButton; });

        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Equal(StringTable.GetNoItemsSelectedMessage(), shown);
        Assert.Empty(doc.Changes);
        // An empty model run with no steps also ends Cancelled.
        Assert.Equal(Result.Cancelled, Run(new Document("Empty")).Result);
    }

    [Fact]
    public void FindElementRooms_FallsBackToRoomHeightThenNearestRoom_SearchesLinks_KeepsSetValues()
    {
        // 40 sits below the office, 41 half a foot beyond the meeting room, 42 in a linked room.
        var doc = Model((40, 5, 5, -2), (41, 30.5, 10, 0));
        // Desk 42 starts with the number "kept" to show that a set value survives when Overwrite
        // is off.
        doc.Add(Desk(42, new XYZ(105, 5, 1), "kept"));
        var link = new Document("Lab");
        link.Add(new Level { Id = new ElementId(1), Name = "Level 1" });
        link.Add(Room(20, "L1", "Lab", new XYZ(0, 0, 0), new XYZ(10, 10, 12)));
        // The link is shifted +100 in X, so the Lab room's 0..10 box covers X 100..110, and desk
        // 42 at (105, 5, 1) lies inside it.
        doc.Add(new RevitLinkInstance { Id = new ElementId(60), Category = new Category(BuiltInCategory.OST_RvtLinks, "Links"), LinkDocument = link, TotalTransform = Transform.CreateTranslation(new XYZ(100, 0, 0)) });
        string name = StringTable.RoomNameKey();
        // ExpandHeight, MaxDistance and Overwrite keep their initial values for the first pass.
        var options = new ModelSurveyDialog.SurveyOptions { Categories = { Furniture }, WriteValues = true };

        var summary = RevitHelpers.FindElementRooms(doc, options);
        // Desk 40 at Z -2 is below the office floor and desk 41 at X 30.5 is past Meeting's X 30,
        // so both stay empty. Desk 42 gets the linked room's name, but its number stays "kept".
        Assert.Equal(("", "", "Lab", "kept"), (Value(doc, 40, name), Value(doc, 41, name), Value(doc, 42, name), Value(doc, 42, StringTable.RoomNumberKey())));
        // The two unplaced desks are 40 and 41.
        Assert.Contains(("In no room", "2"), summary);

        options.ExpandHeight = true;
        // ExpandHeight places desk 40 in Office. Desk 41 is 0.5 beyond Meeting, which exceeds 0.4,
        // so it stays unplaced.
        options.MaxDistance = 0.4;
        RevitHelpers.FindElementRooms(doc, options);
        Assert.Equal(("Office", ""), (Value(doc, 40, name), Value(doc, 41, name)));

        options.MaxDistance = 1;
        // A distance of 1 now covers desk 41's 0.5 gap. Overwrite replaces "kept" with the Lab
        // room's number L1.
        options.Overwrite = true;
        summary = RevitHelpers.FindElementRooms(doc, options);
        Assert.Equal(("Meeting", "L1"), (Value(doc, 41, name), Value(doc, 42, StringTable.RoomNumberKey())));
        Assert.Contains(("In no room", "0"), summary);
    }
}
