/*
 * Defines JSON-mapped settings and clash summary records, an exception type, a runner that allows
 * one background job at a time, and a browser launcher. JobRunner keeps one JobState under a
 * single lock. StartJob swaps in a fresh state and runs the work on the thread pool. The progress
 * callback and Complete both check the job id before they write to that state. ToolLauncher's Open
 * uses the path from FindBrowser, or falls back to the shell's default handler when no browser is
 * found.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using Text;

namespace App.Async;

public sealed class AppSettings
{
    [JsonPropertyName("app")]
    public string Application {get;set;}

    [JsonPropertyName("licence")]
    public string Licence {get;set;}

    [JsonPropertyName("client_id")]
    public string ClientId {get;set;}

    [JsonPropertyName("has_secret")]
    public bool HasSecret {get;set;}

    [JsonPropertyName("region")]
    public string Region {get;set;}

    [JsonPropertyName("redirect_uri")]
    public string RedirectUri {get;set;}

    [JsonPropertyName("configured")]
    public bool Configured {get;set;}

    [JsonPropertyName("signed_in")]
    public bool SignedIn {get;set;}

    [JsonPropertyName("shared_sign_in")]
    public bool SharedSignIn {get;set;}

    [JsonPropertyName("hub_id")]
    public string HubId {get;set;}

    [JsonPropertyName("project_id")]
    public string ProjectId {get;set;}

    [JsonPropertyName("project_name")]
    public string ProjectName {get;set;}

    [JsonPropertyName("reports_dir")]
    public string ReportsDir {get;set;}
}

public sealed class ClashSummary
{
    /// <summary>
    /// Tags sit in a private field behind methods rather than a property, so System.Text.Json
    /// leaves them out of serialization.
    /// </summary>
    private List<string> _tags=new();

    [JsonPropertyName("clashes")]
    public int Clashes {get;set;}

    [JsonPropertyName("duplicates")]
    public int Duplicates {get;set;}

    [JsonPropertyName("unjudged")]
    public int Unjudged {get;set;}

    [JsonPropertyName("candidates")]
    public int Candidates {get;set;}

    [JsonPropertyName("elements")]
    public int Elements {get;set;}

    [JsonPropertyName("models")]
    public int Models {get;set;}

    [JsonPropertyName("engine")]
    public string Engine {get;set;}=StringTable.GetString7();

    [JsonPropertyName("report")]
    public string Report {get;set;}=StringTable.GetString7();

    [JsonPropertyName("csv")]
    public string Csv {get;set;}=StringTable.GetString7();

    public List<string> GetTags()
    {
        return _tags;
    }

    public void SetTags(List<string> tags)
    {
        // Stores the caller's list itself, so later changes to that list show through GetTags.
        _tags=tags;
    }
}

public sealed class CloudClashException:Exception
{
    public CloudClashException(string message):base(message)
    {
    }
}

public sealed class JobRunner
{
    private readonly object _sync=new();
    private int _nextId;
    private JobState _state=new();

    public bool IsRunning
    {
        get
        {
            lock(_sync)
            {
                return _state.Running;
            }
        }
    }

    /// <summary>
    /// Throws if a job is already running. Otherwise it returns the new id at once, before the work
    /// finishes.
    /// </summary>
    public string StartJob(Func<Action<double,string>,Task<object>> work)
    {
        string jobId;
        lock(_sync)
        {
            if(_state.Running)
            {
                throw new InvalidOperationException(StringTable.GetString22());
            }

            // Each id is a fixed prefix plus a counter, so the first job gets suffix 1, the next
            // gets 2, and no id is reused.
            jobId=StringTable.GetString23()+(++_nextId);
            // Replacing the whole state drops the previous job's result, error and message.
            // Progress starts at 0.02, not zero.
            _state=new JobState
            {
                Id=jobId,
                Running=true,
                Progress=0.02
            };
        }

        _=Task.Run(async()=>
        {
            void ReportProgress(double value,string message)
            {
                lock(_sync)
                {
                    // Ignores calls from a replaced or finished job, so late progress cannot
                    // overwrite a completed state.
                    if(_state.Id!=jobId||!_state.Running)
                    {
                        return;
                    }

                    // Out-of-range values are clamped: 1.4 is stored as 1, and -0.3 as 0.
                    _state.Progress=Math.Clamp(value,0,1);
                    _state.Message=message;
                }
            }

            try
            {
                object result=await work(ReportProgress);
                Complete(jobId,result,"");
            }
            catch(Exception exception)
            {
                // A failure records the exception message with a null result. Success records an
                // empty error string.
                Complete(jobId,null,exception.Message);
            }
        });

        return jobId;
    }

    private void Complete(string id,object? result,string error)
    {
        lock(_sync)
        {
            // Only the current job may complete. A mismatched id leaves the state untouched.
            if(_state.Id!=id)
            {
                return;
            }

            _state.Running=false;
            _state.Error=error;
            _state.Result=result;
        }
    }
}

internal static class ToolLauncher
{
    public const string ProductId="cloud-clash";
    public const string ProductName="VORTEX Cloud Clash";

    public static string ExecutablePath {get;private set;}=StringTable.GetString7();

    private static string Base64Url(byte[] bytes)
    {
        // Converts to the URL-safe Base64 alphabet by trimming padding and turning '+' and '/'
        // into '-' and '_', so "ab+/cd==" becomes "ab-_cd".
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+','-').Replace('/','_');
    }

    private static Process? Open(string url)
    {
        string? browser=FindBrowser();
        // With no browser found, the URL goes to the shell's default handler. Any failure there is
        // swallowed, and no process is returned either way.
        if(browser==null)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute=true
                });
            }
            catch
            {
            }

            return null;
        }

        string profileDirectory=Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            StringTable.GetString74(),
            StringTable.GetString75(),
            StringTable.GetString76());
        // The profile directory must exist before launch. CreateDirectory does nothing if it is
        // already there.
        Directory.CreateDirectory(profileDirectory);

        try
        {
            return Process.Start(new ProcessStartInfo(browser)
            {
                ArgumentList=
                {
                    StringTable.GetString77()+url,
                    StringTable.GetString78()+profileDirectory,
                    StringTable.GetString79(),
                    StringTable.GetString80(),
                    StringTable.GetString81()
                },
                UseShellExecute=false
            });
        }
        catch
        {
            return null;
        }
    }

    private static string? FindBrowser()
    {
        string[] candidates=
        {
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                StringTable.GetString82(),
                StringTable.GetString83(),
                StringTable.GetString84(),
                StringTable.GetString85()),
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                StringTable.GetString82(),
                StringTable.GetString83(),
                StringTable.GetString84(),
                StringTable.GetString85())
        };

        // The first existing candidate wins, so the ProgramFilesX86 path is tried before
        // ProgramFiles.
        foreach(string candidate in candidates)
        {
            if(File.Exists(candidate))
            {
                return candidate;
            }
        }

        return null;
    }
}
