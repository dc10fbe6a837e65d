namespace App.Reporting;

/// <summary>
/// One element a health check flagged: its id (0 when the finding names no element), its name and
/// what the check found on it.
/// </summary>
public sealed class CheckFinding(long id, string name, string detail)
{
    public long Id { get; } = id;

    public string Name { get; } = name;

    public string Detail { get; } = detail;
}
