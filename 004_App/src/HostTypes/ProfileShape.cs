namespace HostTypes;

/// <summary>A connector's profile.</summary>
internal enum ProfileShape
{
    Unknown,
    Round,
    Rectangular,
    Oval
}
