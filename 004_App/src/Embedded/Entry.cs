namespace Embedded;

/// <summary>One line of the level change summary: a source→target level pair and how many elements took it.</summary>
internal sealed class Entry
{
    private readonly string _key;
    private readonly int _count;

    public Entry(string key, int count)
    {
        _key = key;
        _count = count;
    }

    public string Key() => _key;

    public int Count() => _count;
}
