using System;
using System.IO;
using System.Text.RegularExpressions;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using App.Strings;
using Embedded;

namespace AlriLin.Revit.Links
{
    [Transaction(TransactionMode.Manual)]
    public partial class LinksCommand : IExternalCommand
    {
        public const string ToolId = "links";

        /// <summary>
        /// Any verb other than Load is reported with the unloaded wording.
        /// </summary>
        private static string Verb(StreamVerb v) { return v != StreamVerb.Load ? StringTable.GetUnloadedVerb() : StringTable.GetLoadedVerb(); }

        /// <summary>
        /// Returns the embedded resource as Base64. A missing resource or any read error gives the
        /// StringTable.GetString113 fallback instead of throwing.
        /// </summary>
        private static string LogoBase64()
        {
            try { using (var s = typeof(LinksCommand).Assembly.GetManifestResourceStream(StringTable.GetString202())) { if (s == null) return StringTable.GetString113(); using (var ms = new MemoryStream()) { s.CopyTo(ms); return Convert.ToBase64String(ms.ToArray()); } } } catch { return StringTable.GetString113(); }
        }

        /// <summary>
        /// Replaces every match of the pattern from the string table, so a null input makes
        /// Regex.Replace throw.
        /// </summary>
        private static string Safe(string s)
        {
            return Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());
        }

        private static string SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.FileName = name;
            dlg.Filter = filter;
            dlg.AddExtension = true;
            // The dialog is disposed once this block exits, including when ShowDialog throws.
            using (dlg)
            {
                // Failing to resolve Documents leaves the dialog's default folder in place.
                try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
                catch { }
                // Null means the user cancelled, so callers must check for it before writing.
                return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
            }
        }
    }
}
