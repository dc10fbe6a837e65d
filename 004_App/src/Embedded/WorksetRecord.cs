namespace Embedded;

/// <summary>A user workset: name, open state, owner and the number of elements on it.</summary>
internal sealed class WorksetRecord
{
    private string _name;
    private bool _isOpen;
    private string _owner;
    private int _elementCount;

    public void SetName(string value) => _name = value;

    public string GetName() => _name;

    public void SetIsOpen(bool value) => _isOpen = value;

    public void SetOwner(string value) => _owner = value;

    public string GetOwner() => _owner;

    public void SetElementCount(int value) => _elementCount = value;

    public int GetElementCount() => _elementCount;
}
