// Stand-in for the licence service, which can't be had: a loopback HTTP server that refuses every
// request with an HTTP error status and a JSON body {"error":..., "message":...} in the shape the
// client's ApiResponse reads. It never accepts anything and makes no key or token.
using System.Net;
using System.Text;

namespace LicenseServer;

public sealed class RefusingServer : IDisposable
{
    private readonly LoopbackServer _server;

    /// <summary>Base URL to put in the client's environment variable (see the README). The client's paths are
    /// placeholder names without a leading "/", so the base URL carries a path.</summary>
    public string BaseUrl => _server.Url + "api";

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one when it is 0.</summary>
    public RefusingServer(int port = 0) => _server = new LoopbackServer(port, Refuse);

    private static (int, string, byte[]) Refuse(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string body;
        using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        // 401 when no session token came with the request, 403 when one did: either way, refused.
        bool hasToken = (req.Headers["Authorization"] ?? "").StartsWith("Bearer ");
        int status = hasToken ? 403 : 401;
        string json = "{\"error\":\"" + (hasToken ? "session_refused" : "not_authorized") + "\",\"message\":\""
            + Escape($"{req.HttpMethod} {req.Url.AbsolutePath} refused by the licence service stand-in ({body.Length} bytes received)") + "\"}";
        Console.WriteLine($"{status} {req.HttpMethod} {req.Url.AbsolutePath} {body}");
        return (status, "application/json", Encoding.UTF8.GetBytes(json));
    }

    private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");

    public void Dispose() => _server.Dispose();

    /// <summary>Usage: LicenseServer.exe [port]. Prints the base URL and refuses until Enter or end of input.</summary>
    public static void Main(string[] args)
    {
        using var server = new RefusingServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine(server.BaseUrl);
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
    }
}
