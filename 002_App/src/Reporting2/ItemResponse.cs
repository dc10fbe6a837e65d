using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Resources;

namespace Reporting2;

/// <summary>
/// Every string field starts from the shared empty default, so fields missing from the JSON keep
/// that value instead of becoming null.
/// </summary>
public sealed class ItemResponse
{
    [JsonPropertyName("item")] public string Item { get => item; set => item = value; }
    private string item = StringDecoder.GetString18();
    [JsonPropertyName("name")] public string Name { get => name; set => name = value; }
    private string name = StringDecoder.GetString18();
    [JsonPropertyName("folder")] public string Folder { get => folder; set => folder = value; }
    private string folder = StringDecoder.GetString18();
    [JsonPropertyName("ok")] public bool Ok { get => ok; set => ok = value; }
    private bool ok;
    [JsonPropertyName("status")] public int Status { get => status; set => status = value; }
    private int status;
    [JsonPropertyName("error")] public string Error { get => error; set => error = value; }
    private string error = StringDecoder.GetString18();
}
