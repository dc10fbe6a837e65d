/*
 * Part of a Revit external command run in manual transaction mode, with helpers that read an
 * embedded logo resource as Base64 text, rewrite a string using a pattern from the string table,
 * and ask the user where to save a file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.DuctWeight
{
    /* ── Revit command ──────────────────────────────────────────── */

    [Transaction(TransactionMode.Manual)]
    public partial class DuctWeightCommand : IExternalCommand
    {
        public const string ToolId = "duct-weight";
        private static string LogoBase64()
        {
            try
            {
                using var r = typeof(DuctWeightCommand).Assembly.GetManifestResourceStream(StringTable.GetString202());
                // A missing resource or any failure while reading gives the same fallback text
                // instead of an exception.
                if (r == null) return StringTable.GetString113();
                using var ms = new MemoryStream();
                r.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
            catch { return StringTable.GetString113(); }
        }

        private static string Safe(string s) => Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());
        private static string? SavePath(IWin32Window owner, string name, string filter)
        {
            using var d = new SaveFileDialog { FileName = name, Filter = filter, AddExtension = true };
            // If the Documents folder can't be resolved, the dialog keeps its own starting folder.
            // Cancelling the dialog returns null.
            try { d.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
            return d.ShowDialog(owner) == DialogResult.OK ? d.FileName : null;
        }

        public DuctWeightCommand()
        {
        }
    }
}
