/*
 * Gives a display label for floor plan, ceiling plan, 3D and section views, and every other view
 * type yields null, which callers must handle.
 */
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static class ViewTypeNames
{
    public static string? ViewTypeLabel(View view)
    {
        return view.ViewType switch
        {
            ViewType.FloorPlan => StringTable.FloorPlanLabel(),
            ViewType.CeilingPlan => StringTable.CeilingPlanLabel(),
            ViewType.ThreeD => StringTable.ThreeDViewLabel(),
            ViewType.Section => StringTable.SectionLabel(),
            _ => null
        };
    }
}
