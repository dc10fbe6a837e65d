namespace Embedded;

/// <summary>One project-information row: a field label and its shown value.</summary>
internal sealed class ProjectInfoRecord
{
    private string _label;
    private string _value;

    public void SetLabel(string value) => _label = value;

    public string GetLabel() => _label;

    public void SetValue(string value) => _value = value;

    public string GetValue() => _value;
}
