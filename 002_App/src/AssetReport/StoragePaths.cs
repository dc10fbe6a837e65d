/*
 * Builds fixed locations under the user's application-data and Documents folders by combining
 * decoded segments, and nests the config file path inside the storage root. These methods only
 * combine paths; they do not create directories or check whether anything exists.
 */
using System.Text.Json;

namespace AssetReport;

/// <summary>Filesystem locations for application data, configuration and documents.</summary>
public static class StoragePaths
{
    static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string GetStorageRoot() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.StringDecoder.kla(), Resources.StringDecoder.plq());

    public static string GetConfigFilePath() =>
        Path.Combine(GetStorageRoot(), Resources.StringDecoder.plr());

    public static string GetDocumentsRoot() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Resources.StringDecoder.kld(), Resources.StringDecoder.pls());
}
