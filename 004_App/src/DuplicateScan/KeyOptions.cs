namespace DuplicateScan;

/// <summary>How DuplicateFinder builds a group key: the grouping mode.</summary>
internal struct KeyOptions
{
    public HostTypes.GroupingMode Grouping;
}
