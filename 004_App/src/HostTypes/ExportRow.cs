namespace HostTypes;

/// <summary>A grid (end points, mm) or a level (elevation, mm, and hosted element count) of an export.</summary>
internal sealed class ExportRow
{
    private RowKind _kind;
    private string _name;
    private long _id;
    private bool _pinned;
    private bool _isArc;
    private double _startX, _startY, _endX, _endY, _elevation;
    private int _hostedCount;

    public void SetKind(RowKind value) => _kind = value;

    public void SetName(string value) => _name = value;

    public void SetId(long value) => _id = value;

    public void SetPinned(bool value) => _pinned = value;

    public void SetIsArc(bool value) => _isArc = value;

    public void SetStartX(double value) => _startX = value;

    public void SetStartY(double value) => _startY = value;

    public void SetEndX(double value) => _endX = value;

    public void SetEndY(double value) => _endY = value;

    public void SetElevation(double value) => _elevation = value;

    public void SetHostedCount(int value) => _hostedCount = value;
}
