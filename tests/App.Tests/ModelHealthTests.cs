/*
 * Drives the model health command end to end on one sample document, then runs the level and
 * base-point checks and the settings store on their own. Field reads a form's private controls by
 * reflection, so a step can fill in the folder, sheet prefix or check toggles and then return the
 * button for the harness to press. RunOnly switches on a single check through the parameter
 * catalog and snapshots every given document. It then reads that check's summary and findings from
 * the first model's page.
 */
using System.Reflection;
using System.Windows.Forms;
using AlriLin.Revit.ModelHealth;
using App.Reporting;
using App.Speech;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Embedded;
using View = Autodesk.Revit.DB.View;

namespace App.Tests;

// The model health check: the command through its form, then the checks it rests on.
public class ModelHealthTests
{
    /// <summary>
    /// GetField returns null for a misspelt or renamed field, so the lookup then throws
    /// NullReferenceException instead of failing an assertion.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>Two levels, a sheet showing one of two plans, and a duct whose two ends are open.</summary>
    private static Document Sample()
    {
        var doc = new Document("Clinic");
        doc.Add(new Level { Id = new ElementId(1), Name = "Level 1", Elevation = 0 });
        // Elevations are in feet: the levels test expects this 12 to read as 3657.6 mm, that is 12
        // × 304.8.
        doc.Add(new Level { Id = new ElementId(2), Name = "Level 2", Elevation = 12 });
        doc.Add(new View { Id = new ElementId(10), Name = "Level 1", ViewType = ViewType.FloorPlan });
        doc.Add(new View { Id = new ElementId(11), Name = "Level 2", ViewType = ViewType.FloorPlan });
        doc.Add(new ViewSheet { Id = new ElementId(20), Name = "Plans", SheetNumber = "A-101", ViewType = ViewType.DrawingSheet });
        // Only plan 10 is placed on sheet 20, so plan 11 stays unplaced for the first test to
        // find.
        doc.Add(new Viewport { Id = new ElementId(21), ViewId = new ElementId(10), SheetId = new ElementId(20) });
        var duct = new Duct { Id = new ElementId(30), Category = new Category(BuiltInCategory.OST_DuctCurves, "Ducts"), LevelId = new ElementId(1) };
        // Neither connector is joined to anything, leaving both duct ends open.
        duct.ConnectorManager.Add(ConnectorProfileType.Round, XYZ.Zero, -XYZ.BasisX, radius: 0.5);
        duct.ConnectorManager.Add(ConnectorProfileType.Round, new XYZ(10, 0, 0), XYZ.BasisX, radius: 0.5);
        doc.Add(duct);
        return doc;
    }

    /// <summary>Runs the command: its form gets act and Run; the status it then shows is read and the form closed.</summary>
    private static CommandRun Execute(Document doc, Action<HealthCheckForm> act, out string status)
    {
        string shown = null;
        var run = new CommandRun(doc).Execute(new ModelHealthCommand(),
            form => { act((HealthCheckForm)form); return form.AcceptButton; },
            form => { shown = Field<Label>(form, "_status").Text; return null; });
        // An out parameter can't be assigned inside a lambda, so the label text goes through the
        // local shown first.
        status = shown;
        return run;
    }

