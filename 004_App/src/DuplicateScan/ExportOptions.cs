using System.Collections.Generic;

namespace DuplicateScan;

internal sealed class ExportOptions
{
    /// <summary>
    /// Every list starts empty and never null, so callers can add to it without a null check.
    /// </summary>
    public List<string> IncludeNames { get; set; } = new();
    public List<string> ExcludeNames { get; set; } = new();
    public List<string> ColumnNames { get; set; } = new();
    /// <summary>
    /// Headers, totals, units and hidden items default to on; sorting and auto-fit default to off.
    /// </summary>
    public bool IncludeHeaders { get; set; } = true;
    public bool SortRows { get; set; }
    public bool IncludeTotals { get; set; } = true;
    public bool ShowUnits { get; set; } = true;
    public bool AutoFit { get; set; }
    public bool IncludeHidden { get; set; } = true;
}
