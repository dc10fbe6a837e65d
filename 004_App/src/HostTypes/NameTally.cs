namespace HostTypes;

/// <summary>A count of one nested family and the names of the families it is nested in.</summary>
internal sealed class NameTally
{
    private int _count;
    private readonly List<string> _hostNames = new List<string>();

    public int GetCount() => _count;

    public void SetCount(int value) => _count = value;

    public List<string> GetHostNames() => _hostNames;
}
