/*
 * Holds one element's row of a level change report in private fields behind get and set methods
 * that store and return values unchanged.
 */
namespace Embedded;

/// <summary>One element's row in a level change report.</summary>
internal sealed class ElementResult
{
    /// <summary>
    /// Zero until SetElementId runs; every string field below stays null until its setter runs.
    /// </summary>
    private long _elementId;
    private string _category, _familyName, _name, _sourceLevel, _targetLevel, _status, _notes, _size, _description;

    public void SetElementId(long value) => _elementId = value;

    public long GetElementId() => _elementId;

    public void SetCategory(string value) => _category = value;

    public string GetCategory() => _category;

    public void SetFamilyName(string value) => _familyName = value;

    public void SetName(string value) => _name = value;

    public string GetName() => _name;

    public void SetSourceLevel(string value) => _sourceLevel = value;

    public string GetSourceLevel() => _sourceLevel;

    public void SetTargetLevel(string value) => _targetLevel = value;

    public string GetTargetLevel() => _targetLevel;

    public void SetStatus(string value) => _status = value;

    public string GetStatus() => _status;

    public void SetNotes(string value) => _notes = value;

    public string GetNotes() => _notes;

    public void SetSize(string value) => _size = value;

    public string GetSize() => _size;

    public void SetDescription(string value) => _description = value;

    public string GetDescription() => _description;
}
