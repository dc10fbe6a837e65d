/*
 * Holds helpers for a Revit external command that runs with manual transactions. It can read an
 * embedded logo image as Base64, turn a name into a file-name-friendly token, ask the user for a
 * save path, and map Revit levels to ids and info records. The helpers are separate static or
 * nested members and do not depend on each other's state, except that the nested classes keep
 * single shared instances in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;
using Embedded;
using AlriLin.Licensing;

namespace AlriLin.Revit.LevelChange
{
    [Transaction(TransactionMode.Manual)]
    public partial class LevelChangeCommand : IExternalCommand
    {
        /// <summary>
        /// Identifier string for this tool, exposed as a public constant so other code can refer to
        /// it.
        /// </summary>
        public const string ToolId = "level-change";

        /// <summary>
        /// Returns the embedded logo PNG as a Base64 string, or an empty string when the resource
        /// is missing or reading it throws, so callers only need to check for empty.
        /// </summary>
        private static string LogoBase64()
        {
            try
            {
                // The manifest resource name must match the embedded resource exactly; a mismatch
                // returns null rather than throwing.
                using var s = typeof(LevelChangeCommand).Assembly
                    .GetManifestResourceStream("Assets.AlriLin-Logo-sin-fondo.png");
                if (s == null) return string.Empty;
                // The stream is copied into memory because Convert.ToBase64String needs the full
                // byte array.
                using var ms = new MemoryStream();
                s.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Replaces each run of characters outside the allowed set with a single underscore, so
        /// "Level 01 (A)" becomes "Level_01_A_".
        /// </summary>
        private static string Safe(string s)
        {
            return Regex.Replace(s, @"[^a-zA-Z0-9-_]+", "_");
        }

        /// <summary>
        /// Shows a save dialog seeded with the given name and filter, and returns the chosen full
        /// path or null when the user cancels.
        /// </summary>
        private static string? SavePath(IWin32Window owner, string name, string filter)
        {
            using var dlg = new SaveFileDialog { FileName = name, Filter = filter, AddExtension = true };
            // Failure to resolve the Documents folder is ignored and the dialog keeps its default
            // starting folder.
            try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } catch { }
            return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
        }

        /// <summary>
        /// Small stateless helper kept as one shared instance, with methods that read a level's id
        /// and build LevelInfo records.
        /// </summary>
        private sealed class LevelCache
        {
            public static Func<Level, long> IdSelector;
            public static readonly LevelCache Instance = new LevelCache();

            /// <summary>
            /// Reads the raw numeric value of the level's ElementId.
            /// </summary>
            internal long GetId(Level level) => level.Id.Value;

            /// <summary>
            /// Copies id, name and elevation into a LevelInfo so later code does not need to hold
            /// the Revit Level.
            /// </summary>
            internal LevelInfo ToInfo(Level level) => new LevelInfo(level.Id.Value, level.Name, level.Elevation);

            /// <summary>
            /// True only when the entry's key is non-empty.
            /// </summary>
            internal bool HasKey(Entry entry) => entry.Key().Length > 0;
        }

        private sealed partial class LevelRecorder
        {
            public string LevelName;

            /// <summary>
            /// Passes this recorder's LevelName with the given status and progress to
            /// Progress.Begin, with 0 as the last argument.
            /// </summary>
            internal void Record(string status, double progress)
            {
                Progress.Begin(LevelName, status, progress, 0d);
            }
        }
    }
}
