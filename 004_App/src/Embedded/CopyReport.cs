namespace Embedded;

/// <summary>The outcome of a level change: counts, result, error, and one row per element.</summary>
internal sealed class CopyReport
{
    private bool _levelFilterIgnored;
    private int _levelCount;
    private int _elementsBefore;
    private int _elementsAfter;
    private CopyResult _result;
    private string _errorMessage;
    private readonly List<ElementResult> _rows = new List<ElementResult>();
    private List<long> _displacedIds = new List<long>();

    public void SetLevelFilterIgnored(bool value) => _levelFilterIgnored = value;

    public void SetLevelCount(int value) => _levelCount = value;

    public void SetElementsBefore(int value) => _elementsBefore = value;

    public void SetElementsAfter(int value) => _elementsAfter = value;

    public CopyResult GetResult() => _result;

    public void SetResult(CopyResult value) => _result = value;

    public void SetErrorMessage(string value) => _errorMessage = value;

    public string GetErrorMessage() => _errorMessage;

    public void AddRow(ElementResult row) => _rows.Add(row);

    public IReadOnlyList<ElementResult> GetRows() => _rows;

    /// <summary>The elements that moved when their level changed, which rolled the change back.</summary>
    public void SetDisplacedIds(List<long> value) => _displacedIds = value;

    public IReadOnlyList<long> GetDisplacedIds() => _displacedIds;
}
