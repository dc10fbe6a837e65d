namespace Embedded;

/// <summary>How a level change ended.</summary>
internal enum CopyResult
{
    Success,
    Previewed,
    Failed,
    Cancelled,
    Error
}
