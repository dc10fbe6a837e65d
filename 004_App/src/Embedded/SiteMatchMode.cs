namespace Embedded;

/// <summary>Where a link is placed relative to the host's site.</summary>
internal enum SiteMatchMode
{
    Origin,
    Shared
}
