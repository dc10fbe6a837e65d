/*
 * Lets local HTTP clients run Revit tools on the Revit main thread. A loopback listener accepts
 * authenticated POSTs on background tasks and puts each call in a shared concurrent queue. The
 * queue is drained on the main thread, either by the ExternalEvent handler or by the Idling hook,
 * and each call's TaskCompletionSource is resolved there. Initialize must run first:
 * EnqueueRequest needs the ExternalEvent, and Initialize also starts the listener and writes the
 * port file. Reset stops the listener, deletes the port file and fails every call still queued,
 * and Detach also unhooks Idling.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using App.Strings;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace App.Speech;

/// <summary>
/// Queues external requests and runs them on the Revit main thread via ExternalEvent.
/// </summary>
internal static class ExternalRequestBridge
{
    public const int Port = 48884;
    /// <summary>
    /// 120000 ms is two minutes. After that the HTTP caller gets 504, but the call stays queued and
    /// can still run later.
    /// </summary>
    private const int RequestTimeoutMilliseconds = 120000;
    private static HttpListener? _listener;
    private static ExternalEvent? _external;
    private static UIApplication? _hookedApp;
    private static readonly ConcurrentQueue<PendingRequest> _queue = new();
    /// <summary>
    /// Replaced by a fresh random token each time the listener starts. A request must present the
    /// token that is current when it arrives.
    /// </summary>
    private static string _connectionToken = StringTable.GetString113();

    private sealed class PendingRequest
    {
        public string CommandName = null!;
        public JsonObject Parameters = null!;
        /// <summary>
        /// Resolved on the main thread by DrainQueue, or faulted by Reset. HandleRequest awaits its
        /// Task.
        /// </summary>
        public readonly TaskCompletionSource<JsonNode?> Completion = new();
    }

    /// <summary>
    /// Revit calls Execute on its main thread after EnqueueRequest raises the event, and model
    /// access is allowed there.
    /// </summary>
    private sealed class RequestHandler : IExternalEventHandler
    {
        public string GetName() => StringTable.GetString341();

        public void Execute(UIApplication app) => DrainQueue(app);
    }

    public static bool IsListenerActive() => _listener?.IsListening ?? false;
    public static string GetPortFilePath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AlriLin",
        "mcp.json");

    public static string GetReadyFilePath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AlriLin",
        "browser.json");

    public static bool ReadyFileExists()
    {
        return File.Exists(GetReadyFilePath());
    }

    public static void Initialize(UIApplication app)
    {
        // Created once and kept through Detach and Reset, so later calls keep raising the same
        // event.
        _external ??= ExternalEvent.Create(new RequestHandler());
        // Prevents Idling from being subscribed twice when Initialize is called repeatedly.
        if (_hookedApp is null)
        {
            _hookedApp = app;
            app.Idling += App_Idling;
        }
        // After Reset clears the listener, the next Initialize starts a new one with a new token
        // and a new port file.
        if (_listener is null)
        {
            StartListener();
        }
    }

    /// <summary>
    /// Listens on loopback only, on Port or, while another process holds it, on the next free port
    /// after it. The port file tells local clients the port and this session's token.
    /// </summary>
    private static void StartListener()
    {
        _connectionToken = Guid.NewGuid().ToString("N");
        // Tries 20 ports, Port through Port + 19. If the first two are taken, it binds Port + 2.
        // If all of them fail, there is no listener and no port file, and IsListenerActive returns
        // false.
        for (int port = Port; port < Port + 20; port++)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is System.Net.Sockets.SocketException)
            {
                // Closes the failed listener before the next port is tried.
                listener.Close();
                continue;
            }
            _listener = listener;
            Directory.CreateDirectory(Path.GetDirectoryName(GetPortFilePath()));
            // Written only after Start succeeds, so the file names a port that is actually
            // listening.
            File.WriteAllText(GetPortFilePath(), new JsonObject { ["port"] = port, ["token"] = _connectionToken }.ToJsonString());
            _ = Task.Run(() => AcceptRequests(listener));
            return;
        }
    }

    private static async Task AcceptRequests(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // GetContextAsync throws once Stop or Close runs, and that ends the loop.
                context = await listener.GetContextAsync();
            }
            catch
            {
                // Reset stopped the listener.
                return;
            }
            // Each request gets its own task, so a slow tool call does not hold up accepting
            // further requests.
            _ = Task.Run(() => HandleRequest(context));
        }
    }

    /// <summary>
    /// One tool call: a POST of {"name": tool, "arguments": {...}} with the header
    /// "Authorization: Bearer token". The answer is {"result": ...}, or {"error": message} with 401
    /// for a missing or wrong token, 404 for an unknown tool, 504 when the host did not run it in
    /// time and 500 when it failed.
    /// </summary>
    private static async Task HandleRequest(HttpListenerContext context)
    {
        int status;
        JsonObject answer;
        try
        {
            // Exact string comparison. A missing header is null and never matches.
            if (context.Request.Headers["Authorization"] != "Bearer " + _connectionToken)
            {
                (status, answer) = (401, new JsonObject { ["error"] = "Missing or wrong token." });
            }
            else
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }
                // An empty, malformed, JSON null or non-object body throws here and is answered
                // with 500.
                var request = JsonNode.Parse(body).AsObject();
                var tool = (string)request["name"];
                // Any nonzero status from GetToolStatusCode counts as unknown, and so does a
                // missing name.
                if (tool is null || RevitHelpers.GetToolStatusCode(tool) != 0)
                {
                    (status, answer) = (404, new JsonObject { ["error"] = "Unknown tool: " + tool });
                }
                else
                {
                    // Missing or non-object arguments become an empty object.
                    var arguments = request["arguments"] as JsonObject ?? new JsonObject();
                    var call = EnqueueRequest(tool, arguments);
                    if (await Task.WhenAny(call, Task.Delay(RequestTimeoutMilliseconds)) != call)
                    {
                        (status, answer) = (504, new JsonObject { ["error"] = "The host did not run the tool in time." });
                    }
                    else
                    {
                        (status, answer) = (200, new JsonObject { ["result"] = await call });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            (status, answer) = (500, new JsonObject { ["error"] = ex.Message });
        }
        // Runs for every outcome, because each branch above, including the catch, sets both status
        // and answer.
        try
        {
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch
        {
            // The client went away.
        }
    }

    /// <summary>Enqueue a tool call and await its completion on the Revit main thread.</summary>
    public static Task<JsonNode?> EnqueueRequest(string tool, JsonObject args)
    {
        // Before Initialize there is no event to wake the main thread, so calls are refused.
        if (_external is null) throw new InvalidOperationException("Bridge not hooked to a UIApplication.");
        var call = new PendingRequest { CommandName = tool, Parameters = args };
        _queue.Enqueue(call);
        // Raise only requests a run, so the returned task completes later. Several raises before
        // one run are fine, because a single drain empties the whole queue.
        _external.Raise();
        return call.Completion.Task;
    }

    public static void Detach()
    {
        Reset();
        try
        {
            if (_hookedApp is not null)
            {
                // Unsubscribing can throw once the application is unusable. The error is ignored
                // so that _hookedApp is still cleared.
                _hookedApp.Idling -= App_Idling;
            }
        }
        catch { }
        _hookedApp = null;
    }

    private static void App_Idling(object? sender, IdlingEventArgs e)
    {
        // Returns at once when nothing is pending, which keeps this frequent handler cheap.
        if (_queue.IsEmpty) return;
        if (sender is UIApplication app)
        {
            DrainQueue(app);
        }

        if (!_queue.IsEmpty)
        {
            // Calls that arrived during the drain make Revit raise Idling again promptly instead
            // of after its usual idle delay.
            e.SetRaiseWithoutDelay();
        }
    }

    public static void Reset()
    {
        try { _listener?.Stop(); _listener?.Close(); } catch { }
        _listener = null;
        try { File.Delete(GetPortFilePath()); } catch { }
        while (_queue.TryDequeue(out var pending))
        {
            // Waiting HTTP handlers receive this exception through the catch in HandleRequest and
            // answer 500 with its message.
            pending.Completion.TrySetException(new OperationCanceledException("AlriLin session restarted."));
        }
    }

    private static void DrainQueue(UIApplication uiApp)
    {
        while (_queue.TryDequeue(out var c))
        {
            // Skips a call whose task has already finished, for example one faulted by Reset while
            // this loop runs.
            if (c.Completion.Task.IsCompleted) continue;
            try
            {
                // Runs the tool synchronously on the main thread, and its return value becomes the
                // "result" field of the answer.
                c.Completion.TrySetResult(RevitHelpers.ExecuteTool(uiApp, c.CommandName, c.Parameters));
            }
            catch (Exception ex)
            {
                // A tool failure faults the task, and HandleRequest turns that into a 500 answer.
                c.Completion.TrySetException(ex);
            }
        }
    }

}
