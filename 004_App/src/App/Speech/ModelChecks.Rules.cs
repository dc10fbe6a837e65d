/*
 * Declares the model health checks and applies them to one model at a time. The static constructor
 * builds the ordered rule list, where each rule pairs a CheckRule with a report category and a
 * check function. It registers in CategoryLabels.Rules each rule whose id is not yet known there.
 * Run creates one HealthRun per model and then, for each rule, clears the remark and findings,
 * runs the check or marks it skipped, and copies the outcome into the page. The checks talk back
 * only through HealthRun: they set Remark, add findings with Flag or Items.Add, and return a
 * status, usually through Outcome or Skipped. Run then scores the page from those statuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Reporting;
using App.Strings;
using Autodesk.Revit.DB;
using Embedded;

namespace App.Speech;

/// <summary>
/// The health checks, the runner that applies them to a model and its score. The checks register
/// themselves as the report's rules (CategoryLabels.Rules), all on unless switched off.
/// </summary>
internal static partial class ModelChecks
{
    /// <summary>One check: its rule (id, label, description), its report category and what it does to a model.</summary>
    private sealed record HealthRule(CheckRule Rule, string Category, Func<HealthRun, string> Check);

    /// <summary>What a check reads, and what it leaves: a remark and the elements it flagged.</summary>
    private sealed class HealthRun
    {
        public Document Doc;
        public ModelCheckSettings Config;
        public CheckSettings Settings;
        public List<ModelSnapshot> Models;
        public ExportSink Sink;
        /// <summary>
        /// Remark and Items are replaced by Run before each rule, so each check starts empty and
        /// writes only its own results.
        /// </summary>
        public string Remark;
        public List<CheckFinding> Items;

        /// <summary>
        /// Records the element's id value and name with the given detail. Findings with no element
        /// use id 0 instead.
        /// </summary>
        public void Flag(Element e, string detail) => Items.Add(new CheckFinding(e.Id.Value, e.Name, detail));
    }

    /// <summary>
    /// The list order is the order in which checks appear on each model's page.
    /// </summary>
    private static readonly List<HealthRule> Rules;

    static ModelChecks()
    {
        PlacementViewTypes = [ViewType.DrawingSheet, ViewType.Schedule, ViewType.Legend, ViewType.ProjectBrowser, ViewType.SystemBrowser, ViewType.Internal, ViewType.Undefined];
        // Every rule is built enabled, and whether it runs is decided per run by IsRuleEnabled.
        Rules =
        [
            Rule("file-size", CategoryLabels.FileAndPerformance, "File size", "The saved file stays under the size limit.", FileSize),
            Rule("sheet-numbers", CategoryLabels.Naming, "Sheet numbers", "Every sheet number starts with the sheet prefix.", SheetNumbers),
            Rule("family-names", CategoryLabels.Naming, "Family names", "Every family in use starts with the family prefix.", FamilyNames),
            Rule("levels", CategoryLabels.LevelsAndGrids, "Levels", "The model's levels are the listed ones, at their elevations.", CheckLevels),
            Rule("grids", CategoryLabels.LevelsAndGrids, "Grids", "Every required grid is in the model.", CheckGrids),
            Rule("base-points", CategoryLabels.Coordinates, "Base points", "Project base point and survey point sit at the given shared coordinates.", BasePoints),
            Rule("link-worksets", CategoryLabels.WorksetsLinksAndImports, "Link worksets", "Every linked model sits on a workset named with the link prefix.", LinkWorksets),
            Rule("empty-worksets", CategoryLabels.WorksetsLinksAndImports, "Empty worksets", "Every user workset holds elements.", EmptyWorksets),
            Rule("unplaced-views", CategoryLabels.ViewsAndSheets, "Views on sheets", "Every working view is placed on a sheet.", UnplacedViews),
            Rule("heavy-families", CategoryLabels.FamiliesAndContent, "Heavy families", "No family instance has more edges than the limit.", HeavyFamilies),
            Rule("project-info", CategoryLabels.DataAndCleanup, "Project information", "Every project information field is filled.", ProjectInformation),
            Rule("open-connectors", CategoryLabels.DataAndCleanup, "Open connectors", "No duct, pipe, tray or conduit ends unconnected.", OpenConnectors),
        ];
        // An id that CategoryLabels already knows keeps its existing entry, and this rule is not
        // added a second time.
        foreach (var rule in Rules)
            if (CategoryLabels.Find(rule.Rule.Id) == null) CategoryLabels.Rules.Add(rule.Rule);
    }

    private static HealthRule Rule(string id, string category, string label, string description, Func<HealthRun, string> check)
        => new(new CheckRule(id, label, description, true), category, check);

    /// <summary>The checks as the form's switches: check id and label.</summary>
    internal static List<ParameterEntry> RuleEntries() => Rules.Select(r => new ParameterEntry(r.Rule.Id, r.Rule.GetLabel())).ToList();

    /// <summary>The elevation bases ElevationIn knows, with their labels.</summary>
    internal static (string, string)[] ElevationBases() =>
        new[] { "project", "true", "unshifted" }.Select(kind => (kind, CoordinateLabel(kind))).ToArray();

    /// <summary>A model's levels, lowest first, in millimetres from the given base.</summary>
    internal static List<LevelEntry> LevelsOf(Document doc, string kind) =>
        Typed<Level>(doc).Select(l => new LevelEntry { Name = l.Name, Elevation = ElevationIn(l, doc, kind) }).OrderBy(l => l.Elevation).ToList();

    /// <summary>
    /// Runs every check on one model (a switched-off check counts as skipped) and scores it: a pass
    /// counts one, a warning half, a failure nothing; skipped checks are left out. With nothing run
    /// the score is 0 and the page's total is 0.
    /// </summary>
    internal static HealthPage Run(ModelSnapshot model, List<ModelSnapshot> models, CheckSettings settings)
    {
        var page = new HealthPage();
        // One HealthRun serves every rule for this model. Its Sink, exported once with the user
        // and machine names, feeds the worksets, project-information and connector checks.
        var run = new HealthRun
        {
            Doc = model.Document, Config = settings.ToCheckConfig(), Settings = settings, Models = models,
            Sink = ElementExporter.Export(model.Document, Environment.UserName, Environment.MachineName),
        };
        foreach (var rule in Rules)
        {
            // Resetting here keeps one rule's remark or findings from leaking into the next rule's
            // summary.
            run.Remark = "";
            run.Items = new List<CheckFinding>();
            // A switched-off rule's check is never called. It gets the skip status with the remark
            // "Switched off".
            string status = run.Config.IsRuleEnabled(rule.Rule.Id) ? rule.Check(run) : Skipped(run, "Switched off");
            var summary = new CheckSummary();
            summary.SetId(rule.Rule.Id);
            summary.SetTitle(CategoryLabels.ResolveLabel(rule.Rule.Id));
            summary.SetCategory(rule.Category);
            summary.SetStatus(status);
            summary.SetDescription(rule.Rule.GetDescription());
            summary.SetRemarks(run.Remark);
            page.Checks.Add(summary);
            // Findings are stored, keyed by rule id, only when there are some. Each rule gets a
            // new list, so stored lists are never shared.
            if (run.Items.Count > 0) page.Findings[rule.Rule.Id] = run.Items;
        }

        var ran = page.Checks.Where(c => c.GetStatus() != ReportAssets.Skip).ToList();
        page.Model.SetTitle(model.DisplayName);
        // The subtitle shows the file path when the model has been saved, and the title otherwise.
        page.Model.SetSubtitle(model.ModeLabel + " - " + (model.Document.PathName.Length > 0 ? model.Document.PathName : model.Title));
        page.Model.SetTotal(ran.Count);
        // As an example, 10 checks that ran with 7 passes, 2 warnings and 1 failure score 100 × (7
        // + 1 + 0) / 10 = 80.
        page.Model.SetScore(ran.Count == 0 ? 0 : 100.0 * ran.Sum(c => c.GetStatus() == ReportAssets.Pass ? 1.0 : c.GetStatus() == ReportAssets.Warn ? 0.5 : 0.0) / ran.Count);
        return page;
    }

    private static string Skipped(HealthRun r, string remark)
    {
        r.Remark = remark;
        return ReportAssets.Skip;
    }

    /// <summary>Passes when the check flagged nothing, else gives the check's own outcome for a finding.</summary>
    private static string Outcome(HealthRun r, string remark, string onFinding)
    {
        r.Remark = remark;
        // Remark is set in both cases. Status is a pass only when Items is empty, and otherwise it
        // is onFinding.
        return r.Items.Count == 0 ? ReportAssets.Pass : onFinding;
    }

    /// <summary>The entries of a comma- or semicolon-separated setting, trimmed, blanks dropped.</summary>
    private static List<string> Entries(string spec) =>
        (spec ?? "").Split(',', ';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    private static string FileSize(HealthRun r)
    {
        string path = r.Doc.PathName;
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return Skipped(r, "Not saved on this machine");
        // Bytes are divided by 1,048,576, so 52,428,800 bytes is 50 MB. The check fails only when
        // the size is strictly above the limit.
        double mb = new FileInfo(path).Length / (1024.0 * 1024.0);
        r.Remark = Num(mb) + " MB, limit " + Num(r.Config.FileSizeMb) + " MB";
        return mb > r.Config.FileSizeMb ? ReportAssets.Fail : ReportAssets.Pass;
    }

    private static string SheetNumbers(HealthRun r)
    {
        string prefix = (r.Config.SheetPrefix ?? "").Trim();
        if (prefix.Length == 0) return Skipped(r, "No prefix set");
        var sheets = RealSheets(r.Doc).ToList();
        // A trailing "*" is appended unless one is already there: "A-" becomes "A-*", while "A*"
        // is used as it is. A null sheet number is matched as "".
        string pattern = prefix.EndsWith('*') ? prefix : prefix + "*";
        foreach (var sheet in sheets)
            if (!MatchesWildcard(sheet.SheetNumber ?? "", pattern)) r.Flag(sheet, Q(sheet.SheetNumber));
        return Outcome(r, r.Items.Count + " of " + sheets.Count + " sheets without " + Q(prefix), ReportAssets.Fail);
    }

    private static string FamilyNames(HealthRun r)
    {
        string prefix = (r.Config.FamilyPrefix ?? "").Trim();
        if (prefix.Length == 0) return Skipped(r, "No prefix set");
        var types = UsedTypes(r.Doc).OfType<FamilySymbol>().ToList();
        foreach (var type in types)
            if (!(type.FamilyName ?? "").StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) r.Flag(type, TypeLabel(type));
        return Outcome(r, r.Items.Count + " of " + types.Count + " family types in use without " + Q(prefix), ReportAssets.Fail);
    }

    /// <summary>
    /// Compares the model's levels (those on skipped worksets left out) with the listed ones by
    /// name, ignoring case and spacing: a listed level that is missing, one off its elevation by
    /// more than the tolerance, one not listed, and with the flag set one below zero are flagged.
    /// With the form's mode switched on, the list is the reference model's levels instead.
    /// </summary>
    private static string CheckLevels(HealthRun r)
    {
        string kind = r.Settings.Units ?? "";
        List<LevelEntry> expected = r.Settings.Levels ?? new List<LevelEntry>();
        // Reference mode applies only when Mode equals StringTable.GetString419() and a model's
        // Title equals the configured reference. Otherwise the listed levels from the settings are
        // used.
        ModelSnapshot reference = r.Settings.Mode == StringTable.GetString419() ? r.Models.Find(m => m.Title == r.Config.ReferenceModel) : null;
        if (reference != null) expected = LevelsOf(reference.Document, kind);
        if (expected.Count == 0) return Skipped(r, "No levels to compare with");

        // Levels on worksets whose names contain one of the comma- or semicolon-separated entries
        // are left out. Their count comes back in skipped for the remark.
        var levels = FilterLevelsByWorkset(r.Doc, new AuditConfig { WorksetSkipSubstrings = Entries(r.Config.IgnoreLevelWorksets) }, out int skipped);
        foreach (var entry in expected)
        {
            // The first level whose normalised name matches is used. A listed name with no match
            // becomes an id-0 finding carrying the listed elevation.
            Level level = levels.Find(l => Norm(l.Name) == Norm(entry.Name));
            double elevation = level == null ? 0 : ElevationIn(level, r.Doc, kind);
            if (level == null) r.Items.Add(new CheckFinding(0, entry.Name, "Missing, listed at " + Num(entry.Elevation) + " mm"));
            else if (Math.Abs(elevation - entry.Elevation) > r.Config.LevelTolMm) r.Flag(level, Num(elevation) + " mm, listed at " + Num(entry.Elevation) + " mm");
        }
        foreach (var level in levels)
        {
            double elevation = ElevationIn(level, r.Doc, kind);
            // A negative elevation is flagged only for listed levels, so an unlisted level below
            // zero gets just the "Not listed" finding.
            if (!expected.Any(e => Norm(e.Name) == Norm(level.Name))) r.Flag(level, "Not listed, at " + Num(elevation) + " mm");
            else if (r.Config.FlagNegativeLevels && elevation < 0) r.Flag(level, "Below zero, at " + Num(elevation) + " mm");
        }
        return Outcome(r, r.Items.Count + " findings on " + levels.Count + " levels" + (skipped > 0 ? ", " + skipped + " skipped by workset" : ""), ReportAssets.Fail);
    }

    private static string CheckGrids(HealthRun r)
    {
        var wanted = Entries(r.Config.Grids);
        if (wanted.Count == 0) return Skipped(r, "No grids listed");
        var names = Typed<Grid>(r.Doc).Select(g => g.Name).ToList();
        foreach (string name in wanted)
            if (!names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))) r.Items.Add(new CheckFinding(0, name, "Missing"));
        return Outcome(r, (wanted.Count - r.Items.Count) + " of " + wanted.Count + " required grids found", ReportAssets.Fail);
    }

    /// <summary>A point off by more than the tolerance fails when the points must match, else warns.</summary>
    private static string BasePoints(HealthRun r)
    {
        // The check is skipped only when both points are absent. A single absent point returns
        // early inside ComparePoint.
        if (r.Settings.PointA == null && r.Settings.PointB == null) return Skipped(r, "No coordinates given");
        ComparePoint(r, BasePoint.GetProjectBasePoint(r.Doc), r.Settings.PointA, "Project base point");
        ComparePoint(r, BasePoint.GetSurveyPoint(r.Doc), r.Settings.PointB, "Survey point");
        // The same findings fail when the points must match and only warn otherwise.
        return Outcome(r, r.Items.Count + " points off by more than " + Num(r.Config.CoordTolMm) + " mm",
            r.Config.RequireBasePointMatch ? ReportAssets.Fail : ReportAssets.Warn);
    }

    private static void ComparePoint(HealthRun r, BasePoint point, CoordinateTriple expected, string name)
    {
        if (expected == null) return;
        if (point == null)
        {
            // A point the model lacks counts as a finding with id 0.
            r.Items.Add(new CheckFinding(0, name, "Not in the model"));
            return;
        }
        XYZ at = point.SharedPosition * FeetToMm;
        if (at.DistanceTo(new XYZ(expected.X, expected.Y, expected.Z)) > r.Config.CoordTolMm)
            r.Items.Add(new CheckFinding(point.Id.Value, name, "At (" + Num(at.X) + ", " + Num(at.Y) + ", " + Num(at.Z) + ") mm, given ("
                + Num(expected.X) + ", " + Num(expected.Y) + ", " + Num(expected.Z) + ") mm"));
    }

    private static string LinkWorksets(HealthRun r)
    {
        string prefix = (r.Config.LinkWorksetPrefix ?? "").Trim();
        // The prefix is tested before worksharing, so with no prefix the remark is "No prefix set"
        // even on a model that is not workshared.
        if (prefix.Length == 0) return Skipped(r, "No prefix set");
        if (!r.Doc.IsWorkshared) return Skipped(r, "Not workshared");
        WorksetTable table = r.Doc.GetWorksetTable();
        var links = Typed<RevitLinkInstance>(r.Doc).ToList();
        foreach (var link in links)
        {
            // An unknown workset gives "", which fails the prefix test, so the link is flagged.
            string workset = table.GetWorkset(link.WorksetId)?.Name ?? "";
            if (!workset.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) r.Flag(link, "On " + Q(workset));
        }
        return Outcome(r, r.Items.Count + " of " + links.Count + " links off " + Q(prefix) + " worksets", ReportAssets.Fail);
    }

    private static string EmptyWorksets(HealthRun r)
    {
        if (!r.Doc.IsWorkshared) return Skipped(r, "Not workshared");
        var worksets = r.Sink.GetWorksets();
        // The check reads the worksets from the export sink, not from the document. An empty one
        // only warns.
        foreach (var workset in worksets.Where(w => w.GetElementCount() == 0))
            r.Items.Add(new CheckFinding(0, workset.GetName(), "No elements, owner " + Q(workset.GetOwner())));
        return Outcome(r, r.Items.Count + " of " + worksets.Count + " user worksets empty", ReportAssets.Warn);
    }

    private static string UnplacedViews(HealthRun r)
    {
        // The ids of every view placed on any real sheet are collected once into a set, so each
        // view is tested with one lookup.
        var placed = new HashSet<long>(RealSheets(r.Doc).SelectMany(s => s.GetAllPlacedViews()).Select(id => id.Value));
        var views = UsableViews(r.Doc).ToList();
        foreach (var view in views)
            if (!placed.Contains(Id(view))) r.Flag(view, view.ViewType.ToString());
        return Outcome(r, r.Items.Count + " of " + views.Count + " views on no sheet", ReportAssets.Warn);
    }

    private static string HeavyFamilies(HealthRun r)
    {
        foreach (FamilyInstance instance in Typed<FamilyInstance>(r.Doc))
        {
            // Annotation instances are skipped only when that setting is on. Instances with no
            // category are still measured.
            if (r.Config.IgnoreAnnotationFamilies && instance.Category?.CategoryType == CategoryType.Annotation) continue;
            GeometryElement geometry = instance.get_Geometry(new Options());
            // Geometry is taken with default Options. A null geometry counts as zero edges, and
            // only counts strictly above the threshold are flagged.
            long edges = geometry == null ? 0 : CountEdges(geometry);
            if (edges > r.Config.LargeFamilyThreshold) r.Flag(instance, edges + " edges");
        }
        return Outcome(r, r.Items.Count + " instances over " + r.Config.LargeFamilyThreshold + " edges", ReportAssets.Warn);
    }

    private static string ProjectInformation(HealthRun r)
    {
        var rows = r.Sink.GetProjectInfo();
        // A field counts as empty only when its value equals StringTable.BimAuditValueNotSet()
        // exactly.
        foreach (var row in rows.Where(x => x.GetValue() == StringTable.BimAuditValueNotSet()))
            r.Items.Add(new CheckFinding(0, row.GetLabel(), row.GetValue()));
        return Outcome(r, (rows.Count - r.Items.Count) + " of " + rows.Count + " fields filled", ReportAssets.Fail);
    }

    private static string OpenConnectors(HealthRun r)
    {
        // Every connector the sink reports becomes a finding, with no further filtering here.
        foreach (var end in r.Sink.GetConnectors())
            r.Items.Add(new CheckFinding(end.GetElementId(), end.GetCategoryName(),
                end.GetLevelName() + " at (" + Num(end.GetX()) + ", " + Num(end.GetY()) + ", " + Num(end.GetZ()) + ") mm"));
        return Outcome(r, r.Items.Count + " open ends", ReportAssets.Warn);
    }
}
