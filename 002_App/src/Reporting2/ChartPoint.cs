/*
 * One labelled integer value with a colour string, written to JSON under the keys label, value and
 * colour.
 */
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

public sealed class ChartPoint
{
    [JsonPropertyName("label")]
    public string Label { get; set; } = StringDecoder.GetString18();
    [JsonPropertyName("value")]
    public int Value { get; set; }
    [JsonPropertyName("colour")]
    public string Colour { get; set; } = StringDecoder.GetString18();
}
