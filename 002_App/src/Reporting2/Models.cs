using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed partial class WorkspaceSettings
{
    [JsonPropertyName("hub")] public string Hub { get => hub; set => hub = value; }
    private string hub;
    [JsonPropertyName("hub_name")] public string HubName { get => hubName; set => hubName = value; }
    private string hubName;
    [JsonPropertyName("project")] public string Project { get => project; set => project = value; }
    private string project;
    [JsonPropertyName("project_name")] public string ProjectName { get => projectName; set => projectName = value; }
    private string projectName;
    /// <summary>
    /// The folder and ignore lists use get/set methods instead of properties, so System.Text.Json
    /// does not read or write them.
    /// </summary>
    public System.Collections.Generic.List<string> GetFolderList() => folderList;
    public void SetFolderList(System.Collections.Generic.List<string> value) => folderList = value;
    private System.Collections.Generic.List<string> folderList;
    public System.Collections.Generic.List<string> GetIgnoreList() => ignoreList;
    public void SetIgnoreList(System.Collections.Generic.List<string> value) => ignoreList = value;
    private System.Collections.Generic.List<string> ignoreList;
    [JsonPropertyName("find_dupes")] public bool FindDupes { get => findDupes; set => findDupes = value; }
    private bool findDupes = true;
    [JsonPropertyName("write_grant")] public string WriteGrant { get => writeGrant; set => writeGrant = value; }
    private string writeGrant = StringDecoder.GetString18();
    private ReviewFlags reviewFlags;
    /// <summary>
    /// A null grant counts as empty, so this is true only for a non-empty value.
    /// </summary>
    [JsonIgnore] public bool HasWriteGrant => (WriteGrant ?? StringDecoder.GetString18()).Length > 0;

    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };
    
    /// <summary>
    /// Settings are stored under the per-user application data folder; the path is built from two
    /// subfolder names.
    /// </summary>
    public static string GetAppDataDirectory() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.kla(), StringDecoder.nae());
    public static string GetConfigPath() => Path.Combine(GetAppDataDirectory(), StringDecoder.klc());
    public static string GetDocumentsDirectory() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringDecoder.kld(), StringDecoder.kle());

    /// <summary>
    /// Every field is set to a non-null default, so a fresh instance never holds null strings or
    /// lists; find_dupes starts as true.
    /// </summary>
    public WorkspaceSettings() { hub = StringDecoder.GetString18(); hubName = StringDecoder.GetString18(); project = StringDecoder.GetString18(); projectName = StringDecoder.GetString18(); folderList = new System.Collections.Generic.List<string>(); ignoreList = new System.Collections.Generic.List<string>(); reviewFlags = new ReviewFlags(); findDupes = true; writeGrant = StringDecoder.GetString18(); }
}

public sealed class WorkItem
{
    [JsonPropertyName("name")] public string Name { get => name; set => name = value; }
    private string name = StringDecoder.GetString18();
    /// <summary>
    /// The ordinal and version also use methods, so they are left out of JSON.
    /// </summary>
    public System.Nullable<int> GetOrdinal() => ordinal;
    public void SetOrdinal(System.Nullable<int> value) => ordinal = value;
    private System.Nullable<int> ordinal;
    [JsonPropertyName("item_id")] public string ItemId { get => itemId; set => itemId = value; }
    private string itemId = StringDecoder.GetString18();
    [JsonPropertyName("folder_id")] public string FolderId { get => folderId; set => folderId = value; }
    private string folderId = StringDecoder.GetString18();
    [JsonPropertyName("folder")] public string Folder { get => folder; set => folder = value; }
    private string folder = StringDecoder.GetString18();
    [JsonPropertyName("status")] public string Status { get => status; set => status = value; }
    private string status = StringDecoder.GetString18();
    public System.Nullable<int> GetVersion() => version;
    public void SetVersion(System.Nullable<int> value) => version = value;
    private System.Nullable<int> version;
    /// <summary>
    /// A case-insensitive substring test, so any status containing the marker matches, not only an
    /// exact match.
    /// </summary>
    [JsonIgnore] public bool StatusMatches => (Status ?? StringDecoder.GetString18()).Contains(StringDecoder.naf(), StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Stale only when both numbers are present and the ordinal is below the version; for example,
    /// ordinal 2 with version 3 is stale, and a missing value on either side is never stale.
    /// </summary>
    [JsonIgnore] public bool IsStale { get { System.Nullable<int> latestVersion = GetVersion(); if (latestVersion.HasValue) { int latest = latestVersion.GetValueOrDefault(); System.Nullable<int> currentOrdinal = GetOrdinal(); if (currentOrdinal.HasValue) { int current = currentOrdinal.GetValueOrDefault(); return current < latest; } } return false; } }
    /// <summary>
    /// An item id, when present, decides the key; otherwise the key is the folder id plus
    /// separator, if there is one, followed by the trimmed lower-cased name, so names that differ
    /// only in case or spacing collide.
    /// </summary>
    public string BuildLookupKey() => ((ItemId ?? StringDecoder.GetString18()).Length > 0 ? StringDecoder.nag() + ItemId : ((FolderId ?? StringDecoder.GetString18()).Length > 0 ? FolderId + StringDecoder.lbq() : StringDecoder.GetString18()) + (Name ?? StringDecoder.GetString18()).Trim().ToLowerInvariant());
}

/// <summary>
/// Unlike the other records, these fields start as null when absent from the JSON.
/// </summary>
public sealed class WorkflowEntry
{
    [JsonPropertyName("id")] public string Id { get => id; set => id = value; }
    private string id;
    [JsonPropertyName("seq")] public string Sequence { get => sequence; set => sequence = value; }
    private string sequence;
    [JsonPropertyName("name")] public string Name { get => name; set => name = value; }
    private string name;
    [JsonPropertyName("workflow_id")] public string WorkflowId { get => workflowId; set => workflowId = value; }
    private string workflowId;
    [JsonPropertyName("workflow")] public string Workflow { get => workflow; set => workflow = value; }
    private string workflow;
    [JsonPropertyName("status")] public string Status { get => status; set => status = value; }
    private string status;
    [JsonPropertyName("by")] public string By { get => by; set => by = value; }
    private string by;
    public System.Nullable<DateTime> GetCreatedAt() => createdAt;
    public void SetCreatedAt(System.Nullable<DateTime> value) => createdAt = value;
    private System.Nullable<DateTime> createdAt;
    public System.Nullable<DateTime> GetUpdatedAt() => updatedAt;
    public void SetUpdatedAt(System.Nullable<DateTime> value) => updatedAt = value;
    private System.Nullable<DateTime> updatedAt;
    [JsonPropertyName("updated")] public string Updated { get => updated; set => updated = value; }
    private string updated;
    [JsonPropertyName("archived")] public bool Archived { get => archived; set => archived = value; }
    private bool archived;
    [JsonPropertyName("step")] public string Step { get => step; set => step = value; }
    private string step;
    public System.Nullable<DateTime> GetCompletedAt() => completedAt;
    public void SetCompletedAt(System.Nullable<DateTime> value) => completedAt = value;
    private System.Nullable<DateTime> completedAt;
    /// <summary>The files under this workflow.</summary>
    public List<string> GetFiles() => files;
    private List<string> files = new List<string>();
    /// <summary>
    /// Shows the sequence when it is non-empty and falls back to the id otherwise; that can itself
    /// be null.
    /// </summary>
    [JsonIgnore] public string DisplayKey => ((Sequence ?? StringDecoder.GetString18()).Length > 0 ? Sequence : (Id ?? StringDecoder.GetString18()));
}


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
