namespace RevitSchema;

/// <summary>A parameter as the model lists it: its name, the group it is shown under, and its label.</summary>
internal sealed class SchemaParameter
{
    private string _name, _groupName, _label;

    public string GetName() => _name;

    public string GetGroupName() => _groupName;

    public string GetLabel() => _label;

    public void SetName(string value) => _name = value;

    public void SetGroupName(string value) => _groupName = value;

    public void SetLabel(string value) => _label = value;
}
