/*
 * Holds one health check entry: its key and description are fixed once the object is built, while
 * its source and on/off flag can be changed later.
 */
namespace App.Speech;

internal sealed class HealthRecord
{
    private readonly string _key;
    private bool _isEnabled;
    private readonly string _description;

    public Embedded.HealthSource Source { get; set; }

    public required string Key
    {
        get => _key;
        init => _key = value;
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => _isEnabled = value;
    }

    public required string Description
    {
        get => _description;
        init => _description = value;
    }
}
