using System.Collections.Generic;

namespace App.Speech;

/// <summary>
/// Export switches; details and placed-only default on, every other category off.
/// </summary>
internal sealed class ExportOptions
{
    public bool IncludeSheets { get; set; }
    public bool IncludeViews { get; set; }
    /// <summary>
    /// Never null by default.
    /// </summary>
    public List<string> SheetNames { get; set; } = new();
    public bool IncludeSchedules { get; set; }
    public bool IncludeLegends { get; set; }
    public bool IncludeDetails { get; set; } = true;
    public bool IncludeTemplates { get; set; }
    public bool PlacedOnly { get; set; } = true;
}
