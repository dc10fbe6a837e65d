using System.Net.Http;
using Resources;

namespace HtmlReport;

/// <summary>
/// Client for the BIM 360 model set and clash services.
/// </summary>
public sealed class BimApiClient
{
    private const string ModelSetBaseUrl = "https://developer.api.autodesk.com/bim360/modelset/v3";

    private const string ClashBaseUrl = "https://developer.api.autodesk.com/bim360/clash/v3";

    // Thread-safe: HttpClient instances are thread-safe by design
    private static readonly HttpClient _httpClient = new HttpClient
    {
        Timeout = TimeSpan.FromMinutes(5)
    };

    /// <summary>Strip the two-character relative prefix from a path.</summary>
    public static string TrimRelativePrefix(string path)
    {
        // A null path is replaced with a StringDecoder value before the prefix test, so the method
        // never dereferences null.
        string s = path ?? StringDecoder.GetString18();
        // Ordinal comparison keeps the match independent of culture. A path without the prefix is
        // returned exactly as given.
        if (!s.StartsWith(StringDecoder.GetRelativePrefix(), StringComparison.Ordinal))
            return s;
        // This drops exactly two characters, so it is only correct while the relative prefix stays
        // two characters long.
        return s.Substring(2);
    }
}
