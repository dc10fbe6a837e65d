namespace Embedded;

internal sealed class AuditConfig
{
    /// <summary>Levels on a workset whose name holds one of these (ignoring case) are skipped.</summary>
    public List<string> WorksetSkipSubstrings { get; set; } = new();
}
