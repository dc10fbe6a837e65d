/*
 * Holds the application's user settings as an object mapped to JSON, and works out the folders and
 * file paths where settings and related data live. Every public setter stores its value and adds a
 * key to ChangedKeys. The JSON deserializer sets values through those same setters, so its
 * assignments are recorded too. The view lists use get and set methods rather than properties, so
 * System.Text.Json with default options neither writes nor reads them. The static path helpers
 * only combine path parts and create no directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resources;

namespace App.Reporting;

public sealed class AppSettings
{
    private static readonly JsonSerializerOptions ExportJsonOptions =
        new() { WriteIndented = true };

    /// <summary>
    /// The first entry comes from the same decoder call as the default for region, so a new
    /// settings object starts on the first fallback region.
    /// </summary>
    public static readonly string[] fallbackRegions =
    {
        StringDecoder.GetString1043(), StringDecoder.GetString898(),
    };

    private string clientId = StringDecoder.GetString18();
    private string clientSecret = StringDecoder.GetString18();
    private string refreshToken = StringDecoder.GetString18();
    private string region = StringDecoder.GetString1043();
    private string redirectUri = StringDecoder.GetString1044();
    /// <summary>
    /// No setter checks the range of 8080 or 300, so zero or negative values are stored as given.
    /// </summary>
    private int callbackPort = 8080;
    private int propertiesTimeoutSec = 300;
    private bool captureThumbs = true;
    private string flagsDir = StringDecoder.GetString18();
    private string assetParam = StringDecoder.GetString18();
    /// <summary>
    /// GetViews returns this same list, so adding or removing items through it changes the settings
    /// but records nothing in ChangedKeys.
    /// </summary>
    private List<string> views = new()
    {
        StringDecoder.GetString862(), StringDecoder.GetString1045(), StringDecoder.GetString22(), StringDecoder.GetString1046(),
    };
    private bool useAssetSchedule;
    private string assetScheduleHint = StringDecoder.GetString1047();
    private bool mergeAllViews = true;
    private List<string> excludedViews = new();

    /// <summary>
    /// The key recorded comes from a decoder call, not from the JsonPropertyName text. The set
    /// keeps one copy of each key however often the property is assigned.
    /// </summary>
    [JsonPropertyName("client_id")] public string ClientId { get => clientId; set { clientId = value; ChangedKeys.Add(StringDecoder.GetString1025()); } }

    [JsonPropertyName("client_secret")]
    public string ClientSecret { get => clientSecret; set { clientSecret = value; ChangedKeys.Add(StringDecoder.GetString1026()); } }

    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get => refreshToken; set { refreshToken = value; ChangedKeys.Add(StringDecoder.GetString1027()); } }

    [JsonPropertyName("region")] public string Region { get => region; set { region = value; ChangedKeys.Add(StringDecoder.GetString1028()); } }

    [JsonPropertyName("redirect_uri")] public string RedirectUri { get => redirectUri; set { redirectUri = value; ChangedKeys.Add(StringDecoder.GetString1029()); } }

    [JsonPropertyName("callback_port")] public int CallbackPort { get => callbackPort; set { callbackPort = value; ChangedKeys.Add(StringDecoder.GetString1030()); } }

    [JsonPropertyName("properties_timeout_sec")]
    public int PropertiesTimeoutSec { get => propertiesTimeoutSec; set { propertiesTimeoutSec = value; ChangedKeys.Add(StringDecoder.GetString1031()); } }

    [JsonPropertyName("capture_thumbs")]
    public bool CaptureThumbs { get => captureThumbs; set { captureThumbs = value; ChangedKeys.Add(StringDecoder.GetString1032()); } }

    [JsonPropertyName("flags_dir")] public string FlagsDir { get => flagsDir; set { flagsDir = value; ChangedKeys.Add(StringDecoder.GetString1033()); } }

    [JsonPropertyName("asset_param")] public string AssetParam { get => assetParam; set { assetParam = value; ChangedKeys.Add(StringDecoder.GetString1034()); } }

    public List<string> GetViews() => views;

    /// <summary>
    /// Stores the caller's list reference without copying it, so later changes to that list show up
    /// here. Only this call marks the views key as changed.
    /// </summary>
    public void SetViews(List<string> value)
    {
        views = value;
        ChangedKeys.Add(StringDecoder.GetString1035());
    }

    [JsonPropertyName("asset_use_schedule")]
    public bool UseAssetSchedule { get => useAssetSchedule; set { useAssetSchedule = value; ChangedKeys.Add(StringDecoder.GetString1036()); } }

    [JsonPropertyName("asset_schedule_hint")]
    public string AssetScheduleHint
    {
        get => assetScheduleHint;
        set
        {
            assetScheduleHint = value;
            ChangedKeys.Add(StringDecoder.GetString1037());
        }
    }

    [JsonPropertyName("merge_all_views")]
    public bool MergeAllViews { get => mergeAllViews; set { mergeAllViews = value; ChangedKeys.Add(StringDecoder.GetString1038()); } }

    public List<string> GetExcludedViews() => excludedViews;

    public void SetExcludedViews(List<string> value)
    {
        excludedViews = value;
        ChangedKeys.Add(StringDecoder.GetString1039());
    }

    /// <summary>
    /// Keys compare ordinally, so case matters. The set only grows, because nothing in this class
    /// removes entries.
    /// </summary>
    [JsonIgnore] public HashSet<string> ChangedKeys { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// ClientId is trimmed before the length test but ClientSecret is not, so an id of only spaces
    /// fails while a secret of only spaces passes.
    /// </summary>
    [JsonIgnore] public bool HasClientCredentials => ClientId.Trim().Length > 0 && ClientSecret.Length > 0;

    [JsonIgnore] public bool HasRefreshToken => RefreshToken.Length > 0;

    /// <summary>
    /// Builds the path from the roaming application-data folder plus two fixed segments.
    /// DataFilePath puts the settings file name inside it.
    /// </summary>
    public static string DataDirectory() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.GetString469(), StringDecoder.GetString1040());

    public static string DataFilePath() => Path.Combine(DataDirectory(), StringDecoder.GetString471());

    /// <summary>
    /// Uses the same first segment and file name as DataFilePath but a different second segment.
    /// LocalCacheDirectory uses that same segment under local application data.
    /// </summary>
    private static string LegacyDataFilePath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.GetString469(), StringDecoder.GetString1041(),
            StringDecoder.GetString471());

    public static string LocalCacheDirectory() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringDecoder.GetString469(), StringDecoder.GetString1041(),
            StringDecoder.GetString1042());

    public static string DocumentsExportPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringDecoder.GetString472(), StringDecoder.GetString473());
}
