/*
 * Serves an embedded web page and a small JSON API to a local browser over an HttpListener, and
 * accepts a request only if it carries the per-run token, which is compared in constant time.
 * Helpers resolve a Documents-based data folder, read embedded resources, map file suffixes to
 * content types and write JSON or error replies, both with status 200. The native save dialog runs
 * on its own STA thread. Its owner is a visible window found by exact caption, or else a hidden
 * owner form. Plain DTO classes carry settings and results, and a static helper finds a browser
 * and starts it with its own profile folder.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using SpreadsheetModel;

namespace KpiReviewHost
{

using System;
using System.Collections.Generic;

/// <summary>
/// Minimal HTTP server serving an embedded web UI and a small JSON API to a local browser.
/// </summary>
public sealed partial class LocalReviewServer
{
    /// <summary>
    /// The server owns this listener; Stop both stops and closes it, so the instance cannot be
    /// restarted afterwards.
    /// </summary>
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// The token is checked on every request in IsAuthorized and is also written into the served
    /// index page by GetIndexPage.
    /// </summary>
    readonly string token;
    readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    /// <summary>
    /// IsBusy reports true for any count above zero; Volatile.Read makes a change made on another
    /// thread visible to the reading thread.
    /// </summary>
    int busyCount;
    /// <summary>
    /// GetReportPath derives the report's file name from this value.
    /// </summary>
    string lastFile = StringTable.GetString0();
    string lastReport = StringTable.GetString0();
    public DateTime? LastRequestTime { get; private set; }

    public bool IsBusy => Volatile.Read(ref busyCount) > 0;

    /// <summary>Creates a server that requires the per-run token to accept any request.</summary>
    public LocalReviewServer(string token) => this.token = token;

    /// <summary>Stops the listener and cancels any pending operation so the host can exit cleanly.</summary>
    public void Stop()
    {
        // Cancellation is signalled before the listener is torn down, so work that watches the
        // token sees the cancellation even if stopping the listener throws.
        cancellation.Cancel();
        try { listener.Stop(); listener.Close(); } catch { /* already stopped */ }
    }

    /// <summary>Finds a free TCP port on the loopback interface. Small race window is acceptable for localhost use.</summary>
    static int FindFreePort()
    {
        // Binding to port 0 lets the OS pick any free port; the port is read after Start and the
        // probe is released before returning.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// The name is built from lastFile without its extension, falling back to a table string when
    /// that is empty, plus a fixed suffix; for example "C:\in\q3.xlsx" gives "q3" followed by the
    /// suffix. CreateDirectory does nothing if the folder already exists.
    /// </summary>
    string GetReportPath()
    {
        var baseName = Path.GetFileNameWithoutExtension(lastFile);
        if (baseName.Length == 0) { baseName = StringTable.GetString6(); }
        var fileName = baseName + StringTable.GetString7();
        var directory = GetDataDirectory();
        Directory.CreateDirectory(directory);
        return Path.Combine(directory, fileName);
    }

    /// <summary>Resolves the Documents-based folder the tool writes into.</summary>
    public static string GetDataDirectory() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), StringTable.GetString8(), StringTable.GetString9());

    /// <summary>
    /// An empty or nonexistent path is ignored silently; shell execution lets Windows pick the
    /// application associated with the file type.
    /// </summary>
    static void OpenFile(string path)
    {
        if (path.Length == 0 || !File.Exists(path)) { return; }
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); } catch { /* nothing to open */ }
    }

    /// <summary>
    /// The path is placed between two table strings to form a single argument string, and the
    /// process is started directly without the shell.
    /// </summary>
    static void ShowInExplorer(string path)
    {
        if (path.Length == 0 || !File.Exists(path)) { return; }
        try { Process.Start(new ProcessStartInfo(StringTable.GetString10(), StringTable.GetString11() + path + StringTable.GetString12()) { UseShellExecute = false }); } catch { /* Explorer unavailable */ }
    }

    /// <summary>
    /// Only the last path component is kept, and every invalid file-name character becomes an
    /// underscore, so "report?.xlsx" becomes "report_.xlsx". A path ending in a separator yields an
    /// empty name, which is replaced by a fallback name.
    /// </summary>
    static string SanitizeFileName(string path)
    {
        var fileName = Path.GetFileName(path);
        foreach (var invalid in Path.GetInvalidFileNameChars()) { fileName = fileName.Replace(invalid, '_'); }
        if (fileName.Length == 0) { fileName = StringTable.GetString13(); }
        return fileName;
    }

    /// <summary>True when the request carries the correct per-run token, as a query string or header.</summary>
    bool IsAuthorized(HttpListenerContext context)
    {
        // Either source is enough; a request passes if the query value or the header value
        // matches.
        var fromQuery = context.Request.QueryString[StringTable.GetString14()];
        var fromHeader = context.Request.Headers[StringTable.GetString15()];
        return TokensEqual(fromQuery, token) || TokensEqual(fromHeader, token);
    }

    /// <summary>
    /// A null or different-length candidate fails at once. Otherwise every character pair is XORed
    /// into difference, so the loop always runs the full length. For "ab" against "ac", 'b'^'c' is
    /// 1, so the result is false.
    /// </summary>
    static bool TokensEqual(string? candidate, string expected)
    {
        if (candidate == null || candidate.Length != expected.Length) { return false; }
        var difference = 0;
        for (var index = 0; index < candidate.Length; index++) { difference |= candidate[index] ^ expected[index]; }
        return difference == 0;
    }

    /// <summary>
    /// If the page resource is missing, fixed fallback bytes are returned. Otherwise each
    /// occurrence of a placeholder string is replaced with the token before the page is re-encoded
    /// as UTF-8.
    /// </summary>
    byte[] GetIndexPage()
    {
        var page = ReadResource(StringTable.GetString17());
        if (page == null) { return Encoding.UTF8.GetBytes(StringTable.GetString18()); }
        var html = Encoding.UTF8.GetString(page).Replace(StringTable.GetString19(), token);
        return Encoding.UTF8.GetBytes(html);
    }

    /// <summary>
    /// Leading slashes are trimmed and paths that are empty or contain a rejected substring return
    /// null. Slashes become dots to match manifest resource naming, so "/css/site.css" is looked up
    /// as "css.site.css" under two prefixes, in order.
    /// </summary>
    static byte[]? ReadResource(string path)
    {
        var relative = path.TrimStart('/');
        if (relative.Length == 0 || relative.Contains(StringTable.GetString20(), StringComparison.Ordinal)) { return null; }
        var resourceName = relative.Replace('/', '.');
        var assembly = Assembly.GetExecutingAssembly();
        using (var stream = assembly.GetManifestResourceStream(StringTable.GetString21() + resourceName) ?? assembly.GetManifestResourceStream(StringTable.GetString22() + resourceName))
        {
            if (stream == null) { return null; }
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }

    /// <summary>Reads the embedded logo and returns it as base64, or an empty string on failure.</summary>
    public static string GetLogoBase64()
    {
        try
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable.GetString23());
            // A missing resource returns the same value as the exception path below.
            if (stream == null) { return StringTable.GetString0(); }
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return Convert.ToBase64String(buffer.ToArray());
        }
        catch { return StringTable.GetString0(); }
    }

    /// <summary>
    /// Suffixes are tested in order and the first case-insensitive match wins; a path matching none
    /// gets the final default type.
    /// </summary>
    static string GetContentType(string path)
    {
        if (path.EndsWith(StringTable.GetString24(), StringComparison.OrdinalIgnoreCase)) { return StringTable.GetString32(); }
        if (path.EndsWith(StringTable.GetString25(), StringComparison.OrdinalIgnoreCase)) { return StringTable.GetString31(); }
        if (path.EndsWith(StringTable.GetString26(), StringComparison.OrdinalIgnoreCase)) { return StringTable.GetString30(); }
        if (path.EndsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase)) { return StringTable.GetString29(); }
        return StringTable.GetString28();
    }

    /// <summary>
    /// Serialization uses the declared type T rather than the runtime type, and the status is
    /// always 200.
    /// </summary>
    static Task WriteJson<T>(HttpListenerContext context, T value)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(value, typeof(T));
        return WriteResponse(context, 200, StringTable.GetString33(), body);
    }

    /// <summary>
    /// Failures are also sent with status 200, so the client has to read the "ok" flag in the body
    /// to tell success from error.
    /// </summary>
    static Task WriteError(HttpListenerContext context, Exception exception)
    {
        var response = new ErrorResponse { Ok = false, Error = exception.Message };
        var body = JsonSerializer.SerializeToUtf8Bytes(response, typeof(ErrorResponse));
        return WriteResponse(context, 200, StringTable.GetString33(), body);
    }

    /// <summary>
    /// The whole body is read as UTF-8, and an empty body is replaced by a fixed JSON text before
    /// parsing. Clone is needed because the JsonDocument is disposed when the method returns, and
    /// an uncloned RootElement would no longer be usable.
    /// </summary>
    static async Task<JsonElement> ReadJsonBody(HttpListenerContext context)
    {
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        using var document = JsonDocument.Parse(text.Length > 0 ? text : StringTable.GetString36());
        return document.RootElement.Clone();
    }
}

