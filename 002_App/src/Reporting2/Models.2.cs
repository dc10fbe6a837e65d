using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class ModelManifest
{
    /// <summary>
    /// Kept in fields behind Get/Set methods rather than properties, so System.Text.Json leaves it
    /// out of the JSON and it stays null after deserializing.
    /// </summary>
    private List<string>? _worksetNames;
    private Dictionary<string, List<long>>? _worksetIndex;

    [JsonPropertyName("model")] public string? ModelName { get; set; }
    [JsonPropertyName("version")] public string? Version { get; set; }
    [JsonPropertyName("elements")] public int ElementCount { get; set; }
    [JsonPropertyName("noWorkset")] public int NoWorkset { get; set; }

    public List<string>? GetWorksetNames() => _worksetNames;
    public void SetWorksetNames(List<string>? value) => _worksetNames = value;
    /// <summary>
    /// Returns the stored dictionary itself, so changes made by the caller show up in this
    /// manifest.
    /// </summary>
    public Dictionary<string, List<long>>? GetWorksetIndex() => _worksetIndex;
    public void SetWorksetIndex(Dictionary<string, List<long>>? value) => _worksetIndex = value;
}

public sealed class ListItem
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("n")] public int Count { get; set; }
    [JsonPropertyName("hidden")] public bool Hidden { get; set; }
    [JsonPropertyName("link")] public bool Linked { get; set; }
    [JsonPropertyName("items")] public List<LabelEntry> Items { get; set; } = new();
}

public sealed class LabelEntry
{
    /// <summary>
    /// Defaults from StringDecoder so a record built without a label still serializes a string,
    /// never null.
    /// </summary>
    [JsonPropertyName("label")] public string Label { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("n")] public int Count { get; set; }
}

public sealed class FamilyEntry
{
    /// <summary>
    /// Starts as an empty list, so GetNames never returns null unless SetNames is given null.
    /// </summary>
    private List<string> _names = new();
    private List<string> _aliases = new();

    [JsonPropertyName("label")] public string Label { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("family")] public string Family { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("n")] public int Count { get; set; }

    /// <summary>
    /// Method pairs are not serialized, so names and aliases are never written to or read from
    /// JSON.
    /// </summary>
    public List<string> GetNames() => _names;
    public void SetNames(List<string> value) => _names = value;
    public List<string> GetAliases() => _aliases;
    public void SetAliases(List<string> value) => _aliases = value;

    [JsonPropertyName("level")] public string Level { get; set; } = StringDecoder.GetString18();
    /// <summary>The groups the page script reads for each family: where its instances sit.</summary>
    [JsonPropertyName("worksets")] public List<string> Worksets { get; set; } = new();
    [JsonPropertyName("categories")] public List<string> Categories { get; set; } = new();
}

public sealed class AuditRecord
{
    [JsonPropertyName("kind")] public string Kind { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("group")] public string Group { get; set; } = StringDecoder.GetString18();
    /// <summary>
    /// Reason is written under "label" and ReasonText under "reason". Keep these field names as
    /// they are when renaming properties.
    /// </summary>
    [JsonPropertyName("label")] public string Reason { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("reason")] public string ReasonText { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("by")] public string ChangedBy { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("at")] public string ChangedAt { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("note")] public string Note { get; set; } = StringDecoder.GetString18();
}

public sealed class ModelStamp
{
    [JsonPropertyName("model")] public string? Model { get; set; }
    [JsonPropertyName("updated_at")] public string? UpdatedAt { get; set; }
}

/// <summary>
/// Has the same four JSON fields as ModelManifest, so either type can read the other's JSON.
/// Parameters and tags are not serialized.
/// </summary>
public sealed class ModelSnapshot
{
    private Dictionary<string, string>? _parameters;
    private List<string>? _tags;

    [JsonPropertyName("model")] public string? ModelName { get; set; }
    [JsonPropertyName("version")] public string? Version { get; set; }
    [JsonPropertyName("elements")] public int ElementCount { get; set; }
    [JsonPropertyName("noWorkset")] public int NoWorkset { get; set; }

    public Dictionary<string, string>? GetParameters() => _parameters;
    public void SetParameters(Dictionary<string, string>? value) => _parameters = value;
    public List<string>? GetTags() => _tags;
    public void SetTags(List<string>? value) => _tags = value;
}
