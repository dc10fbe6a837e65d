namespace Embedded;

/// <summary>Where a health record comes from.</summary>
internal enum HealthSource
{
}
