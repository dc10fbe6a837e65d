/*
 * Describes one exported model for JSON output, with each string property written as "Unknown"
 * until it is set. The sequence number and tag list are kept out of the JSON because they live in
 * private fields behind Get/Set methods.
 */
using System.Text.Json.Serialization;

namespace App.Reporting;

public sealed class ModelExportInfo
{
    /// <summary>
    /// Nullable, so a sequence that was never set stays distinct from 0.
    /// </summary>
    private int? sequence;
    /// <summary>
    /// GetTags returns this same list, so adding to the returned list changes the stored tags, and
    /// SetTags replaces the reference without copying.
    /// </summary>
    private List<string> tags = [];

    [JsonPropertyName("name")] public string ExportName { get; set; } = "Unknown";
    [JsonPropertyName("kind")] public string Kind { get; set; } = "Unknown";
    [JsonPropertyName("parent")] public string Parent { get; set; } = "Unknown";
    [JsonPropertyName("file")] public string FilePath { get; set; } = "Unknown";
    [JsonPropertyName("lastExport")] public string LastExport { get; set; } = "Unknown";
    [JsonPropertyName("exportedBy")] public string ExportedBy { get; set; } = "Unknown";
    [JsonPropertyName("company")] public string Company { get; set; } = "Unknown";
    [JsonPropertyName("version")] public string Version { get; set; } = "Unknown";
    [JsonPropertyName("sceneRid")] public string SceneRid { get; set; } = "Unknown";
    [JsonPropertyName("modelRid")] public string ModelRid { get; set; } = "Unknown";

    public int? GetSequence()
    {
        return sequence;
    }

    public void SetSequence(int? value)
    {
        sequence = value;
    }

    public List<string> GetTags()
    {
        return tags;
    }

    public void SetTags(List<string> value)
    {
        tags = value;
    }
}
