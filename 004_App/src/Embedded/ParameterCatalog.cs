namespace Embedded;

internal static class ParameterCatalog
{
    /// <summary>The parameters the health check can require, each shown as a toggle.</summary>
    public static readonly List<ParameterEntry> All = new();
}
