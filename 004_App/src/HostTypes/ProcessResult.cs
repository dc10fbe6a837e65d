namespace HostTypes;

/// <summary>The rows of a grid and level export, whether they came from a link, and any error.</summary>
internal sealed class ProcessResult
{
    private readonly List<ExportRow> _rows = new List<ExportRow>();
    private readonly string _name;
    private bool _fromLink;
    private string _error;

    public ProcessResult(string name) => _name = name;

    public string GetName() => _name;

    public ExportRow[] GetRows() => _rows.ToArray();

    public void AddRow(ExportRow row) => _rows.Add(row);

    public void SetFromLink(bool value) => _fromLink = value;

    public string GetError() => _error;

    public void SetError(string value) => _error = value;

    /// <summary>An error, or a row that differs and cannot be brought in line.</summary>
    public bool HasWarnings => _error != null || _rows.Any(r => r.IsBlocked);

    /// <summary>The name shown for a row kind.</summary>
    public static string KindName(RowKind kind, bool plural) => plural ? kind + "s" : kind.ToString();

    /// <summary>The name shown for a record category.</summary>
    public static string CategoryName(RecordCategory category) => category.ToString();
}
