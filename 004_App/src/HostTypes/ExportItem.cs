namespace HostTypes;

/// <summary>One element of a duplicate group: its id, where it came from, and whether it is kept and why not.</summary>
internal sealed class ExportItem
{
    public long Id { get; set; }

    public string Source { get; set; }

    public bool Keep { get; set; }

    public string Reason { get; set; }
}