/// <summary>Shows a native, parented Windows save dialog from the headless host.</summary>
internal static class NativeWindowDialog
{
    [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc callback, nint lParam);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(nint hWnd, StringBuilder text, int maxCount);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(nint hWnd);
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint hWnd, out WindowRect rect);

    /// <summary>Shows a save dialog parented to the review window, falling back to a hidden
    /// owner form if that window cannot be located.</summary>
    public static string ShowSaveDialog(string suggestedPath)
    {
        // The bound Show method of a host holding the suggested path is passed in, and RunDialog
        // decides which owner window it receives.
        return RunDialog(show: new SaveDialogHost { suggestedPath = suggestedPath }.Show);
    }

    /// <summary>Runs the dialog STA and blocking, so the host can join and collect the result.</summary>
    static string RunDialog(Func<IWin32Window, string> show)
    {
        // The window lookup runs on the calling thread before the dialog thread starts. A result
        // of null means the user cancelled or the dialog threw an exception.
        var handle = FindWindowByTitle(StringTable.GetString16());
        string result = null!;
        var thread = new Thread(delegate()
        {
            if (handle != nint.Zero)
            {
                try { result = show(new WindowHandleWrapper(handle)); } catch { result = null!; }
                return;
            }
            // A borderless, fully transparent 1×1 topmost form that is not shown in the taskbar
            // serves as the owner, so the dialog has a foreground parent. It is closed in the
            // finally block.
            using var owner = new Form { StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, Opacity = 0, Size = new Size(1, 1), TopMost = true };
            try
            {
                owner.Show();
                owner.Activate();
                result = show(owner);
            }
            catch { result = null!; }
            finally { try { owner.Close(); } catch { } }
        });
        // WinForms common dialogs require an STA thread. Join blocks the caller until the dialog
        // closes, and IsBackground keeps this thread from holding the process open.
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        thread.Join();
        return result;
    }

    /// <summary>Finds a visible top-level window of reasonable size by enumerating top-level
    /// windows and matching its exact caption.</summary>
    static nint FindWindowByTitle(string title)
    {
        // The callback writes the first match into the captured found variable and returns false
        // to stop enumeration. Returning true skips the window and continues.
        var found = nint.Zero;
        EnumWindows(new EnumWindowsProc((nint handle, nint param) =>
        {
            if (!IsWindowVisible(handle)) { return true; }
            var caption = new StringBuilder(300);
            if (GetWindowText(handle, caption, caption.Capacity) == 0) { return true; }
            if (!string.Equals(caption.ToString().Trim(), title, StringComparison.Ordinal)) { return true; }
            if (!GetWindowRect(handle, out var rect)) { return true; }
            // A matching window smaller than 200 pixels in either dimension is skipped; a 150×600
            // window, for example, is passed over.
            if (rect.right - rect.left < 200 || rect.bottom - rect.top < 200) { return true; }
            found = handle;
            return false;
        }), nint.Zero);
        return found;
    }

    private delegate bool EnumWindowsProc(nint hWnd, nint lParam);
    /// <summary>
    /// The fields follow the Win32 RECT order of left, top, right and bottom, and GetWindowRect
    /// fills them by position, so their order must not change.
    /// </summary>
    private struct WindowRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// This wrapper lets a raw window handle found by enumeration act as the dialog's owner.
    /// </summary>
    private sealed class WindowHandleWrapper : IWin32Window
    {
        readonly nint handle;
        public WindowHandleWrapper(nint handle) => this.handle = handle;
        public nint Handle => handle;
    }

    private sealed class SaveDialogHost
    {
        public string? suggestedPath;

        public string Show(IWin32Window owner)
        {
            using var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = StringTable.GetString127(),
                Filter = StringTable.GetString128(),
                DefaultExt = StringTable.GetString129(),
                AddExtension = true,
                FileName = Path.GetFileName(suggestedPath),
                OverwritePrompt = true,
                RestoreDirectory = true
            };
            // InitialDirectory is set only when the suggested path's folder exists. Otherwise the
            // dialog chooses its own starting folder.
            var directory = Path.GetDirectoryName(suggestedPath);
            if (directory != null && Directory.Exists(directory)) { dialog.InitialDirectory = directory; }
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null!;
        }
    }
}

