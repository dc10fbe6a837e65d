/*
 * Runs a Revit external command that compares the host model with one of its loaded links and
 * applies the result. It lists the host's linked documents and opens the dialog, which scans links
 * through ElementCreator. After OK it scans the chosen link once more and passes that result to
 * ElementExporter.ApplySync inside one manual transaction. During the sync, SelectionFilter
 * decides which rows are acted on and ParameterSetter forwards progress to a ProgressDialog. The
 * same result then becomes an HTML report, which is written only if the save dialog returns a
 * path.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;
using App.Strings;
using DuplicateScan;
using HostTypes;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ElementExporter = DuplicateScan.ElementExporter;

namespace AlriLin.Revit.GridLevel;

[Transaction(TransactionMode.Manual)]
public partial class GridLevelCommand : IExternalCommand
{
    public const string ToolId = "grid-level-sync";

    /// <summary>
    /// Compares the host's grids and levels with those of a loaded link chosen in the dialog,
    /// brings the checked ones in line in one transaction, and saves the report of what differed
    /// and what was done where the save dialog says. A model with no loaded link fails with the
    /// message for it.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var doc = commandData.Application.ActiveUIDocument.Document;
        // Each link is an (id, title) pair: the id goes to the scans and the title to the dialog's
        // combo box and the report header.
        var links = ElementExporter.GetLinkedDocuments(doc);
        if (links.Count == 0)
        {
            message = StringTable.NoLoadedLinksMessage();
            return Result.Failed;
        }
        var settings = new SyncSettings();
        // The creator holds the host document and its title, so the dialog's scans and the final
        // scan all run on the same document and report name.
        var creator = new ElementCreator { Document = doc, Name = doc.Title };
        // The lambda reads settings.Scale on every call, and ShowSyncDialog assigns no Scale, so
        // each scan uses the default factor of 1.
        if (!ItemFormatter.ShowSyncDialog(links, settings, id => creator.CreateElement(id, settings.Scale)))
        {
            return Result.Cancelled;
        }
        // The chosen link is scanned again instead of reusing the dialog's last result, so the
        // sync works from a fresh ProcessResult; a scan error ends the command with that error as
        // the message.
        var result = creator.CreateElement(settings.LinkId, settings.Scale);
        if (result.GetError() != null)
        {
            message = result.GetError();
            return Result.Failed;
        }
        using (var progress = new ProgressDialog(ItemFormatter.DisplayTitle))
        using (var transaction = new Transaction(doc, ItemFormatter.DisplayTitle))
        {
            // The progress range is 0 to 100, and the fractions passed through ParameterSetter are
            // reported against it.
            progress.Begin(doc.Title, Doing(settings.Mode), 0d, 100d);
            transaction.Start();
            // ApplySync receives two callbacks: IsGridElement as the row predicate, built over the
            // same settings the dialog filled, and SetParameter for progress.
            ElementExporter.ApplySync(doc, result, settings, new SelectionFilter { Settings = settings }.IsGridElement,
                new ParameterSetter { Progress = progress }.SetParameter);
            // Commit runs only if ApplySync returns normally; on an exception the using block
            // disposes the started transaction without committing it.
            transaction.Commit();
        }
        // The save dialog has no owner window and suggests the host title, passed through Safe,
        // followed by ".html".
        var path = SavePath(null, Safe(doc.Title) + ".html", "*.html|*.html");
        if (path != null)
        {
            // LinkId was taken from this same links list when OK was pressed, so First finds the
            // chosen link's title.
            File.WriteAllText(path, Report(result, links.First(l => l.id == settings.LinkId).title));
        }
        return Result.Succeeded;
    }

    /// <summary>
    /// One table row per difference: in the link only, brought in line, in the host only, or left
    /// as it is (not checked, or no move brings it in line), in the writer's status order.
    /// </summary>
    private static string Report(ProcessResult result, string linkTitle)
    {
        var statuses = global::Reporting.HtmlReportWriter.Statuses;
        // Math.Round rounds to even by default, so 0.25 becomes "0.2" and 1234.56 becomes
        // "1234.6"; the invariant culture always writes a point as the decimal separator.
        string Mm(double value) => Math.Round(value, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        return global::Reporting.HtmlReportWriter.Write(result.GetName(), linkTitle, LogoBase64(),
            ["Status", "Kind", "Name", "Position (mm)", "Difference (mm) / level", "Hosted"],
            result.GetRows().Select(r => (
                r.IsLinked ? statuses[0] : r.IsDone ? statuses[1] : r.LinkId == 0 && r.Kind != RowKind.Element ? statuses[2] : statuses[3],
                new[]
                {
                    ProcessResult.KindName(r.Kind, false), r.Name,
                    r.Kind == RowKind.Grid ? $"{Mm(r.StartX)}, {Mm(r.StartY)} / {Mm(r.EndX)}, {Mm(r.EndY)}" : Mm(r.Elevation),
                    r.Detail, r.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
                })));
    }

    /// <summary>
    /// ExportMode.All, and any other value, falls back to the generic working text.
    /// </summary>
    private static string Doing(ExportMode mode) => mode switch
    {
        ExportMode.Grids => StringTable.GetDoingGrids(),
        ExportMode.Planes => StringTable.GetDoingPlanes(),
        ExportMode.Levels => StringTable.GetDoingLevels(),
        _ => StringTable.GetWorkingText()
    };

    /// <summary>Reads the embedded logo as base64.</summary>
    private static string LogoBase64()
    {
        // Any exception while reading the resource returns the same fallback string as a missing
        // resource does.
        try
        {
            using var s = typeof(GridLevelCommand).Assembly
                .GetManifestResourceStream(StringTable.GetString202());
            if (s is null)
            {
                return StringTable.GetString113();
            }
            using var ms = new MemoryStream();
            // The whole resource is buffered in memory before it is base64-encoded.
            s.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>
    /// The pattern and the replacement both come from the string table, and the result is used only
    /// as the suggested file name.
    /// </summary>
    private static string Safe(string s) =>
        Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    /// <summary>
    /// Browse for an output file. Returns the chosen path or null if cancelled.
    /// </summary>
    private static string SavePath(IWin32Window owner, string name, string filter)
    {
        using var dlg = new SaveFileDialog() { FileName = name, Filter = filter, AddExtension = true };
        // If looking up the Documents folder throws, the dialog keeps its default start folder.
        try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
    }

    /// <summary>
    /// Both keys are the record's Count, so sorting and grouping with these selectors agree.
    /// </summary>
    private sealed class ValueSelectors
    {
        public static readonly ValueSelectors Instance = new ValueSelectors();

        internal int SortKey(IElementRecord record) => record.Count;

        internal int GroupKey(IElementRecord record) => record.Count;
    }

    private sealed class ElementCreator
    {
        public Document Document;

        public string Name;

        /// <summary>
        /// The mode is always All, so every scan covers every category, and the dialog's mode only
        /// filters what is listed; the link id becomes the target ElementId, and factor is passed
        /// through unchanged.
        /// </summary>
        internal ProcessResult CreateElement(long id, double factor)
        {
            var doc = Document;
            var options = new ElementExporter.ExportOptions();
            options.SetMode(ExportMode.All);
            options.SetTargetId(new ElementId(id));
            options.SetFactor(factor);
            return ElementExporter.BuildExportReport(doc, options, Name);
        }
    }

    private sealed partial class ParameterSetter
    {
        public ProgressDialog Progress;

        /// <summary>
        /// An empty status is replaced by the default status text, and the fraction is passed
        /// through as it is.
        /// </summary>
        internal void SetParameter(string status, double fraction) =>
            Progress.Report(status.Length > 0 ? status : StringTable.GetDefaultStatus(), fraction);
    }

    private sealed partial class SelectionFilter
    {
        public SyncSettings Settings;

        /// <summary>
        /// Only Element rows with a positive Count and an id among the dialog's checked ids pass;
        /// grid, level and other rows always get false here.
        /// </summary>
        internal bool IsGridElement(IElementRecord record) =>
            record.Kind == RowKind.Element && record.Count > 0 && Settings.SelectedIds.Contains(record.Id);
    }
}
