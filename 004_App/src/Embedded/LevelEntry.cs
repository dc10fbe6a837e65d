namespace Embedded;

/// <summary>A level row of a health check configuration: name and elevation.</summary>
internal sealed class LevelEntry
{
    public string Name { get; set; }

    public double Elevation { get; set; }
}
