/*
 * Maps a cached report record to JSON and places one cache file per project under the app-data
 * cache folder; PathFor turns the project name into a file name and Delete removes that file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class ReportCache
{
    private const int FormatVersion = 2;

    private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = false };

    [JsonPropertyName("v")]
    public int Version { get; set; }

    [JsonPropertyName("project")]
    public string? Project { get; set; }

    public DateTime SavedAt { get; set; }

    /// <summary>
    /// The counts are left out of the JSON and can only be set inside this class.
    /// </summary>
    [JsonIgnore]
    public int TotalCount { get; private set; }

    [JsonIgnore]
    public int NewCount { get; private set; }

    public static string CacheDirectory => Path.Combine(WorkspaceSettings.GetAppDataDirectory(), StringDecoder.GetString1042());

    public static string PathFor(string project)
    {
        var sb = new StringBuilder();
        foreach (var c in project)
        {
            // Each character that is not a letter or digit becomes '_', so "Site A/B" yields
            // "Site_A_B".
            sb.Append(char.IsLetterOrDigit(c) ? c : '_');
        }

        var name = sb.ToString();
        if (name.Length > 80)
        {
            name = name.Substring(0, 80);
        }

        return Path.Combine(CacheDirectory, name + StringDecoder.GetString1691());
    }

    public static void Delete(string project)
    {
        try
        {
            // Every exception is swallowed, so callers get no signal when the delete fails.
            File.Delete(PathFor(project));
        }
        catch
        {
        }
    }
}
