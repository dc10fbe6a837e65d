/*
 * Supports the section tool: element picking, the embedded banner image, file-name cleanup and a
 * save dialog. Pick lets the user select several elements through SectionSelectionFilter, which
 * accepts only elements located by a curve. LogoBase64 reads a manifest resource into memory and
 * encodes it. On a missing resource or any error, it returns a fallback string from the string
 * table. Safe runs a regex replacement whose pattern and replacement both come from the string
 * table.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using App.Strings;

namespace AlriLin.Revit.Sections;

[Transaction(TransactionMode.Manual)]
public partial class SectionCommand : IExternalCommand
{
    public const string ToolId = "section-maker";

    /// <summary>
    /// Returns distinct element ids; the toolId argument is not read here.
    /// </summary>
    private static List<ElementId> Pick(UIDocument uidoc, string toolId)
    {
        // The prompt text comes from the string table, and the filter limits which elements can be
        // clicked.
        var refs = uidoc.Selection.PickObjects(ObjectType.Element,
            new SectionSelectionFilter(), StringTable.GetString2284());
        // Distinct drops an element picked more than once.
        return refs.Select(r => r.ElementId).Distinct().ToList();
    }

    /// <summary>Embedded banner as a base64 string.</summary>
    private static string LogoBase64()
    {
        try
        {
            using var stream = typeof(SectionCommand).Assembly
                .GetManifestResourceStream(StringTable.GetString202());
            // A missing resource gives the same fallback string as an exception does.
            if (stream == null) return StringTable.GetString113();
            // The resource is copied into a MemoryStream so its full contents can be taken as one
            // byte array for encoding.
            using var mem = new MemoryStream();
            stream.CopyTo(mem);
            return Convert.ToBase64String(mem.ToArray());
        }
        catch { return StringTable.GetString113(); }
    }

    private static string Safe(string s) =>
        System.Text.RegularExpressions.Regex.Replace(s, StringTable.GetString203(), StringTable.GetString204());

    private static string? SavePath(IWin32Window owner, string name, string filter)
    {
        using var dlg = new SaveFileDialog
        {
            FileName = name, Filter = filter, AddExtension = true
        };
        try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        catch { /* ignore */ }
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
    }

    private sealed class SectionSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element e)
        {
            // Accepts only elements whose location is a curve that is present; a throwing Location
            // getter counts as not selectable.
            try { return e.Location is LocationCurve lc && lc.Curve != null; }
            catch { return false; }
        }
        /// <summary>
        /// Rejects every sub-element reference, so selection works on whole elements only.
        /// </summary>
        public bool AllowReference(Reference r, XYZ p) => false;
    }
}
