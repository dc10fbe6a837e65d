/*
 * Holds sheet-level totals for JSON output, plus a reviewer list and two helpers derived from the
 * totals. The string properties and the reviewer list have no initializer, so they stay null until
 * set.
 */
using System.Text.Json.Serialization;

namespace Reporting2;

public sealed class SheetReport
{
    /// <summary>
    /// System.Text.Json leaves this private field out of the JSON. SetReviewers stores the caller's
    /// list reference itself, not a copy.
    /// </summary>
    private List<string> _reviewers;

    [JsonPropertyName("source")]
    public string Source { get; set; }
    [JsonPropertyName("sheet")]
    public string Sheet { get; set; }
    [JsonPropertyName("generated")]
    public string Generated { get; set; }
    [JsonPropertyName("fileRows")]
    public int FileRows { get; set; }
    [JsonPropertyName("totalDrawings")]
    public int TotalDrawings { get; set; }
    [JsonPropertyName("totalReviews")]
    public int TotalReviews { get; set; }
    [JsonPropertyName("approved")]
    public int Approved { get; set; }
    [JsonPropertyName("rejected")]
    public int Rejected { get; set; }
    [JsonPropertyName("revise")]
    public int Revise { get; set; }
    [JsonPropertyName("open")]
    public int Open { get; set; }
    [JsonPropertyName("void")]
    public int Voided { get; set; }
    [JsonPropertyName("other")]
    public int Other { get; set; }
    [JsonPropertyName("resubmitted")]
    public int Resubmitted { get; set; }
    [JsonPropertyName("completedReviews")]
    public int CompletedReviews { get; set; }
    [JsonPropertyName("teamMedianHours")]
    public double TeamMedianHours { get; set; }
    [JsonPropertyName("reviewsNoApprover")]
    public int ReviewsNoApprover { get; set; }

    public List<string> GetReviewers() => _reviewers;
    public void SetReviewers(List<string> value) => _reviewers = value;

    /// <summary>
    /// Returns part as a percentage of TotalDrawings, or 0.0 when TotalDrawings is 0 so it never
    /// divides by zero. For example, part 30 of 120 drawings gives 100.0 * 30 / 120 = 25.0, and the
    /// 100.0 literal keeps the fraction.
    /// </summary>
    public double PercentOfDrawings(int part) => TotalDrawings != 0 ? 100.0 * part / TotalDrawings : 0.0;

    /// <summary>
    /// Recomputed from Rejected and Revise on each read, and left out of the JSON by JsonIgnore.
    /// </summary>
    [JsonIgnore]
    public int RejectedAndRevised => Rejected + Revise;
}
