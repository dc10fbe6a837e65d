using System.Collections.Generic;

namespace DuplicateScan;

internal sealed class ExportOptions
{
    /// <summary>
    /// Every list starts empty and never null, so callers can add to it without a null check.
    /// </summary>
    public List<string> SheetLabels { get; set; } = new();
    public List<string> CategoryNames { get; set; } = new();
    public List<string> ViewNames { get; set; } = new();
    /// <summary>
    /// Headers, tag counts, tags and untagged marks default to on; sorting and dimensions default to off.
    /// </summary>
    public bool IncludeHeaders { get; set; } = true;
    public bool SortRows { get; set; }
    public bool CountTagsPerCategory { get; set; } = true;
    public bool IncludeTags { get; set; } = true;
    public bool IncludeDimensions { get; set; }
    public bool MarkUntagged { get; set; } = true;
}
