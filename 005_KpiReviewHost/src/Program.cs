using System.Security.Cryptography;

namespace KpiReviewHost
{

internal static partial class AppConstants
{
    /// <summary>
    /// Starts the review server on a free loopback port with a per-run token, prints the page URL,
    /// opens it in a browser window and stops the server when that window closes or on Ctrl+C.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var server = new LocalReviewServer(ToBase64Url(RandomNumberGenerator.GetBytes(32)));
        var url = server.Start();
        Console.WriteLine(url);
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        var browser = LaunchBrowser(url);
        if (browser != null) { browser.EnableRaisingEvents = true; browser.Exited += (_, _) => stop.Set(); }
        stop.Wait();
        server.Stop();
    }
}

}
