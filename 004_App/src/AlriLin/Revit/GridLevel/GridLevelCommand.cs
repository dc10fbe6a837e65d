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

namespace AlriLin.Revit.GridLevel;

[Transaction(TransactionMode.Manual)]
public partial class GridLevelCommand : IExternalCommand
{
    public const string ToolId = "grid-level-sync";

    /// <summary>
    /// Any mode without its own text, such as All, falls back to the generic working text.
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
        // Any failure reading the resource yields the same fallback string as a missing one, so
        // callers never see an exception.
        try
        {
            using var s = typeof(GridLevelCommand).Assembly
                .GetManifestResourceStream(StringTable.GetString202());
            // GetManifestResourceStream returns null when no resource has that name.
            if (s is null)
            {
                return StringTable.GetString113();
            }
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>
    /// Every match of the pattern is replaced, so the result can still be empty if the whole input
    /// matches.
    /// </summary>
    private static string Safe(string s) =>
        Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    /// <summary>
    /// Browse for an output file. Returns the chosen path or null if cancelled.
    /// </summary>
    private static string SavePath(IWin32Window owner, string name, string filter)
    {
        using var dlg = new SaveFileDialog() { FileName = name, Filter = filter, AddExtension = true };
        // A failure to resolve the Documents folder is ignored; the dialog then opens in its
        // default folder.
        try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
        // Any result other than OK, including closing the dialog, returns null.
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
    }

    /// <summary>
    /// Both keys use the record count, so sorting and grouping order records the same way.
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
        /// Builds a report for a single element: mode All and only the given id as target, scaled
        /// by factor.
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
        /// <summary>
        /// An empty status is replaced by the default text; the fraction passes through unchanged.
        /// </summary>
        internal void SetParameter(string status, double fraction) =>
            Progress.Report(status.Length > 0 ? status : StringTable.GetDefaultStatus(), fraction);
    }

    private sealed partial class SelectionFilter
    {
        /// <summary>
        /// True only for element rows with a positive count whose id is in the selected set; a
        /// zero-count row is never included, even when selected.
        /// </summary>
        internal bool IsGridElement(IElementRecord record) =>
            record.Kind == RowKind.Element && record.Count > 0 && Settings.SelectedIds.Contains(record.Id);
    }
}
