using Resources;

namespace HtmlReport;

/// <summary>
/// Client for the Model Derivative design data service, with path helpers.
/// </summary>
public sealed class ModelDerivativeClient
{
    private const string ApiBaseUrl = "https://developer.api.autodesk.com";

    private const string DesignDataUrl = "https://developer.api.autodesk.com/modelderivative/v2/designdata";

    /// <summary>Folder part of an unescaped path, including the trailing slash.</summary>
    public static string GetFolderPrefix(string path)
    {
        // Unescaping happens before the search, so an escaped slash (%2F) also counts as a
        // separator.
        string unescaped = UnescapePath(path);
        int slash = unescaped.LastIndexOf('/');
        // A path with no slash has no folder part, and a StringDecoder value is returned instead.
        if (slash >= 0)
            return unescaped.Substring(0, slash + 1);
        return StringDecoder.GetString18();
    }

    /// <summary>Resolve empty, current and parent segments of a path.</summary>
    public static string NormalizePath(string path)
    {
        var parts = new List<string>();
        // Backslashes are treated as slashes, so both separator styles split the same way.
        foreach (string segment in path.Replace('\\', '/').Split('/'))
        {
            if (segment.Length == 0 || segment == StringDecoder.GetString317())
                continue;

            // A parent segment with nothing left to pop is dropped rather than kept, so the result
            // cannot climb above its first segment.
            if (segment == StringDecoder.GetParentSegment() && parts.Count > 0)
                parts.RemoveAt(parts.Count - 1);
            else if (segment != StringDecoder.GetParentSegment())
                parts.Add(segment);
        }
        return string.Join(StringDecoder.GetPathSeparator(), parts);
    }

    public static string UnescapePath(string path)
    {
        return Uri.UnescapeDataString(path);
    }

    /// <summary>Escape each segment of a path.</summary>
    public static string EscapePath(string path)
    {
        // Each segment is escaped separately so the separators survive. The Replace then turns one
        // escaped token back into its unescaped form.
        return string.Join(StringDecoder.GetPathSeparator(), path.Split('/').Select(Uri.EscapeDataString))
            .Replace(StringDecoder.GetEscapedToken(), StringDecoder.GetUnescapedToken());
    }
}
