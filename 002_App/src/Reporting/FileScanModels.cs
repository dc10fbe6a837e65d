/*
 * Shapes a file scan's JSON settings and results. ScanOptions bundles a default FolderSettings
 * source with 14 and 30 day Thresholds. Each FileRecord rates its own size against its own MB
 * levels and its age against fixed 14 and 30 day levels, and combines the two ratings into an
 * attention flag. ScanSummary owns the FileRecord and MissingFileRecord lists and derives its
 * total and issue flag from them. Values exposed through Get/Set method pairs rather than
 * properties are left out of JSON, because System.Text.Json only handles properties.
 */
using System.Text.Json.Serialization;

namespace Reporting;

/// <summary>
/// Both levels stay at 0 when System.Text.Json builds an instance through the parameterless
/// constructor and the JSON lacks the keys.
/// </summary>
public sealed class Thresholds
{
    private double warnThreshold;
    private double alertThreshold;
    [JsonPropertyName("warn")]
    public double WarnThreshold { get => warnThreshold; set => warnThreshold = value; }
    [JsonPropertyName("alert")]
    public double AlertThreshold { get => alertThreshold; set => alertThreshold = value; }
    public Thresholds() { }
    public Thresholds(double warn, double alert) { WarnThreshold = warn; AlertThreshold = alert; }
}

public sealed class FolderSettings
{
    private string path = Resources.StringDecoder.GetString18();
    private string projectId = Resources.StringDecoder.GetString18();
    private string label = Resources.StringDecoder.GetString18();
    /// <summary>
    /// Starts true, so a folder entry deserialized without a "subfolders" key keeps nested folders
    /// in scope.
    /// </summary>
    private bool subfolders = true;
    [JsonPropertyName("path")]
    public string Path { get => path; set => path = value; }
    [JsonPropertyName("project_id")]
    public string ProjectId { get => projectId; set => projectId = value; }
    [JsonPropertyName("label")]
    public string Label { get => label; set => label = value; }
    [JsonPropertyName("subfolders")]
    public bool Subfolders { get => subfolders; set => subfolders = value; }
    [JsonIgnore]
    public bool IsConfigured { get; }
    [JsonIgnore]
    public bool IsValid { get; }
}

public sealed partial class ScanOptions
{
    private System.Nullable<int> maxFiles;
    /// <summary>
    /// A method pair rather than a property, so the cap is neither written to nor read from JSON.
    /// </summary>
    public System.Nullable<int> GetMaxFiles() => maxFiles; public void SetMaxFiles(System.Nullable<int> value) => maxFiles = value;
    [JsonPropertyName("check_pairing")]
    public bool CheckPairing { get => checkPairing; set => checkPairing = value; }
    [JsonPropertyName("inspect_links")]
    public bool InspectLinks { get => inspectLinks; set => inspectLinks = value; }
    public System.Collections.Generic.List<string> GetExcludedNames() => excludedNames; public void SetExcludedNames(System.Collections.Generic.List<string> value) => excludedNames = value;
    private bool checkPairing = true;
    private bool inspectLinks = true;
    /// <summary>
    /// Set to an empty list by the constructor, so the exclusion list is not null until
    /// SetExcludedNames replaces it.
    /// </summary>
    private System.Collections.Generic.List<string> excludedNames;
    /// <summary>The folder scanned when none is configured, and the age thresholds in days.</summary>
    private FolderSettings source;
    private Thresholds thresholds;
    private static FolderSettings CreateDefaultSource() => new FolderSettings();
    /// <summary>
    /// The two flags repeat their field initializers. Source and thresholds get fresh instances for
    /// every options object, so no two options share a default.
    /// </summary>
    public ScanOptions() { source = CreateDefaultSource(); thresholds = new Thresholds(14d, 30d); checkPairing = true; inspectLinks = true; excludedNames = new(); }
}

