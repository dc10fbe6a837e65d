/*
 * JSON shape holding one optional text value, serialized under "at".
 */
using System.Text.Json.Serialization;

namespace Reporting2;

public sealed class RunStamp
{
    [JsonPropertyName("at")]
    public string? At { get; set; }
}
