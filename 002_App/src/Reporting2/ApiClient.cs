using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Resources;

namespace Reporting2;

public static class ApiClient
{
    /// <summary>
    /// Space-separated scope list for the request.
    /// </summary>
    public const string RequiredScopes = "data:read data:write account:read";

    /// <summary>
    /// Replaces both line-break forms with the shared separator and trims, then caps the result at
    /// 300 characters and adds the suffix; null is treated as empty.
    /// </summary>
    private static string Shorten(string text)
    {
        text = (text ?? StringDecoder.GetString18()).Replace(StringDecoder.naa(), StringDecoder.GetString52()).Replace(StringDecoder.lut(), StringDecoder.GetString52()).Trim();
        if (text.Length > 300) return text.Substring(0, 300) + StringDecoder.GetString53();
        return text;
    }

    /// <summary>
    /// One shared client with a two-minute timeout serves every request from this class.
    /// </summary>
    private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient { Timeout = System.TimeSpan.FromMinutes(2d) };
}
