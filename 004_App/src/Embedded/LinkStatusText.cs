namespace Embedded;

/// <summary>The text shown for a link positioning.</summary>
internal static class LinkStatusText
{
    public static string Describe(LinkPositioning positioning) => positioning.ToString();
}
