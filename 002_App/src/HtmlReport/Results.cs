/*
 * Plain data holders: one for a single clash result's distances, counts and status, and one for
 * export progress with a message list.
 */
namespace HtmlReport;

public sealed class ClashResult
{
    public string Title { get; set; }
    public string Category { get; set; }
    public string Source { get; set; }
    public bool IsActive { get; set; }
    public double MinDistance { get; set; }
    public double Penetration { get; set; }
    public double Clearance { get; set; }
    public double Tolerance { get; set; }
    public int ClashCount { get; set; }
    public int WarningCount { get; set; }
    public int ElementCount { get; set; }
    public string Target { get; set; }
    public string Status { get; set; }
    public bool IsResolved { get; set; }
    public double Weight { get; set; }
    public double Score { get; set; }
}

/// <summary>
/// The flags are independent booleans, so more than one can be true at once.
/// </summary>
public sealed class ExportStatus
{
    public bool IsExported { get; set; }
    public bool IsLoaded { get; set; }
    public bool IsBusy { get; set; }
    public List<string> Messages { get; }
}
