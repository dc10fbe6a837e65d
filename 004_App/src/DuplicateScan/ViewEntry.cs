/*
 * Holds a Revit view and its id with separate display and export names.
 */
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal sealed class ViewEntry
{
    public long ViewId;
    public View RevitView;
    public string displayName = StringTable.GetString113();
    public string exportName = StringTable.GetString113();
}
