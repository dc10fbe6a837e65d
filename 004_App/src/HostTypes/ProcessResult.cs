namespace HostTypes;

/// <summary>The rows of a grid and level export, whether they came from a link, and any error.</summary>
internal sealed class ProcessResult
{
    private ExportRow[] _rows = new ExportRow[0];
    private bool _fromLink;
    private string _error;

    public ExportRow[] GetRows() => _rows;

    public void SetFromLink(bool value) => _fromLink = value;

    public void SetError(string value) => _error = value;

    /// <summary>The name shown for a row kind.</summary>
    public static string KindName(RowKind kind, bool plural) => plural ? kind + "s" : kind.ToString();

    /// <summary>The name shown for a record category.</summary>
    public static string CategoryName(RecordCategory category) => category.ToString();
}
