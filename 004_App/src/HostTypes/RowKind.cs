namespace HostTypes;

/// <summary>What an export row or record stands for.</summary>
internal enum RowKind
{
    Grid,
    Level,
    Element
}
