/*
 * Supports a read-only Revit command by base64-encoding a logo stored as an assembly resource,
 * making names file-name-safe with a regex replacement, asking the user for a save path, and
 * sending progress text under the document's title to a progress dialog.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Speech;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.Annotations;

[Transaction(TransactionMode.ReadOnly)]
public partial class AnnotationCommand : IExternalCommand
{
    public const string ToolId = "sheet-annotations";

    /// <summary>Logo embedded in the plugin DLL, as base64.</summary>
    private static string LogoBase64()
    {
        // A missing resource and any read failure both return the same fallback string, so callers
        // never see an exception.
        try
        {
            using var s = typeof(AnnotationCommand).Assembly.GetManifestResourceStream(StringTable.GetString202());
            if (s == null) return StringTable.GetString113();
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>File-name-safe form of a name.</summary>
    private static string Safe(string s) => Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    /// <summary>Native Save dialog initialised in the Documents folder; returns null on cancel.</summary>
    private static string? SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
    {
        using var dlg = new SaveFileDialog
        {
            FileName = name,
            Filter = filter,
            AddExtension = true
        };
        try { dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); } catch { }
        // Any result other than OK, including closing the dialog, returns null.
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
    }

    private sealed partial class AnnotationContext
    {
        public Document Document;

        /// <summary>
        /// Progress is cast directly, so it must hold a ProgressDialog or an InvalidCastException
        /// is thrown.
        /// </summary>
        internal void WriteReport(string status, double progress) =>
            ((ProgressDialog)Progress).Begin(Document.Title, status, progress, 0d);
    }
}
