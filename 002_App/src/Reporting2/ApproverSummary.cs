/*
 * Holds one approver's review tallies and rates as a JSON record. Every property is a plain
 * settable value, and nothing here computes or checks ApprovalRate, ResubmitRate or AvgRounds
 * against the counts. They agree only if the code that fills them keeps them in step.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class ApproverSummary
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("total")]
    public int Total { get; set; }
    [JsonPropertyName("approved")]
    public int Approved { get; set; }
    [JsonPropertyName("rejected")]
    public int Rejected { get; set; }
    [JsonPropertyName("revise")]
    public int Revise { get; set; }
    [JsonPropertyName("open")]
    public int Open { get; set; }
    /// <summary>
    /// The C# name Voided is written under the JSON key "void", so JSON readers must look for
    /// "void", not "voided".
    /// </summary>
    [JsonPropertyName("void")]
    public int Voided { get; set; }
    [JsonPropertyName("other")]
    public int Other { get; set; }
    [JsonPropertyName("resubmitted")]
    public int Resubmitted { get; set; }
    [JsonPropertyName("resubmittedThenApproved")]
    public int ResubmittedThenApproved { get; set; }
    [JsonPropertyName("totalRounds")]
    public int TotalRounds { get; set; }
    [JsonPropertyName("approvalRate")]
    public double ApprovalRate { get; set; }
    [JsonPropertyName("resubmitRate")]
    public double ResubmitRate { get; set; }
    [JsonPropertyName("avgRounds")]
    public double AvgRounds { get; set; }
}
