using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text.RegularExpressions;
using App.Speech;
using Reporting2;

namespace AlriLin.Revit.Worksets;

[Transaction(TransactionMode.Manual)]
public partial class WorksetsCommand : IExternalCommand
{
    public const string ToolId = "worksets";

    /// <summary>
    /// In a workshared model, moves the elements the worksets dialog picks to the workset it names,
    /// in one transaction (pinned ones stay when it says so; only the active view's when it says
    /// so), then saves the worksets/categories grouping page to the file chosen in the save dialog
    /// (none when it is cancelled) and tells how many moved. A model without user worksets gets a
    /// message and fails; a cancelled dialog changes nothing.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        var worksets = WorksetHelpers.GetWorksetPairs(doc);
        if (worksets.Count == 0)
        {
            message = "The model is not workshared: it has no user worksets to move elements to.";
            return Result.Failed;
        }
        ExportSettings settings = WorksetDialogBuilder.Show(null, doc);
        if (settings == null) return Result.Cancelled;

        var options = new WorksetHelpers.FilterOptions
        {
            Mode = settings.Mode, Title = settings.Title, Names = settings.Names, Category = settings.Category,
            Path = settings.Path, IsEnabled = settings.IsEnabled, Index = settings.Index,
        };
        var candidates = (settings.IsVisible && doc.ActiveView != null ? new FilteredElementCollector(doc, doc.ActiveView.Id) : new FilteredElementCollector(doc))
            .WhereElementIsNotElementType().Where(e => !(settings.IsLocked && e.Pinned));
        (int Moved, int Refused) done;
        using (var transaction = new Transaction(doc, WorksetDialogBuilder.WorksetsName))
        {
            transaction.Start();
            done = WorksetHelpers.AssignWorksets(doc, candidates, options);
            transaction.Commit();
        }

        string target = worksets.First(w => w.Item1 == settings.Index).Item2;
        message = $"{done.Moved} element(s) moved to {target}, {done.Refused} refused.";
        string path = SavePath(null, Safe(ReportFolders.ModelStem(doc.Title)) + "_worksets.html", "HTML|*.html");
        if (path != null)
        {
            var (manifest, byWorkset, byCategory, families) = WorksetHelpers.GroupElements(doc);
            File.WriteAllText(path, ReportResources.BuildGroupPage(manifest, byWorkset, byCategory, families, LogoBase64(), DateTime.Now));
            message += " Report saved: " + path;
        }
        TaskDialog.Show(WorksetDialogBuilder.WorksetsName, message);
        return Result.Succeeded;
    }

    /// <summary>
    /// Reads the embedded logo as Base64; a missing resource or any read failure yields an empty
    /// string instead of throwing.
    /// </summary>
    private static string LogoBase64()
    {
        try
        {
            using var s = typeof(WorksetsCommand).Assembly
                .GetManifestResourceStream("AlriLin.Revit.Assets.AlriLin_Logo.png");
            if (s is null) return "";
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch { return ""; }
    }

    /// <summary>
    /// Collapses each run of characters outside letters, digits, dot, underscore and hyphen into
    /// one underscore, e.g. "Level 1/A" becomes "Level_1_A".
    /// </summary>
    private static string Safe(string s) => Regex.Replace(s, "[^A-Za-z0-9._-]+", "_");

    private static string? SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
    {
        using var dlg = new System.Windows.Forms.SaveFileDialog
        {
            FileName = name, Filter = filter, AddExtension = true,
        };
        // A failure to resolve or assign the Documents folder is ignored so the dialog still opens
        // with its default folder.
        try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        catch { }
        // Null means the user cancelled or closed the dialog.
        return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
    }
}
