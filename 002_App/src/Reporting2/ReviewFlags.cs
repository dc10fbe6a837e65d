/*
 * Plain data holders for a review report. ReviewFlags carries three serialized switches and a tag
 * list, and ProjectSummary carries project identity, a workflow count and item counters. Only
 * public properties with JsonPropertyName reach JSON, so the lists and dates kept behind Get/Set
 * methods stay out of default System.Text.Json output. Derived flags such as RequiresAttention,
 * AllClosed and HasPending are computed on each read and marked JsonIgnore.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class ReviewFlags
{
    private bool closedCompete;
    [JsonPropertyName("closed_compete")]
    public bool ClosedCompete
    {
        get
        {
            return closedCompete;
        }
        set
        {
            closedCompete = value;
        }
    }

    private bool deep;
    [JsonPropertyName("deep")]
    public bool Deep
    {
        get
        {
            return deep;
        }
        set
        {
            deep = value;
        }
    }

    private bool resubmissions;
    [JsonPropertyName("resubmissions")]
    public bool Resubmissions
    {
        get
        {
            return resubmissions;
        }
        set
        {
            resubmissions = value;
        }
    }

    /// <summary>
    /// Deep plays no part here: with only Deep set the result is false, while either ClosedCompete
    /// or Resubmissions alone gives true.
    /// </summary>
    [JsonIgnore]
    public bool RequiresAttention => ClosedCompete || Resubmissions;

    /// <summary>
    /// SetTags stores the caller's list reference itself, so later changes made through that list
    /// or through GetTags() show up in this object.
    /// </summary>
    private List<string> tags;
    public List<string> GetTags()
    {
        return tags;
    }

    public void SetTags(List<string> a)
    {
        tags = a;
    }

    public ReviewFlags()
    {
        // Every new instance starts with six tags taken from StringDecoder, one call per entry.
        tags = [StringDecoder.nah(), StringDecoder.nai(), StringDecoder.naj(), StringDecoder.nak(), StringDecoder.nal(), StringDecoder.nam()];
    }
}

public sealed partial class ProjectSummary
{
    private DateTime createdDate;
    public DateTime GetCreatedDate()
    {
        return createdDate;
    }

    public void SetCreatedDate(DateTime a)
    {
        createdDate = a;
    }

    [JsonPropertyName("project")]
    public string Project { get; set; } = null!;

    [JsonPropertyName("project_id")]
    public string ProjectId { get; set; } = null!;

    [JsonPropertyName("scope")]
    public string Scope { get; set; } = null!;

    /// <summary>
    /// Serialized under "workflows" as a number; it is set independently and not derived from
    /// GetWorkflows().
    /// </summary>
    private int workflowCount;
    [JsonPropertyName("workflows")]
    public int WorkflowCount
    {
        get
        {
            return workflowCount;
        }
        set
        {
            workflowCount = value;
        }
    }

    /// <summary>
    /// Null until SetWorkflows is called, so GetWorkflows() can return null despite the
    /// non-nullable type.
    /// </summary>
    private List<string> workflows = null!;
    public List<string> GetWorkflows()
    {
        return workflows;
    }

    public void SetWorkflows(List<string> a)
    {
        workflows = a;
    }

    /// <summary>
    /// Computed from GetItems() when the object is written, and never read back.
    /// </summary>
    [JsonPropertyName("total")]
    public int TotalCount => GetItems().Count;

    /// <summary>All items of the project, and those still waiting on a review.</summary>
    private List<string> items = [];
    private List<string> pendingItems = [];
    public List<string> GetItems() => items;
    public List<string> GetPendingItems() => pendingItems;

    [JsonPropertyName("void")]
    public int VoidCount { get; }

    [JsonPropertyName("duplicate")]
    public int DuplicateCount { get; }

    [JsonPropertyName("changed")]
    public int ChangedCount { get; }

    [JsonPropertyName("check")]
    public int CheckCount { get; }

    [JsonPropertyName("active")]
    public int ActiveCount { get; }

    [JsonPropertyName("closed")]
    public int ClosedCount { get; }

    /// <summary>
    /// An empty project is never all closed: with TotalCount 0 the result is false, and with 3
    /// items it is true only when ClosedCount is also 3.
    /// </summary>
    [JsonIgnore]
    public bool AllClosed => TotalCount > 0 && ClosedCount == TotalCount;

    [JsonIgnore]
    public int PendingCount { get; }

    /// <summary>
    /// True when either PendingCount or GetPendingItems() holds anything, so pending can show even when
    /// PendingCount is zero.
    /// </summary>
    [JsonIgnore]
    public bool HasPending => PendingCount > 0 || GetPendingItems().Count > 0;
}
