/*
 * Carries a coordination contact as three JSON-mapped strings plus a computed flag that
 * serialization skips.
 */
using System.Text.Json.Serialization;

namespace Reporting;

/// <summary>Coordination contact of the project.</summary>
public sealed class Contact
{
    private string model = Resources.StringDecoder.GetString18();
    private string name = Resources.StringDecoder.GetString18();
    private string email = Resources.StringDecoder.GetString18();
    [JsonPropertyName("model")]
    public string Model { get => model; set => model = value; }
    [JsonPropertyName("name")]
    public string Name { get => name; set => name = value; }
    [JsonPropertyName("email")]
    public string Email { get => email; set => email = value; }
    /// <summary>
    /// True when the trimmed name or email has any characters, so whitespace-only values count as
    /// absent; the model is never checked.
    /// </summary>
    [JsonIgnore]
    public bool HasContact { get => Name.Trim().Length > 0 || Email.Trim().Length > 0; }
}
