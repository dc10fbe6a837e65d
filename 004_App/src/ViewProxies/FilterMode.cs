namespace ViewProxies;

/// <summary>How the worksets dialog picks the elements it moves: one mode per choice of the dialog.</summary>
internal enum FilterMode
{
    Category,
    Family,
    Parameter,
    Source
}
