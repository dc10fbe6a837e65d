namespace HostTypes;

/// <summary>The category of a listed datum element; Unsupported ones are never listed.</summary>
internal enum RecordCategory
{
    Unsupported,
    Grid,
    Level,
    ReferencePlane,
    ScopeBox
}