    [Fact]
    public void Execute_ScoresTheModelAndSavesTheReportInTheFormsFolder()
    {
        // A fresh folder per run lets the report search below expect exactly one file.
        string folder = Path.Combine(Path.GetTempPath(), "health-" + Guid.NewGuid().ToString("N"));
        var run = Execute(Sample(), form =>
        {
            Field<TextBox>(form, "_folderPath").Text = folder;
            Field<TextBox>(form, "_sheetPrefix").Text = "S-";
        }, out string status);

        // Sheet prefix and project information fail, the unplaced plan and the open duct ends warn,
        // heavy families pass; the rest have nothing to check: (0 + 0 + 0.5 + 0.5 + 1) / 5.
        Assert.Equal(Result.Succeeded, run.Result);
        // The message goes on with the saved file's name, so only its start is compared; 40% is
        // the 2 points of the sum above spread over 5 checks.
        Assert.StartsWith("Clinic: 40% over 5 checks, 2 failed, 2 warnings. Report saved: " + folder, run.Message);
        Assert.Equal(run.Message, status);
        // The flagged elements come in the order sheet 20 (its number A-101 lacks the S- prefix),
        // plan 11 (not on a sheet) and duct 30 (open ends).
        Assert.Equal(new long[] { 20, 11, 30 }, run.Elements.Select(e => e.Id.Value).ToArray());
        // The report name starts with the document title; Single fails on no match or on several.
        string report = File.ReadAllText(Directory.GetFiles(folder, "Clinic_health_*.html").Single());
        Assert.Contains("<h1>Clinic</h1>", report);
        Assert.Contains("copyAll('30')", report);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Execute_WithEveryCheckSwitchedOff_SaysSoAndRunsNothing()
    {
        var run = Execute(Sample(), form =>
        {
            foreach (var toggle in Field<Dictionary<string, CheckBox>>(form, "_parameterToggles").Values) toggle.Checked = false;
        }, out string status);

        // Nothing runs, so the command cancels with an empty message and only the form's status
        // label says why.
        Assert.Equal(Result.Cancelled, run.Result);
        Assert.Equal("", run.Message);
        Assert.Equal("Every check is switched off: switch on at least one.", status);
    }

    [Fact]
    public void ExportThenImport_AddsTheExportedFileAsAConfigurationWithItsSettings()
    {
        // First throws if no button carries exactly that text.
        static IButtonControl Press(Form form, string text) => CommandHarness.All(form).OfType<Button>().First(b => b.Text == text);
        string shown = null, picked = null;
        // Export saves settings holding S-; the prefix is then changed to T-, so reading S- at the
        // end shows Import restored the exported values; the third step accepts whatever the
        // command shows next.
        var run = new CommandRun(Sample()).Execute(new ModelHealthCommand(),
            form => { Field<TextBox>(form, "_sheetPrefix").Text = "S-"; return Press(form, "Export..."); },
            form => { Field<TextBox>(form, "_sheetPrefix").Text = "T-"; return Press(form, "Import..."); },
            form => form.AcceptButton,
            form =>
            {
                shown = Field<TextBox>(form, "_sheetPrefix").Text;
                picked = (string)Field<ComboBox>(form, "_configurationPicker").SelectedItem;
                return null;
            });
        // The exported file's name without extension becomes the configuration name, and it is
        // removed from the default store so the run leaves no configuration behind.
        string name = Path.GetFileNameWithoutExtension(run.ReportPath);
        new SettingsStorage().Remove(name);

        // The exported text carries the prefix as a quoted string.
        Assert.Contains("\"S-\"", run.Report);
        Assert.Equal("S-", shown);
        // The picker shows the imported configuration selected, its name compared without regard
        // to case.
        Assert.Equal(name, picked, ignoreCase: true);
    }

    /// <summary>Runs only the named check on the first model.</summary>
    private static (CheckSummary Check, List<CheckFinding> Findings) RunOnly(string id, CheckSettings settings, params Document[] docs)
    {
        // Every catalog key maps to false except id, so only the named check runs.
        settings.Parameters = ParameterCatalog.All.ToDictionary(e => e.Key, e => e.Key == id);
        // All documents are snapshotted; the first is the model under check and the whole list
        // goes along with it.
        var models = docs.SelectMany(ModelSnapshot.Collect).ToList();
        HealthPage page = ModelChecks.Run(models[0], models, settings);
        // Single throws unless exactly one summary has the id; a check that found nothing has no
        // findings entry and yields an empty list.
        return (page.Checks.Single(c => c.GetId() == id), page.Findings.TryGetValue(id, out var findings) ? findings : new List<CheckFinding>());
    }

    [Fact]
    public void Levels_FlagMissingShiftedAndUnlistedLevelsButNotThoseOnSkippedWorksets()
    {
        var doc = Sample();
        doc.IsWorkshared = true;
        doc.AddWorkset(new Workset(7, "Old levels"));
        doc.Add(new Level { Id = new ElementId(3), Name = "Mezzanine", Elevation = 6, WorksetId = new WorksetId(7) });
        doc.Add(new Level { Id = new ElementId(4), Name = "Roof", Elevation = 24 });
        // Text23 'old' matches the workset name 'Old levels' despite the case, so Mezzanine on
        // workset 7 is skipped instead of being reported as not listed.
        var settings = new CheckSettings
        {
            Text23 = "old",
            Levels = [new LevelEntry { Name = "level  1", Elevation = 0.4 }, new LevelEntry { Name = "Level 2", Elevation = 3600 }, new LevelEntry { Name = "Basement", Elevation = -3000 }],
        };

        var (check, findings) = RunOnly("levels", settings, doc);
        Assert.Equal(ReportAssets.Fail, check.GetStatus());
        // "level  1" at 0.4 mm passes despite its case and doubled space; Level 2 is 12 ft =
        // 3657.6 mm against 3600; Basement has no level; Roof at 24 ft = 7315.2 mm is not on the
        // list.
        Assert.Equal(new[] { "Level 2|3657.6 mm, listed at 3600 mm", "Basement|Missing, listed at -3000 mm", "Roof|Not listed, at 7315.2 mm" },
            findings.Select(f => f.Name + "|" + f.Detail));
        Assert.EndsWith(", 1 skipped by workset", check.GetRemarks());

        // With the mode on, the reference model's levels are the list: the same model passes.
        settings.Text23 = "";
        settings.Mode = StringTable.GetString419();
        settings.ModelTitle = "Clinic";
        Assert.Equal(ReportAssets.Pass, RunOnly("levels", settings, doc).Check.GetStatus());

        // Unshifted: the project location moves the model 10 ft down, as its base point shows, and
        // that shift is taken off again.
        var shifted = Sample();
        shifted.ActiveProjectLocation.TotalTransform = Transform.CreateTranslation(new XYZ(0, 0, -10));
        shifted.Add(new BasePoint { SharedPosition = new XYZ(0, 0, -10) });
        SharedCoordinateHelper.DetectDominant([shifted]);
        // With the shift taken off, Level 1 reads 0 + 10 ft = 3048 mm and Level 2 reads 22 ft =
        // 6705.6 mm, so these entries pass; DetectDominant runs on the shifted model before the
        // check.
        settings = new CheckSettings { Units = "unshifted", Levels = [new LevelEntry { Name = "Level 1", Elevation = 3048 }, new LevelEntry { Name = "Level 2", Elevation = 6705.6 }] };
        Assert.Equal(ReportAssets.Pass, RunOnly("levels", settings, shifted).Check.GetStatus());
    }

    [Fact]
    public void BasePoints_FailOrWarnByTheMatchFlagAndSkipWithoutCoordinates()
    {
        var doc = Sample();
        // The unshared point at 100 ft (30480 mm) sits 0.5 mm from PointA; the shared one,
        // reported as the survey point, sits 2 mm from PointB.
        doc.Add(new BasePoint { SharedPosition = new XYZ(100, 0, 0) });
        doc.Add(new BasePoint { IsShared = true, SharedPosition = XYZ.Zero });
        var settings = new CheckSettings { PointA = new CoordinateTriple { X = 30480.5 }, PointB = new CoordinateTriple { Y = 2 } };

        var (check, findings) = RunOnly("base-points", settings, doc);
        Assert.Equal(ReportAssets.Fail, check.GetStatus());
        // Only the 2 mm survey offset is flagged; the 0.5 mm one is not.
        Assert.Equal(new[] { "Survey point" }, findings.Select(f => f.Name));

        // With Flag03 off, the same mismatch warns instead of failing.
        settings.Flag03 = false;
        Assert.Equal(ReportAssets.Warn, RunOnly("base-points", settings, doc).Check.GetStatus());
        // At 3, Number04 lets the 2 mm offset pass.
        settings.Number04 = 3;
        Assert.Equal(ReportAssets.Pass, RunOnly("base-points", settings, doc).Check.GetStatus());
        // With both triples null there is nothing to compare, so the check is skipped.
        settings.PointA = settings.PointB = null;
        Assert.Equal(ReportAssets.Skip, RunOnly("base-points", settings, doc).Check.GetStatus());
    }

    [Fact]
    public void SettingsStorage_KeepsConfigurationsAndTheActiveOneAcrossRuns()
    {
        // The store's folder is new for each run and is deleted at the end.
        string path = Path.Combine(Path.GetTempPath(), "health-" + Guid.NewGuid().ToString("N"), "store.json");
        var store = new SettingsStorage(path);
        store.Put("Office", new CheckSettings { Text01 = "A-" });
        store.Put("Site", new CheckSettings());
        // Activate is given a lower-case name, unlike the stored "Office".
        store.Activate("office");

        var reread = new SettingsStorage(path);
        Assert.Equal(new[] { "Office", "Site" }, reread.Names);
        // Active keeps the text it was activated with, while Get finds the configuration
        // regardless of case.
        Assert.Equal("office", reread.Active);
        Assert.Equal("A-", reread.Get("OFFICE").Text01);
        reread.Remove("Office");
        // Removing the active configuration leaves no active one once the file is read again.
        Assert.Null(new SettingsStorage(path).Active);

        File.WriteAllText(path, "not json");
        // A file that doesn't parse reads as an empty store rather than throwing.
        Assert.Empty(new SettingsStorage(path).Names);
        Directory.Delete(Path.GetDirectoryName(path), true);
    }
}
