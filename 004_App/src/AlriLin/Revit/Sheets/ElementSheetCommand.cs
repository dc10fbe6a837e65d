/*
 * Helpers for a Revit external command that runs in a read-only transaction: they read an embedded
 * logo resource into Base64, rewrite text through a regex taken from the string table, and ask the
 * user for a save path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AlriLin.Core;
using AlriLin.Revit.Views;

namespace AlriLin.Revit.Sheets;

[Transaction(TransactionMode.ReadOnly)]
public partial class ElementSheetCommand : IExternalCommand
{
    public const string ToolId = "element-sheets";

    private static string LogoBase64()
    {
        try
        {
            using var s = typeof(ElementSheetCommand).Assembly
                              .GetManifestResourceStream(StringTable.GetString202());
            // A missing resource returns the same fallback string as a read failure, so callers
            // get a string either way.
            if (s == null) return StringTable.GetString113();
            using var ms = new System.IO.MemoryStream();
            s.CopyTo(ms);
            return System.Convert.ToBase64String(ms.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    private static string Safe(string s)
        => System.Text.RegularExpressions.Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    private static string? SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
    {
        using var dl = new System.Windows.Forms.SaveFileDialog
        {
            FileName = name,
            Filter = filter,
            AddExtension = true
        };
        // The Documents folder is only a starting point; if it cannot be resolved, the dialog
        // opens at its default location.
        try { dl.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
        // Null means the user cancelled.
        return dl.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dl.FileName : null;
    }
}
