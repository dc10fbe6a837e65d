using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text.RegularExpressions;

namespace AlriLin.Revit.Worksets;

[Transaction(TransactionMode.Manual)]
public partial class WorksetsCommand : IExternalCommand
{
    public const string ToolId = "worksets";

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
