/*
 * The same logo, regex and save-dialog helpers for an external command in a manual transaction, so
 * the command itself must open any transactions it needs to change the model.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlriLin.Core;

namespace AlriLin.Revit.Views;

[Transaction(TransactionMode.Manual)]
public partial class ViewAuditCommand : IExternalCommand
{
    public const string ToolId = "view-dependencies";

    private static string LogoBase64()
    {
        try
        {
            using var s = typeof(ViewAuditCommand).Assembly.GetManifestResourceStream(StringTable.GetString202());
            if (s == null) return StringTable.GetString113();
            // The whole resource is buffered in memory before encoding; a missing stream or any
            // exception returns the fallback string instead.
            using var ms = new System.IO.MemoryStream(); s.CopyTo(ms); return System.Convert.ToBase64String(ms.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    private static string Safe(string s) => System.Text.RegularExpressions.Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    private static string? SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
    {
        using var dl = new System.Windows.Forms.SaveFileDialog { FileName = name, Filter = filter, AddExtension = true };
        try { dl.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); } catch { }
        // Returns the chosen path, or null when the dialog closes without OK.
        return dl.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dl.FileName : null;
    }
}