public sealed partial class FileRecord
{
    private string folder = Resources.StringDecoder.GetString18();
    private string name = Resources.StringDecoder.GetString18();
    private string extension = Resources.StringDecoder.GetString18();
    private string type = Resources.StringDecoder.GetString18();
    /// <summary>
    /// Raw byte count. SizeMb is derived from it at each read.
    /// </summary>
    private long sizeBytes;
    private double warnMb;
    private double alertMb;
    private string deadline = Resources.StringDecoder.GetString18();
    /// <summary>
    /// Kept only through methods, so JSON carries the Deadline string and never this parsed date.
    /// </summary>
    private System.Nullable<System.DateTime> deadlineDate;
    private int days;
    private string modifiedBy = Resources.StringDecoder.GetString18();
    private System.Nullable<int> priority;
    private string coordinator = Resources.StringDecoder.GetString18();
    private string coordinatorEmail = Resources.StringDecoder.GetString18();
    private string note = Resources.StringDecoder.GetString18();
    [JsonPropertyName("folder")]
    public string Folder { get => folder; set => folder = value; }
    [JsonPropertyName("name")]
    public string Name { get => name; set => name = value; }
    [JsonPropertyName("ext")]
    public string Extension { get => extension; set => extension = value; }
    [JsonPropertyName("type")]
    public string Type { get => type; set => type = value; }
    [JsonPropertyName("size_b")]
    public long SizeBytes { get => sizeBytes; set => sizeBytes = value; }
    /// <summary>
    /// Divides by 1,048,576 and rounds to one decimal. For example, 5,767,168 bytes gives 5.5, and
    /// 1,100,000 bytes gives 1.049, which shows as 1.0. The property has no setter, so it is
    /// written out but ignored when reading JSON.
    /// </summary>
    [JsonPropertyName("size_mb")]
    public double SizeMb { get => Math.Round((double)SizeBytes / 1048576d, 1); }
    [JsonPropertyName("warn_mb")]
    public double WarnMb { get => warnMb; set => warnMb = value; }
    [JsonPropertyName("alert_mb")]
    public double AlertMb { get => alertMb; set => alertMb = value; }
    [JsonPropertyName("deadline")]
    public string Deadline { get => deadline; set => deadline = value; }
    public System.Nullable<System.DateTime> GetDeadlineDate() => deadlineDate; public void SetDeadlineDate(System.Nullable<System.DateTime> value) => deadlineDate = value;
    [JsonPropertyName("days")]
    public int Days { get => days; set => days = value; }
    [JsonPropertyName("modified_by")]
    public string ModifiedBy { get => modifiedBy; set => modifiedBy = value; }
    public System.Nullable<int> GetPriority() => priority; public void SetPriority(System.Nullable<int> value) => priority = value;
    [JsonPropertyName("coordinator")]
    public string Coordinator { get => coordinator; set => coordinator = value; }
    [JsonPropertyName("coordinator_email")]
    public string CoordinatorEmail { get => coordinatorEmail; set => coordinatorEmail = value; }
    [JsonPropertyName("note")]
    public string Note { get => note; set => note = value; }
    /// <summary>
    /// Only alert-level severity (2) counts for size or age, so a warning alone does not flag the
    /// record. The third case matches Deadline exactly against the resource string from
    /// GetString475.
    /// </summary>
    [JsonIgnore]
    public bool NeedsAttention { get => GetSizeSeverity() >= 2 || GetAgeSeverity() >= 2 || Deadline == Resources.StringDecoder.GetString475(); }
    /// <summary>
    /// 0 below the warning level, 1 from it, 2 from the alert level; a level of 0 is unset and
    /// never fires. Size goes by the file's own MB levels, age by the default 14 and 30 days.
    /// </summary>
    public int GetSizeSeverity() => Severity(SizeMb, WarnMb, AlertMb);
    public int GetAgeSeverity() => Severity(Days, 14d, 30d);
    /// <summary>
    /// Alert is tested first, so a value past both levels gives 2. With levels of 14 and 30, 20
    /// days gives 1 and 30 days gives 2. With a warn level of 0 and an alert level of 30, 20 days
    /// gives 0.
    /// </summary>
    private static int Severity(double value, double warn, double alert) => alert > 0 && value >= alert ? 2 : warn > 0 && value >= warn ? 1 : 0;
}

/// <summary>
/// Flat record with no logic. Each property round-trips through JSON under the snake_case name in
/// its attribute.
/// </summary>
public sealed class MissingFileRecord
{
    private string folder = Resources.StringDecoder.GetString18();
    private string name = Resources.StringDecoder.GetString18();
    private string extension = Resources.StringDecoder.GetString18();
    private string missing = Resources.StringDecoder.GetString18();
    private string coordinator = Resources.StringDecoder.GetString18();
    private string coordinatorEmail = Resources.StringDecoder.GetString18();
    private string issue = Resources.StringDecoder.GetString18();
    [JsonPropertyName("folder")]
    public string Folder { get => folder; set => folder = value; }
    [JsonPropertyName("name")]
    public string Name { get => name; set => name = value; }
    [JsonPropertyName("ext")]
    public string Extension { get => extension; set => extension = value; }
    [JsonPropertyName("missing")]
    public string Missing { get => missing; set => missing = value; }
    [JsonPropertyName("coordinator")]
    public string Coordinator { get => coordinator; set => coordinator = value; }
    [JsonPropertyName("coordinator_email")]
    public string CoordinatorEmail { get => coordinatorEmail; set => coordinatorEmail = value; }
    [JsonPropertyName("issue")]
    public string Issue { get => issue; set => issue = value; }
}

public sealed partial class ScanSummary
{
    private System.DateTime scanDate;
    /// <summary>
    /// Unlike the two record lists, this stays null until SetFindingList is called.
    /// </summary>
    private System.Collections.Generic.List<string> findingList;
    /// <summary>
    /// Both lists are readonly and created up front, so their getters never return null and callers
    /// fill them in place.
    /// </summary>
    private readonly System.Collections.Generic.List<FileRecord> records = new();
    private readonly System.Collections.Generic.List<MissingFileRecord> missingRecords = new();
    public System.Collections.Generic.List<FileRecord> GetRecords() => records;
    public System.Collections.Generic.List<MissingFileRecord> GetMissingRecords() => missingRecords;
    /// <summary>
    /// Tracks the record list's current count, so it changes as records are added and has no
    /// setter.
    /// </summary>
    [JsonPropertyName("total")]
    public int Total { get => GetRecords().Count; }
    [JsonPropertyName("findings")]
    public int Findings { get; }
    /// <summary>
    /// One missing record is enough to report issues, even when Findings is 0.
    /// </summary>
    [JsonIgnore]
    public bool HasIssues { get => Findings > 0 || GetMissingRecords().Count > 0; }
    /// <summary>
    /// The scan date is a method pair, so it stays out of the JSON output.
    /// </summary>
    public System.DateTime GetScanDate() => scanDate; public void SetScanDate(System.DateTime value) => scanDate = value;
    public System.Collections.Generic.List<string> GetFindingList() => findingList; public void SetFindingList(System.Collections.Generic.List<string> value) => findingList = value;
}
