namespace App.Reporting;

public sealed partial class ReportModel
{
    /// <summary>
    /// The counter stored under the severity key; no counters or no such key count as zero.
    /// </summary>
    private int CountBySeverity(string severity) =>
        _counters != null && severity != null && _counters.TryGetValue(severity, out var count) ? count : 0;
}
