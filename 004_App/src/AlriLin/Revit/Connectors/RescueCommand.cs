/*
 * Helpers for a Revit external command that runs with manual transactions. They let the user pick
 * MEP curves or family instances with an MEP model, and read an embedded resource as Base64 text
 * with a fallback string if that fails. They also rewrite a string by replacing every match of a
 * pattern from the string table, and ask the user for a file path to save to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Strings;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AlriLin.Revit.Connectors
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public partial class RescueCommand : IExternalCommand
    {
        public const string ToolId = "connector-rescue";

        /// <summary>
        /// Accepts MEP curves and family instances whose MEPModel is set; an exception while
        /// inspecting an element counts as rejection, and sub-element references are always
        /// refused.
        /// </summary>
        private sealed class ConnectorSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element e)
            {
                try { return e is MEPCurve || (e is FamilyInstance fi && fi.MEPModel != null); } catch { return false; }
            }
            public bool AllowReference(Reference r, XYZ p) { return false; }
        }

        private static List<ElementId> Pick(UIDocument uidoc)
        {
            // One reference comes back per picked element and Distinct removes repeated ids; if
            // the user cancels the pick, Revit throws OperationCanceledException instead of
            // returning an empty list.
            return uidoc.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, new ConnectorSelectionFilter(), StringTable.ConnRescuePickPrompt())
                        .Select(r => r.ElementId).Distinct().ToList();
        }

        private static string LogoBase64()
        {
            try
            {
                using (var s = typeof(RescueCommand).Assembly.GetManifestResourceStream(StringTable.GetString202()))
                {
                    // A missing resource and a read failure both give the same fallback string, so
                    // callers never receive null.
                    if (s == null) return StringTable.GetString113();
                    using (var ms = new MemoryStream()) { s.CopyTo(ms); return Convert.ToBase64String(ms.ToArray()); }
                }
            }
            catch { return StringTable.GetString113(); }
        }

        private static string Safe(string s) { return Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204()); }

        private static string SavePath(System.Windows.Forms.IWin32Window owner, string name, string filter)
        {
            using (var dlg = new System.Windows.Forms.SaveFileDialog { FileName = name, Filter = filter, AddExtension = true })
            {
                // If the Documents folder cannot be resolved the error is ignored and the dialog
                // opens in its default folder.
                try { dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); } catch { }
                // Null means the user cancelled or closed the dialog.
                return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
            }
        }
    }
}
