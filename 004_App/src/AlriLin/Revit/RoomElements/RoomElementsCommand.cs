/*
 * Builds the list of model categories a user may pick for the room tool, and asks the user where
 * to save a file. ModelCategories walks every non-type element in the document and keeps each
 * element's category only if it is a model category that allows bound parameters, has a negative
 * (built-in) id, and is not in the Excluded set. The surviving categories are de-duplicated by id
 * and sorted by name. PickableCategories simply exposes that list.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlriLin.Revit.RoomElements;

[Transaction(TransactionMode.Manual)]
public partial class RoomElementsCommand : IExternalCommand
{
    public const string ToolId = "room-finder";

    /// <summary>
    /// Built-in categories dropped from the pickable list even when they pass the model and
    /// bound-parameter checks.
    /// </summary>
    private static readonly HashSet<BuiltInCategory> Excluded = new HashSet<BuiltInCategory>
    {
        BuiltInCategory.OST_PipingSystem,
        BuiltInCategory.OST_DuctSystem,
        BuiltInCategory.OST_ElectricalCircuit,
        BuiltInCategory.OST_SwitchSystem,
        BuiltInCategory.OST_MEPAnalyticalAirLoop,
        BuiltInCategory.OST_Lines,
        BuiltInCategory.OST_RoomSeparationLines,
        BuiltInCategory.OST_MEPSpaceSeparationLines,
        BuiltInCategory.OST_AreaSchemeLines,
        BuiltInCategory.OST_SketchLines,
        BuiltInCategory.OST_HVAC_Zones,
        BuiltInCategory.OST_Rooms,
        BuiltInCategory.OST_MEPSpaces,
        BuiltInCategory.OST_Areas,
        BuiltInCategory.OST_ProjectInformation,
        BuiltInCategory.OST_RvtLinks,
        BuiltInCategory.OST_Grids,
        BuiltInCategory.OST_Levels,
        BuiltInCategory.OST_VolumeOfInterest,
        BuiltInCategory.OST_Cameras,
        BuiltInCategory.OST_SectionBox,
        BuiltInCategory.OST_Materials,
        BuiltInCategory.OST_Sheets,
        BuiltInCategory.OST_Views,
    };

    internal static List<Category> PickableCategories(Document doc) => ModelCategories(doc);

    private static List<Category> ModelCategories(Document doc)
    {
        // Keyed by the numeric category id, so a category met on many elements is stored once.
        var byId = new Dictionary<long, Category>();
        foreach (var element in new FilteredElementCollector(doc).WhereElementIsNotElementType())
        {
            var category = element.Category;
            if (category == null) continue;
            try
            {
                // Category getters can throw for some elements; the surrounding catch just skips
                // that element.
                if (category.CategoryType != CategoryType.Model || !category.AllowsBoundParameters) continue;
                long id = category.Id.Value;
                // Only negative ids are built-in categories, so only those can be cast to
                // BuiltInCategory and checked against Excluded.
                if (id >= 0) continue;
                if (Excluded.Contains((BuiltInCategory)id)) continue;
                // TryAdd keeps the first Category object seen for an id and ignores later
                // duplicates.
                byId.TryAdd(id, category);
            }
            catch { }
        }
        // Sorted by name, ignoring case, so "doors" and "Doors" sort together.
        return byId.Values.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static string? SavePath(IWin32Window owner, string name, string filter)
    {
        using var dlg = new SaveFileDialog
        {
            FileName = name, Filter = filter, AddExtension = true
        };
        // A failure to resolve My Documents leaves the dialog's default folder in place.
        try { dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        catch { /* ignore */ }
        // Returns null when the user cancels or closes the dialog.
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
    }
}
