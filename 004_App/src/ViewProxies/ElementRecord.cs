namespace ViewProxies;

/// <summary>An element's family and type names.</summary>
internal sealed class ElementRecord
{
    private string _familyName;
    private string _typeName;

    public void SetFamilyName(string value) => _familyName = value;

    public void SetTypeName(string value) => _typeName = value;
}
