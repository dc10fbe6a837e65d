namespace Embedded;

/// <summary>A level as the level dialogs list it: id, name and elevation (feet).</summary>
internal sealed class LevelInfo
{
    private readonly long _id;
    private readonly string _name;
    private readonly double _elevation;

    public LevelInfo(long id, string name, double elevation)
    {
        _id = id;
        _name = name;
        _elevation = elevation;
    }

    public long Id() => _id;

    public string Name() => _name;

    public double Elevation() => _elevation;

    /// <summary>The elevation as the dialog shows it: metres (the host keeps feet).</summary>
    public double DisplayElevation() => _elevation * 0.3048;
}
