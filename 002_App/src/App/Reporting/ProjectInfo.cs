/*
 * Project metadata that uses snake_case JSON names. All string fields are nullable, and ModelCount
 * defaults to 0.
 */
using System.Text.Json.Serialization;

namespace App.Reporting;

public sealed class ProjectInfo
{
    /// <summary>
    /// Nullable, so an unset flag differs from false; as a private field behind Get/Set methods, it
    /// is left out of the JSON.
    /// </summary>
    private bool? importFlag;

    [JsonPropertyName("project_id")] public string? ProjectId { get; set; }
    [JsonPropertyName("project_title")] public string? ProjectTitle { get; set; }
    [JsonPropertyName("project_uuid")] public string? ProjectUuid { get; set; }

    public bool? GetImportFlag()
    {
        return importFlag;
    }

    public void SetImportFlag(bool? value)
    {
        importFlag = value;
    }

    [JsonPropertyName("object_import_reason")] public string? ObjectImportReason { get; set; }
    [JsonPropertyName("license_name")] public string? LicenseName { get; set; }
    [JsonPropertyName("fetched_at")] public string? FetchedAt { get; set; }
    [JsonPropertyName("model_count")] public int ModelCount { get; set; }
}