/// <summary>Settings exchanged with the web UI.</summary>
public sealed class AppSettings
{
    /// <summary>
    /// This private field is not serialized by System.Text.Json by default, so the options travel
    /// only through GetOptions and SetOptions.
    /// </summary>
    ExportMetadata options;

    [JsonPropertyName("app")]
    public string App { get; set; } = StringTable.GetString0();

    [JsonPropertyName("licence")]
    public string Licence { get; set; } = StringTable.GetString0();

    [JsonPropertyName("reportsDir")]
    public string ReportsDir { get; set; } = StringTable.GetString0();

    [JsonPropertyName("lastFile")]
    public string LastFile { get; set; } = StringTable.GetString0();

    public ExportMetadata GetOptions() => options;

    public void SetOptions(ExportMetadata value) => options = value;

    [JsonPropertyName("lastReport")]
    public string LastReport { get; set; } = StringTable.GetString0();
}

/// <summary>Result of exporting a workbook.</summary>
public sealed class WorkbookExportResult
{
    /// <summary>
    /// The metadata is kept out of the JSON reply and can only be reached through its get and set
    /// methods.
    /// </summary>
    ExportMetadata metadata;

    [JsonPropertyName("ok")]
    public bool Ok { get; set; } = true;

    [JsonPropertyName("file")]
    public string File { get; set; } = StringTable.GetString0();

