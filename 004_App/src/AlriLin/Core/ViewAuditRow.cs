using DuplicateScan;

namespace AlriLin.Core;

/// <summary>
/// One audited view and what depends on it: its type label, the labels of the sheets it is placed
/// on, its template's name (the fallback text when it has none), the names of its dependent views
/// and the number of elements the view owns.
/// </summary>
internal sealed record ViewAuditRow(ViewEntry View, string Type, List<string> Sheets, string Template,
    List<string> Dependents, int OwnedElements);
