namespace Embedded;

/// <summary>One element's row in a level change report.</summary>
internal sealed class ElementResult
{
    private long _elementId;
    private string _category, _typeName, _name, _sourceLevel, _targetLevel, _status, _notes, _size, _description;

    public void SetElementId(long value) => _elementId = value;

    public void SetCategory(string value) => _category = value;

    public void SetTypeName(string value) => _typeName = value;

    public void SetName(string value) => _name = value;

    public void SetSourceLevel(string value) => _sourceLevel = value;

    public void SetTargetLevel(string value) => _targetLevel = value;

    public void SetStatus(string value) => _status = value;

    public void SetNotes(string value) => _notes = value;

    public void SetSize(string value) => _size = value;

    public void SetDescription(string value) => _description = value;
}
