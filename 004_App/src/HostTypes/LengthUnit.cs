namespace HostTypes;

/// <summary>The unit a length is reported in; Unknown until one is chosen.</summary>
internal enum LengthUnit
{
    Unknown,
    Meters
}
