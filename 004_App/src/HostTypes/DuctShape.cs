namespace HostTypes;

/// <summary>A duct's cross-section.</summary>
internal enum DuctShape
{
    Unknown,
    Round,
    Rectangular,
    Oval
}
