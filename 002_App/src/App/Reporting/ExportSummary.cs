/*
 * Plain data holders for an export summary. The public properties map to JSON names and default to
 * "Unknown". The label, path and group lists and the annotation text sit in private fields that
 * are reached only through Get/Set methods, so System.Text.Json leaves them out.
 */
using System.Text.Json.Serialization;

namespace App.Reporting;

public sealed class ExportSummary
{
    /// <summary>
    /// The getters hand back the stored list itself and the setters keep the caller's reference, so
    /// an edit made on either side shows up in the summary.
    /// </summary>
    private List<string> labels = [];
    private List<string> paths = [];
    private List<List<string>> groups = [];

    [JsonPropertyName("name")] public string Name { get; set; } = "Unknown";
    [JsonPropertyName("file")] public string FilePath { get; set; } = "Unknown";
    [JsonPropertyName("kind")] public string Kind { get; set; } = "Unknown";
    [JsonPropertyName("lastExport")] public string LastExport { get; set; } = "Unknown";
    [JsonPropertyName("exportedBy")] public string ExportedBy { get; set; } = "Unknown";
    [JsonPropertyName("company")] public string Company { get; set; } = "Unknown";
    /// <summary>
    /// Ids and Count have no initializer, so they serialize as 0 until they are set.
    /// </summary>
    [JsonPropertyName("ids")] public int Ids { get; set; }
    [JsonPropertyName("count")] public int Count { get; set; }
    [JsonPropertyName("note")] public string Note { get; set; } = "Unknown";

    public List<string> GetLabels()
    {
        return labels;
    }

    public void SetLabels(List<string> value)
    {
        labels = value;
    }

    public List<string> GetPaths()
    {
        return paths;
    }

    public void SetPaths(List<string> value)
    {
        paths = value;
    }

    public List<List<string>> GetGroups()
    {
        return groups;
    }

    public void SetGroups(List<List<string>> value)
    {
        groups = value;
    }
}

public sealed class Annotation
{
    private string? text;

    public string? GetText()
    {
        return text;
    }

    public void SetText(string? value)
    {
        text = value;
    }
}
