namespace Embedded;

/// <summary>The outcome of a level change: counts, result and error.</summary>
internal sealed class CopyReport
{
    private bool _levelFilterIgnored;
    private int _levelCount;
    private int _elementsBefore;
    private int _elementsAfter;
    private CopyResult _result;
    private string _errorMessage;

    public void SetLevelFilterIgnored(bool value) => _levelFilterIgnored = value;

    public void SetLevelCount(int value) => _levelCount = value;

    public void SetElementsBefore(int value) => _elementsBefore = value;

    public void SetElementsAfter(int value) => _elementsAfter = value;

    public CopyResult GetResult() => _result;

    public void SetResult(CopyResult value) => _result = value;

    public void SetErrorMessage(string value) => _errorMessage = value;
}
