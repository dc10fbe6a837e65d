/*
 * JSON shapes for file composition. Attachment names a referenced file and derives its missing
 * flag from Path. FileReport splits a file's size into own and embedded bytes, with link,
 * worksharing and readability fields. An attachment's size and a report's link list are reached
 * through Get/Set methods rather than properties, so System.Text.Json does not write them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Resources;

namespace Reporting;

/// <summary>
/// A referenced file; reported missing when it has no path.
/// </summary>
public sealed class Attachment
{
    private string _path;
    private long? _size;
    private string _name = StringDecoder.GetString18();

    [JsonPropertyName("name")] public string Name { get => _name; set => _name = value; }
    [JsonPropertyName("path")] public string Path { get => _path; set => _path = value; }

    public long? GetSize() => _size;

    public void SetSize(long? value) => _size = value;

    /// <summary>
    /// Only a null Path counts as missing, so an empty string counts as present; _path has no
    /// initializer, so a new Attachment is missing until Path is set.
    /// </summary>
    [JsonPropertyName("missing")] public bool IsMissing => Path == null;
}

/// <summary>
/// Per-file composition: its size split into own and embedded bytes, and its links.
/// </summary>
public sealed class FileReport
{
    private long _sizeBytes;
    private long _embeddedBytes;
    private long _ownBytes;
    private bool _hasLinks;
    private bool _unreadable;
    /// <summary>
    /// Starts null, and GetLinks returns null until SetLinks is called; HasLinks is a separate flag
    /// that nothing here keeps in step with the list.
    /// </summary>
    private List<string> _links;
    private string? _worksharing;
    private string _method;

    [JsonPropertyName("size_b")] public long SizeBytes { get => _sizeBytes; set => _sizeBytes = value; }
    [JsonPropertyName("embedded_b")] public long EmbeddedBytes { get => _embeddedBytes; set => _embeddedBytes = value; }
    [JsonPropertyName("own_b")] public long OwnBytes { get => _ownBytes; set => _ownBytes = value; }
    [JsonPropertyName("has_links")] public bool HasLinks { get => _hasLinks; set => _hasLinks = value; }

    public List<string> GetLinks() => _links;

    public void SetLinks(List<string> value) => _links = value;

    [JsonPropertyName("worksharing")] public string? Worksharing { get => _worksharing; set => _worksharing = value; }
    [JsonPropertyName("method")] public string Method { get => _method; set => _method = value; }
    [JsonPropertyName("unreadable")] public bool Unreadable { get => _unreadable; set => _unreadable = value; }
    [JsonPropertyName("missing_links")] public int MissingLinks { get; }
}
