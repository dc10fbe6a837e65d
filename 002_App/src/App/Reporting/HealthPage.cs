namespace App.Reporting;

/// <summary>
/// One model's page of the health report: its title, subtitle and score, the outcome of each
/// check, and the elements each check flagged, by check id.
/// </summary>
public sealed class HealthPage
{
    public ReportModel Model { get; } = new();

    public List<CheckSummary> Checks { get; } = new();

    public Dictionary<string, List<CheckFinding>> Findings { get; } = new();
}
