namespace HostTypes;

/// <summary>Which grids and levels a sync exports: the host's own or a link's, by kind.</summary>
internal enum ExportMode
{
    Grids,
    Planes,
    Levels,
    All,
    AllLinks,
    VisibleGrids,
    VisibleLevels
}
