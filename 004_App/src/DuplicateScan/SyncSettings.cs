/*
 * Carries the dialog's choices (mode, link, checked row ids, and grid and level flags) to the
 * sync, with a default scale of 1.
 */
using HostTypes;

namespace DuplicateScan;

internal sealed class SyncSettings
{
    public ExportMode Mode { get; set; }

    public long LinkId { get; set; }

    public double Scale { get; set; } = 1d;

    public HashSet<long> SelectedIds { get; set; } = new HashSet<long>();

    public bool IncludeGrids { get; set; } = true;

    public bool IncludeLevels { get; set; } = true;
}
