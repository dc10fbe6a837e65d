/*
 * Plain data shapes for element parameter records and for package and file metadata; the
 * JsonPropertyName attributes fix the lowercase and snake_case names System.Text.Json reads and
 * writes.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resources;

namespace App.Reporting;

public sealed class ParameterRecord
{
    public long? ElementId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Starts empty, so callers can add attributes without a null check.
    /// </summary>
    public Dictionary<string, object?> Attributes { get; set; } = new();
}

public sealed class PackageInfo
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("version")]
    public string Version { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("exporter")]
    public Dependencies Exporter { get; set; } = new();
}
public sealed class FileRecord
{
    [JsonPropertyName("file_stem")]
    public string FileStem { get; set; } = StringDecoder.GetString18();
    /// <summary>
    /// Values are nullable, so a dimension can be present as a key yet serialize as null.
    /// </summary>
    [JsonPropertyName("dimensions_mm")]
    public Dictionary<string, double?> DimensionsMm { get; set; } = new();
    [JsonPropertyName("file_paths")]
    public Dictionary<string, string> FilePaths { get; set; } = new();
}
