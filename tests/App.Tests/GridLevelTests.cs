/*
 * Checks the sync that brings host levels, grids and the offsets of elements on those levels into
 * line with a loaded link, matching them by name. Model builds one host and one link. In the link,
 * Level 2 sits 0.5 ft higher, grid B lies 1 ft further along x and grid C turns diagonal; grid 2
 * exists only in the link and grid 1 only in the host. Scan builds the report with the link
 * instance as its target. The sync test passes that report and a SyncSettings to ApplySync inside
 * its own transaction, while the command tests run GridLevelCommand through its dialog.
 */
using System.Windows.Forms;
using AlriLin.Revit.GridLevel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;
using HostTypes;

namespace App.Tests;

// The grid and level sync (grid-level-sync) on a stand-in host with one link.
public class GridLevelTests
{
    private static readonly BuiltInParameter Offset = (BuiltInParameter)(-1001360);

    /// <summary>
    /// Host: Level 2 at 12 ft with a desk on it (offset 1 ft) and a wall (no offset), grids B (x 30),
    /// 1 and C (vertical). Link: Level 2 at 12.5 ft, B at x 31, C diagonal, and grid 2.
    /// </summary>
    private static Document Model(bool loaded)
    {
        var link = new Document("Structure");
        link.Add(new Level { Name = "Level 2", Elevation = 12.5 });
        link.Add(new Grid { Name = "B", Curve = Line.CreateBound(new XYZ(31, 0, 0), new XYZ(31, 60, 0)) });
        link.Add(new Grid { Name = "C", Curve = Line.CreateBound(new XYZ(40, 0, 0), new XYZ(60, 60, 0)) });
        link.Add(new Grid { Name = "2", Curve = Line.CreateBound(new XYZ(0, 30, 0), new XYZ(60, 30, 0)) });
        var doc = new Document("Host");
        var level = (Level)doc.Add(new Level { Name = "Level 2", Elevation = 12 });
        doc.Add(new Grid { Name = "B", Curve = Line.CreateBound(new XYZ(30, 0, 0), new XYZ(30, 60, 0)) });
        doc.Add(new Grid { Name = "C", Curve = Line.CreateBound(new XYZ(40, 0, 0), new XYZ(40, 60, 0)) });
        doc.Add(new Grid { Name = "1", Curve = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(60, 0, 0)) });
        var desk = new FamilyInstance { Name = "Desk", LevelId = level.Id, Location = new LocationPoint(new XYZ(5, 5, 13)) };
        desk.Parameters.Insert(new Parameter(new Definition(Offset, "Offset"), StorageType.Double, 1.0));
        doc.Add(desk);
        doc.Add(new Wall { Name = "Wall", LevelId = level.Id, Location = new LocationPoint(new XYZ(0, 0, 12)) });
        doc.Add(new RevitLinkInstance { Name = "Structure.rvt", LinkDocument = loaded ? link : null });
        return doc;
    }

    /// <summary>
    /// Single throws when no element or several carry the name, so a name the sync dropped or
    /// duplicated fails the test here.
    /// </summary>
    private static T Named<T>(Document doc, string name) where T : Element =>
        new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().Single(e => e.Name == name);

    private static ProcessResult Scan(Document doc) =>
        ElementExporter.BuildExportReport(doc, Options(ExportMode.All, Named<RevitLinkInstance>(doc, "Structure.rvt").Id), doc.Title);

    private static ElementExporter.ExportOptions Options(ExportMode mode, ElementId target)
    {
        var options = new ElementExporter.ExportOptions();
        options.SetMode(mode);
        options.SetTargetId(target);
        return options;
    }

    private static CommandRun Run(Document doc, params Func<Form, IButtonControl>[] steps) => new CommandRun(doc).Execute(new GridLevelCommand(), steps);

    [Fact]
    public void Execute_BringsTheCheckedRowsInLineAndSavesTheReport()
    {
        var doc = Model(loaded: true);
        // The dialog is confirmed as it opens (every row checked).
        var run = Run(doc, form => form.AcceptButton);

        Assert.Equal(Result.Succeeded, run.Result);
        // The host level takes the link's 12.5 ft and grid B moves from x 30 to 31. Grid C stays
        // at x 40, because the link's C is diagonal.
        Assert.Equal(12.5, Named<Level>(doc, "Level 2").Elevation, 9);
        Assert.Equal(31, ((LocationCurve)Named<Grid>(doc, "B").Location).Curve.GetEndPoint(0).X, 9);
        Assert.Equal(40, ((LocationCurve)Named<Grid>(doc, "C").Location).Curve.GetEndPoint(0).X, 9);
        // The desk keeps its height of 13 ft: its offset drops from 1.0 to 0.5 as its level rises
        // by 0.5. The three recorded changes match the level, grid B and the desk.
        Assert.Equal(0.5, Named<FamilyInstance>(doc, "Desk").get_Parameter(Offset).AsDouble(), 9);
        Assert.Equal(3, doc.Changes.Count);
        string report = run.Report;
        var statuses = global::Reporting.HtmlReportWriter.Statuses;
        // The status index follows each row's case: 1 for what moved (B and the desk), 3 for
        // blocked C, 0 for grid 2 found only in the link, and 2 for grid 1 found only in the host.
        Assert.Contains($">{statuses[1]}</span></td><td>Grid</td><td class=\"td-name\">B<", report);
        Assert.Contains($">{statuses[3]}</span></td><td>Grid</td><td class=\"td-name\">C<", report);
        Assert.Contains($">{statuses[0]}</span></td><td>Grid</td><td class=\"td-name\">2<", report);
        Assert.Contains($">{statuses[2]}</span></td><td>Grid</td><td class=\"td-name\">1<", report);
        Assert.Contains($">{statuses[1]}</span></td><td>Element</td><td class=\"td-name\">Desk<", report);
    }

    [Fact]
    public void Execute_WithNoLoadedLink_FailsWithTheMessage()
    {
        var run = Run(Model(loaded: false));
        Assert.Equal(Result.Failed, run.Result);
        // The failure message comes back through run.Message, not through the report.
        Assert.Equal(App.Strings.StringTable.NoLoadedLinksMessage(), run.Message);
    }

    [Fact]
    public void LinkReport_ListsWhatDiffersByName()
    {
        var doc = Model(loaded: true);
        var rows = Scan(doc).GetRows().ToDictionary(r => r.Name);

        // Shifts are reported in millimetres: B's 1 ft gives 304.8 and Level 2's 0.5 ft gives
        // 152.4.
        Assert.Equal(304.8, rows["B"].ShiftX, 9);
        Assert.Equal(152.4, rows["Level 2"].ShiftZ, 9);
        // Level 2's count of 2 matches the desk and the wall placed on it. The desk's own count is
        // 1 and the wall's is 0, since the wall has no offset parameter, yet the wall still gets
        // an Element row.
        Assert.Equal(2, rows["Level 2"].Count);
        Assert.True(rows["C"].IsBlocked);
        Assert.True(rows["2"].IsLinked);
        // Grid 1 exists only in the host, so its row carries no link id (0).
        Assert.Equal(0, rows["1"].LinkId);
        Assert.Equal(1, rows["Desk"].Count);
        Assert.Equal(0, rows["Wall"].Count);
        Assert.Equal(RowKind.Element, rows["Wall"].Kind);
        Assert.True(Scan(doc).HasWarnings);
    }

    [Fact]
    public void LinkReport_TakesTheLinkTransformAndTheHostTargetFirst()
    {
        var doc = Model(loaded: true);
        var link = Named<RevitLinkInstance>(doc, "Structure.rvt");
        // Translating the link by (-1, 0, -0.5) maps its B to x 30 and its Level 2 to 12 ft, which
        // match the host, so neither is reported; the comparison is made in host coordinates.
        link.TotalTransform = Transform.CreateTranslation(new XYZ(-1, 0, -0.5));
        var rows = Scan(doc).GetRows().Select(r => r.Name).ToList();
        Assert.DoesNotContain("B", rows);
        Assert.DoesNotContain("Level 2", rows);

        // Targeting a host element narrows the report to that element alone, here grid 1.
        var grid = ElementExporter.BuildExportReport(doc, Options(ExportMode.All, Named<Grid>(doc, "1").Id), doc.Title);
        Assert.Equal(new[] { "1" }, grid.GetRows().Select(r => r.Name));
        // Once the link document is unloaded there is nothing to compare, and the scan gives no
        // rows instead of an error.
        link.LinkDocument = null;
        Assert.Empty(Scan(doc).GetRows());
    }

    [Fact]
    public void Sync_MovesOnlyWhatTheSettingsInclude()
    {
        var doc = Model(loaded: true);
        var result = Scan(doc);
        // Every scanned row is selected, so it is only IncludeGrids = false that keeps grid B in
        // place.
        var settings = new SyncSettings { IncludeGrids = false, SelectedIds = new HashSet<long>(result.GetRows().Select(r => r.Id)) };
        using (var transaction = new Transaction(doc, "sync"))
        {
            transaction.Start();
            // ApplySync runs inside a transaction the test opens and commits itself. It is given a
            // predicate that answers false and a callback that does nothing.
            ElementExporter.ApplySync(doc, result, settings, _ => false, (_, _) => { });
            transaction.Commit();
        }

        Assert.Equal(12.5, Named<Level>(doc, "Level 2").Elevation, 9);
        Assert.Equal(30, ((LocationCurve)Named<Grid>(doc, "B").Location).Curve.GetEndPoint(0).X, 9);
        // The desk's offset stays 1.0 although its level moved, and only the Level 2 row is marked
        // done.
        Assert.Equal(1.0, Named<FamilyInstance>(doc, "Desk").get_Parameter(Offset).AsDouble(), 9);
        Assert.Equal(new[] { "Level 2" }, result.GetRows().Where(r => r.IsDone).Select(r => r.Name));
    }
}
