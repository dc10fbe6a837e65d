namespace Embedded;

/// <summary>
/// A parameter to check, by key, with the value given for it (null or empty when unanswered); the
/// health check's switches are entries of this kind, the check id with its label.
/// </summary>
internal sealed class ParameterEntry(string key, string value)
{
    public string Key => key;

    public string GetValue() => value;

    public bool HasAnswer() => !string.IsNullOrEmpty(value);
}
