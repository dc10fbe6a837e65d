namespace HostTypes;

/// <summary>A listed grid, level or element, as the grid and level dialogs show it.</summary>
internal interface IElementRecord
{
    RowKind Kind { get; }

    RecordCategory Category { get; }

    long Id { get; }

    string Name { get; }

    string TypeName { get; }

    string Detail { get; }

    bool IsLinked { get; }

    bool IsPinned { get; }

    int Count { get; }
}
