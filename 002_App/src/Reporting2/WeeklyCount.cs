/*
 * One week's label and integer count, written to JSON as week and count.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class WeeklyCount
{
    [JsonPropertyName("week")]
    public string Week { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("count")]
    public int Count { get; set; }
}
