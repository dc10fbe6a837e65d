namespace Embedded;

/// <summary>One link type of a project: name, id, path, status, attachment and any read error.</summary>
internal sealed class LinkInfo
{
    public string Name { get; set; }

    public long ElementId { get; set; }

    public string Path { get; set; }

    public string Status { get; set; }

    public string Attachment { get; set; }

    public string Error { get; set; }
}
