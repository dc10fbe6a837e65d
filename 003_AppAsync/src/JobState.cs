namespace App.Async;

/// <summary>
/// The state of the runner's current job, replaced as a whole when a new job starts.
/// </summary>
public sealed class JobState
{
    public string Id {get;set;}
    public bool Running {get;set;}
    public double Progress {get;set;}
    public string Message {get;set;}
    public string Error {get;set;}
    public object Result {get;set;}
}
