/*
 * Serializable record types for scan output: kept items, overlap and folder summaries, item
 * assignments, rejected groups, review records and per-name status counts. String properties on
 * the record classes default to what StringDecoder.GetString18() returns, called once per property
 * of each instance. The counts written as "n", "files", "issues" and "total" are computed from
 * other members when read and have no setter, so JSON input cannot set them. Nullable dates and
 * numbers behind Get/Set methods sit in private fields without JSON attributes and stay out of the
 * default output.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

/// <summary>
/// Every field is a string, including KeptCreated, so any date it carries is held as text and not
/// parsed here.
/// </summary>
public sealed class KeptItemRecord
{
    [JsonPropertyName("file")]
    public string File { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("mine")]
    public string Mine { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kept")]
    public string Kept { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kept_review")]
    public string KeptReview { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kept_workflow")]
    public string KeptWorkflow { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kept_by")]
    public string KeptBy { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("kept_created")]
    public string KeptCreated { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("change")]
    public string Change { get; set; } = StringDecoder.GetString18();
}

public sealed partial class OverlapSummary
{
    [JsonPropertyName("notes")]
    public string? Notes { get; set; }

    [JsonPropertyName("overlap")]
    public string? Overlap { get; set; }

    [JsonPropertyName("superseded")]
    public int Superseded { get; set; }

    /// <summary>
    /// Computed on every read and serialized under "files"; the result casts GetWorkflow() to
    /// WorkflowEntry, so that cast must hold whenever the object is written out.
    /// </summary>
    [JsonPropertyName("files")]
    public int FileCount => ((WorkflowEntry)GetWorkflow()).GetFiles().Count;

    /// <summary>
    /// Kept out of the JSON, so readers of the report never see this flag. Two or more is the
    /// threshold: GetOverlapCount() returning 1 gives false and 2 gives true.
    /// </summary>
    [JsonIgnore]
    public bool HasHeavyOverlap => GetOverlapCount() >= 2;

    /// <summary>The workflow the overlap was found in, and how many workflows hold the files.</summary>
    private WorkflowEntry workflow = new WorkflowEntry();
    /// <summary>
    /// Starts at 0, which keeps HasHeavyOverlap false until the field is assigned.
    /// </summary>
    private int overlapCount;
    /// <summary>
    /// Returns the field typed as object; FileCount relies on it being a WorkflowEntry, which the
    /// field initializer provides.
    /// </summary>
    public object GetWorkflow() => workflow;
    public int GetOverlapCount() => overlapCount;
}

public sealed partial class FolderGroup
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Only a getter, so System.Text.Json writes "n" but never reads it back. The count always
    /// reflects GetItems() at the time the object is written.
    /// </summary>
    [JsonPropertyName("n")]
    public int ItemCount => GetItems().Count;

    private List<string> items = [];
    public List<string> GetItems() => items;

    /// <summary>
    /// Getter-only, so it is written to JSON but can only be given a value in a constructor.
    /// </summary>
    [JsonPropertyName("same_folder")]
    public bool SameFolder { get; }

    [JsonPropertyName("folders")]
    public int FolderCount { get; }
}

public sealed class ItemAssignment
{
    [JsonPropertyName("item_id")]
    public string ItemId { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("folder")]
    public string Folder { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("folder_id")]
    public string FolderId { get; set; } = StringDecoder.GetString18();

    /// <summary>
    /// Ordinal and due date are nullable so an assignment can lack either; they live behind methods
    /// and are not part of the serialized record.
    /// </summary>
    private int? ordinal;
    public int? GetOrdinal()
    {
        return ordinal;
    }

    public void SetOrdinal(int? a)
    {
        ordinal = a;
    }

    private DateTime? dueDate;
    public DateTime? GetDueDate()
    {
        return dueDate;
    }

    public void SetDueDate(DateTime? a)
    {
        dueDate = a;
    }

    [JsonPropertyName("by")]
    public string By { get; set; } = StringDecoder.GetString18();
}

public sealed partial class RejectedGroup
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Same pattern as FolderGroup.ItemCount: the "n" value follows GetItems() at write time.
    /// </summary>
    [JsonPropertyName("n")]
    public int ItemCount => GetItems().Count;

    private List<string> items = [];
    public List<string> GetItems() => items;

    [JsonPropertyName("rejected")]
    public int Rejected { get; }
}

public sealed class ReviewRecord
{
    [JsonPropertyName("review")]
    public string Review { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("review_name")]
    public string ReviewName { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("workflow")]
    public string Workflow { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("by")]
    public string By { get; set; } = StringDecoder.GetString18();

    /// <summary>
    /// Null means no review date or number is known; like the assignment fields, these stay out of
    /// the JSON.
    /// </summary>
    private DateTime? reviewDate;
    public DateTime? GetReviewDate()
    {
        return reviewDate;
    }

    public void SetReviewDate(DateTime? a)
    {
        reviewDate = a;
    }

    private int? reviewNumber;
    public int? GetReviewNumber()
    {
        return reviewNumber;
    }

    public void SetReviewNumber(int? a)
    {
        reviewNumber = a;
    }

    [JsonPropertyName("outcome")]
    public string Outcome { get; set; } = StringDecoder.GetString18();

    /// <summary>
    /// A single yes/no per review, serialized as "open", whereas StatusCounts uses the same key for
    /// a count.
    /// </summary>
    private bool open;
    [JsonPropertyName("open")]
    public bool Open
    {
        get
        {
            return open;
        }
        set
        {
            open = value;
        }
    }
}

public sealed class StatusCounts
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = StringDecoder.GetString18();

    [JsonPropertyName("open")]
    public int OpenCount { get; set; }

    [JsonPropertyName("closed")]
    public int ClosedCount { get; set; }

    [JsonPropertyName("void")]
    public int VoidCount { get; set; }

    [JsonPropertyName("duplicate")]
    public int DuplicateCount { get; set; }

    [JsonPropertyName("changed")]
    public int ChangedCount { get; set; }

    [JsonPropertyName("check")]
    public int CheckCount { get; set; }

    [JsonPropertyName("documents")]
    public int DocumentCount { get; set; }

    /// <summary>
    /// Open, closed and documents are left out of the issue sum. Example: Void 1, Duplicate 1,
    /// Changed 0, Check 2 gives 4.
    /// </summary>
    [JsonPropertyName("issues")]
    public int IssueCount => VoidCount + DuplicateCount + ChangedCount + CheckCount;

    /// <summary>
    /// Only open and closed count toward the total: Open 2 and Closed 3 give 5 whatever the issue
    /// or document counters hold.
    /// </summary>
    [JsonPropertyName("total")]
    public int TotalCount => OpenCount + ClosedCount;
}
