/*
 * Helpers for the Revit duplicates command. They load an embedded image as Base64 text, apply a
 * regex replacement to a string, and ask the user where to save a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.Duplicates
{
    [Transaction(TransactionMode.Manual)]
    public partial class DuplicatesCommand : IExternalCommand
    {
        public const string ToolId = "duplicates";

        private static string LogoBase64()
        {
            try
            {
                using var stream = typeof(DuplicatesCommand).Assembly.GetManifestResourceStream(StringTable.GetString202());
                // A missing resource gives the same fallback string as any exception in the catch
                // below, so the caller never gets null here.
                if (stream == null) return StringTable.GetString113();
                using var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return Convert.ToBase64String(buffer.ToArray());
            }
            catch { return StringTable.GetString113(); }
        }

        private static string Safe(string s) =>
            Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

        /// <summary>Save dialog, fallback: no save.</summary>
        private static string SavePath(IWin32Window owner, string name, string filter)
        {
            using var dlg = new SaveFileDialog { FileName = name, Filter = filter, AddExtension = true };
            // If My Documents cannot be resolved, the dialog keeps its default folder and still
            // opens.
            try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
            // Cancel or close returns null, and callers must treat that as "do not save".
            return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
        }
    }
}
