namespace App.Reporting;

/// <summary>
/// The "exporter" block of a PackageInfo. Nothing reads its content, so it holds no members yet.
/// </summary>
public sealed class Dependencies
{
}
