/*
 * Checks the level change that moves elements from one level to another while keeping them where
 * they stand, using two levels at 0 and 10 ft. Wall builds an element whose base constraint names
 * its level and whose base offset is its height above that level, so the offset is what absorbs a
 * change of level. Change calls LevelCopyHelpers.CopyLevelElements directly with a source, a
 * target and a failure policy, while the first two tests go through the command and its dialog.
 * Each test reads back the report's rows, statuses and result to see what moved, what was skipped
 * and why.
 */
using System.Windows.Forms;
using AlriLin.Revit.LevelChange;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using Embedded;
using static App.Tests.CommandHarness;

namespace App.Tests;

// The level change command and the rules it rests on, on a stand-in document with two levels.
public class LevelChangeTests
{
    private static readonly Category Walls = new Category((BuiltInCategory)(-2000011), "Walls");

    private static (Document, Level, Level) TwoLevels()
    {
        var doc = new Document("levels");
        var low = (Level)doc.Add(new Level { Id = new ElementId(1), Name = "L1", Elevation = 0 });
        var high = (Level)doc.Add(new Level { Id = new ElementId(2), Name = "L2", Elevation = 10 });
        return (doc, low, high);
    }

    /// <summary>An element standing at height z on the level its base constraint names, with a base offset unless offset is false.</summary>
    private static Element Wall(Document doc, Level level, double z, bool offset = true, bool readOnly = false)
    {
        // The location point's z is the element's absolute height; tests compare it before and
        // after to show nothing shifted.
        var wall = new Wall { Category = Walls, LevelId = level.Id, Location = new LocationPoint(new XYZ(1, 2, z)) };
        // With readOnly set, the base constraint itself is read-only, and the change then skips
        // the element.
        wall.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.WALL_BASE_CONSTRAINT, "Base Constraint"), StorageType.ElementId, level.Id, readOnly));
        // The offset is z minus the level's elevation, e.g. z 3 on L1 gives 3.
        if (offset) wall.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset"), StorageType.Double, z - level.Elevation));
        return doc.Add(wall);
    }

    private static CopyReport Change(Document doc, Level from, Level to, FailurePolicy policy = FailurePolicy.Commit)
    {
        var options = new LevelCopyHelpers.CopyOptions();
        options.SetSourceLevel(from);
        options.SetTargetLevel(to);
        options.SetFailurePolicy(policy);
        return LevelCopyHelpers.CopyLevelElements(doc, options, null);
    }

    private static double Z(Element e) => ((LocationPoint)e.Location).Point.Z;

    [Fact]
    public void Execute_MovesTheLevelsElementsToTheTargetWhereTheyStand_AndReportsMovedAndSkipped()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        Element wall = Wall(doc, low, 3);
        // An element with neither parameter gives the change nothing to retarget, so it is skipped
        // with a reason.
        Element skipped = doc.Add(new Wall { Category = Walls, LevelId = low.Id });

        // The dialog opens on L1 → L2 with "confirm first": OK, then Yes to the preview, then the report is saved.
        var run = new CommandRun(doc).Execute(new LevelChangeCommand(), form => form.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        Assert.Equal(high.Id, wall.LevelId);
        Assert.Equal(high.Id, wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId());
        // Moving from L1 (0) to L2 (10) turns the offset of 3 into 3 - 10 = -7, which leaves z at
        // 3.
        Assert.Equal(-7, wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble(), 9);
        Assert.Equal(3, Z(wall), 9);
        // Both the moved element and the skipped one get a row in the saved report.
        Assert.Contains($"copyAll('{wall.Id.Value}',1)", run.Report);
        Assert.Contains($"copyAll('{skipped.Id.Value}',1)", run.Report);
        Assert.Contains(">" + LevelCopyHelpers.MovedStatus + "<", run.Report);
        Assert.Contains(">" + LevelCopyHelpers.SkippedStatus + "<", run.Report);
        Assert.Contains(StringTable.GetNoLevelParameterMessage(), run.Report);
    }

    [Fact]
    public void Dialog_RefusesTheSameLevelAsSourceAndTarget()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        var levels = new List<LevelInfo> { new LevelInfo(1, "L1", 0), new LevelInfo(2, "L2", 10) };
        string shown = null;

        // Setting both combo boxes to index 0 makes source and target the same level. After OK the
        // dialog stays open with its message; the second step reads that label and returns null,
        // and no choice comes back.
        var choice = Drive(() => SafeLevelChange.Show(null, levels), null,
            form => { All(form).OfType<ComboBox>().ToList().ForEach(combo => combo.SelectedIndex = 0); return form.AcceptButton; },
            form => { shown = All(form).OfType<Label>().FirstOrDefault(label => label.Text == StringTable.GetString3978())?.Text; return null; });

        Assert.Null(choice);
        Assert.Equal(StringTable.GetString3978(), shown);
    }

    [Fact]
    public void AnElementThatWouldMove_RollsTheWholeChangeBack()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        Element kept = Wall(doc, low, 3);
        // Without a base offset, this wall standing at 0 on L1 would land at L2's 10 ft. It
        // therefore counts as displaced, and the whole change rolls back, including the wall that
        // could have moved.
        Element noOffset = Wall(doc, low, 0, offset: false);

        CopyReport report = Change(doc, low, high);

        Assert.Equal(CopyResult.Failed, report.GetResult());
        Assert.Equal(new[] { noOffset.Id.Value }, report.GetDisplacedIds());
        Assert.All(new[] { kept, noOffset }, e => Assert.Equal(low.Id, e.LevelId));
        Assert.Equal(0, Z(noOffset), 9);
        // No change is recorded and every row reads not moved, so a failed run leaves the document
        // as it was.
        Assert.Empty(doc.Changes);
        Assert.All(report.GetRows(), row => Assert.Equal(LevelCopyHelpers.NotMovedStatus, row.GetStatus()));
    }

    [Fact]
    public void PreviewOnly_ReportsTheMoveAndChangesNothing()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        Element wall = Wall(doc, low, 3);

        // PreviewOnly reports the row a move would produce but changes nothing.
        CopyReport report = Change(doc, low, high, FailurePolicy.PreviewOnly);

        Assert.Equal(CopyResult.Previewed, report.GetResult());
        Assert.Equal(low.Id, wall.LevelId);
        Assert.Equal(LevelCopyHelpers.PreviewStatus, Assert.Single(report.GetRows()).GetStatus());
        Assert.Empty(doc.Changes);
    }

    [Fact]
    public void ElementsThatCannotBeReassigned_AreSkippedWithTheirReason()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        Element grouped = Wall(doc, low, 0);
        // Setting GroupId puts the wall in a group. This is one of four skip reasons checked here,
        // along with a read-only constraint, a free host parameter and a missing level parameter.
        grouped.GroupId = doc.Add(new Group()).Id;
        Element readOnly = Wall(doc, low, 0, readOnly: true);
        Element hosted = doc.Add(new FamilyInstance { Category = Walls, LevelId = low.Id });
        hosted.Parameters.Insert(new Parameter(new Definition(BuiltInParameter.INSTANCE_FREE_HOST_PARAM, "Host"), StorageType.String, "L1"));
        Element noLevelParameter = doc.Add(new Wall { Category = Walls, LevelId = low.Id });

        CopyReport report = Change(doc, low, high);

        var reasons = report.GetRows().ToDictionary(row => row.GetElementId(), row => row.GetNotes());
        // Skipped elements still leave the run successful; each skip reason is looked up by
        // element id.
        Assert.Equal(CopyResult.Success, report.GetResult());
        Assert.Equal(StringTable.GetInGroupMessage(), reasons[grouped.Id.Value]);
        // Only the start of the read-only reason is checked: a prefix, the parameter's name, then
        // a suffix.
        Assert.StartsWith(StringTable.GetString136() + "Base Constraint" + StringTable.GetReadOnlySuffix(), reasons[readOnly.Id.Value]);
        Assert.Equal(StringTable.GetHostedSkipPrefix() + "L1" + StringTable.GetHostedSkipSuffix(), reasons[hosted.Id.Value]);
        Assert.Equal(StringTable.GetNoLevelParameterMessage(), reasons[noLevelParameter.Id.Value]);
        Assert.All(new[] { grouped, readOnly, hosted, noLevelParameter }, e => Assert.Equal(low.Id, e.LevelId));
    }

    [Fact]
    public void AllLevels_GivesEachElementTheLevelItStandsOn()
    {
        (Document doc, Level low, Level high) = TwoLevels();
        Element upstairs = Wall(doc, low, 12);
        Element downstairs = Wall(doc, low, 4);
        var options = new LevelCopyHelpers.CopyOptions();
        // AllLevels takes no source or target. Each element goes to the level under its height: 12
        // ft is above L2's 10, while 4 ft is below it.
        options.SetCopyMode(CopyMode.AllLevels);

        CopyReport report = LevelCopyHelpers.CopyLevelElements(doc, options, null);

        Assert.Equal(CopyResult.Success, report.GetResult());
        Assert.Equal(high.Id, upstairs.LevelId);
        // 12 ft on L2 gives an offset of 12 - 10 = 2, with z unchanged.
        Assert.Equal(2, upstairs.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble(), 9);
        Assert.Equal(12, Z(upstairs), 9);
        Assert.Equal(low.Id, downstairs.LevelId);
        // The wall already on its right level gets no row, so only one row appears.
        Assert.Equal(upstairs.Id.Value, Assert.Single(report.GetRows()).GetElementId());
    }
}
