namespace Embedded;

/// <summary>Whether a clean level change is committed or only previewed and rolled back.</summary>
internal enum FailurePolicy
{
    Commit,
    PreviewOnly
}
