namespace HostTypes;

/// <summary>
/// A grid (end points, mm), a level (elevation, mm, and hosted element count) or an element hosted
/// on a level of a grid and level export. A compared row also holds the linked element it was
/// matched with and the shift (mm) that brings the host element in line with it.
/// </summary>
internal sealed class ExportRow : IElementRecord
{
    private RowKind _kind;
    private string _name;
    private long _id;
    private bool _pinned;
    private bool _isArc;
    private double _startX, _startY, _endX, _endY, _elevation;
    private int _hostedCount;
    private bool _linked, _blocked, _done;
    private long _linkId;
    private double _shiftX, _shiftY, _shiftZ;
    private string _detail = string.Empty;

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

    /// <summary>The row stands for an element of the link that the host lacks.</summary>
    public void SetLinked(bool value) => _linked = value;

    /// <summary>The linked element this host row was matched with (0: none).</summary>
    public void SetLinkId(long value) => _linkId = value;

    /// <summary>The row differs but no move brings it in line (an arc, or grids that are not parallel).</summary>
    public void SetBlocked(bool value) => _blocked = value;

    /// <summary>The sync brought the row in line.</summary>
    public void SetDone(bool value) => _done = value;

    public void SetShift(double x, double y, double z) => (_shiftX, _shiftY, _shiftZ) = (x, y, z);

    public void SetDetail(string value) => _detail = value;

    public bool IsArc => _isArc;
    public double StartX => _startX;
    public double StartY => _startY;
    public double EndX => _endX;
    public double EndY => _endY;
    public double Elevation => _elevation;
    public long LinkId => _linkId;
    public bool IsBlocked => _blocked;
    public bool IsDone => _done;
    public double ShiftX => _shiftX;
    public double ShiftY => _shiftY;
    public double ShiftZ => _shiftZ;

    public RowKind Kind => _kind;

    /// <summary>Elements hosted on a level are listed with the levels.</summary>
    public RecordCategory Category => _kind == RowKind.Grid ? RecordCategory.Grid : RecordCategory.Level;

    public long Id => _id;

    public string Name => _name ?? string.Empty;

    public string TypeName => ProcessResult.KindName(_kind, false);

    public string Detail => _detail;

    public bool IsLinked => _linked;

    public bool IsPinned => _pinned;

    /// <summary>A level's hosted elements; for an element row, 1 when it has an offset that can keep it in place.</summary>
    public int Count => _hostedCount;
}
