using Autodesk.Revit.DB;

namespace AlriLin.Core;

/// <summary>
/// One picked element and where it appears: each sheet (by its label) whose placed view shows it,
/// with that view's name and the sheet's current revision (null when revisions are not asked for).
/// </summary>
internal sealed record ElementSheetRow(ElementId Id, string Name, string Category, string Level,
    List<(string Sheet, string Revision, string View)> Sheets);
