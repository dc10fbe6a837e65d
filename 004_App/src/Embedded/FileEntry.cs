namespace Embedded;

/// <summary>An entry of the link dialog's lists: title, kind, note and element id.</summary>
internal sealed class FileEntry
{
    private readonly string _title;
    private readonly string _kind;
    private readonly string _note;
    private readonly long _elementId;

    public FileEntry(string title, string kind, string note, long elementId)
    {
        _title = title;
        _kind = kind;
        _note = note;
        _elementId = elementId;
    }

    public string Title() => _title;

    public string Kind() => _kind;

    public string Note() => _note;

    public long ElementId() => _elementId;
}