    [JsonPropertyName("sheet")]
    public string Sheet { get; set; } = StringTable.GetString0();

    public ExportMetadata GetMetadata() => metadata;

    public void SetMetadata(ExportMetadata value) => metadata = value;
}

/// <summary>Result of saving a file to a user-chosen location.</summary>
public sealed class SaveResult
{
    [JsonPropertyName("ok")]
    public bool Ok { get; set; } = true;

    [JsonPropertyName("path")]
    public string Path { get; set; } = StringTable.GetString0();

    [JsonPropertyName("bytes")]
    public long Bytes { get; set; }

    [JsonPropertyName("cancelled")]
    public bool Cancelled { get; set; }
}

/// <summary>Result of a validation, with its messages.</summary>
public sealed class ValidationResult
{
    /// <summary>
    /// Only "ok" is serialized. The messages list is reachable only through GetMessages and
    /// SetMessages.
    /// </summary>
    List<string> messages = new List<string>();

    [JsonPropertyName("ok")]
    public bool Ok { get; set; } = true;

    public List<string> GetMessages() => messages;

    public void SetMessages(List<string> value) => messages = value;
}

/// <summary>Error reply sent to the web UI.</summary>
public sealed class ErrorResponse
{
    /// <summary>
    /// Unlike the other reply types, Ok is not initialised here, so it starts as false.
    /// </summary>
    [JsonPropertyName("ok")]
    public bool Ok { get; set; }

    [JsonPropertyName("error")]
    public string Error { get; set; } = StringTable.GetString0();
}

/// <summary>Plain success reply sent to the web UI.</summary>
public sealed class OkResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; set; } = true;
}
}

namespace KpiReviewHost
{

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

/// <summary>
/// Constants and helpers for launching the review UI in a browser window.
/// </summary>
internal static partial class AppConstants
{
    public const string AppSlug = "forma-kpi-review";

    public const string AppTitle = "AlsaLia Review";

    static string converterPath = StringTable.GetString0();

    public static string ConverterPath
    {
        get => converterPath;
        private set => converterPath = value;
    }

    /// <summary>URL-safe base64 without padding, so it needs no escaping anywhere in transit.</summary>
    static string ToBase64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// When no browser executable is found, the URL is opened through the shell and null is
    /// returned either way. Otherwise a dedicated profile folder under LocalApplicationData is
    /// created. The arguments go through ArgumentList so each one is quoted separately, and null is
    /// returned if the start fails.
    /// </summary>
    static Process? LaunchBrowser(string url)
    {
        var browser = FindBrowser();
        if (browser == null)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { /* no browser available */ }
            return null;
        }

        var profileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString98(), StringTable.GetString99(), StringTable.GetString100());
        Directory.CreateDirectory(profileDirectory);
        try
        {
            return Process.Start(new ProcessStartInfo(browser)
            {
                ArgumentList = { StringTable.GetString101() + url, StringTable.GetString102() + profileDirectory, StringTable.GetString103(), StringTable.GetString104(), StringTable.GetString105() },
                UseShellExecute = false
            });
        }
        catch { return null; }
    }

    /// <summary>
    /// The same relative path is checked under the 32-bit Program Files folder first and then under
    /// Program Files. The first existing file wins, and null means neither exists.
    /// </summary>
    static string? FindBrowser()
    {
        var candidates = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringTable.GetString106(), StringTable.GetString107(), StringTable.GetString108(), StringTable.GetString109()),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.GetString106(), StringTable.GetString107(), StringTable.GetString108(), StringTable.GetString109())
        };
        foreach (var candidate in candidates) { if (File.Exists(candidate)) { return candidate; } }
        return null;
    }
}

}
