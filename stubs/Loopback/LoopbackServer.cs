// Part of the loopback stand-ins in stubs/ (ChatService, LicenseServer, OrpheusService, TranscriptionService),
// compiled into each: the HTTP listener on 127.0.0.1 they share. Each program gives only its answer to a request.
using System.Net;
using System.Net.Sockets;

internal sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <summary>http://127.0.0.1:port/</summary>
    public string Url { get; }

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one when it is 0; each request gets the
    /// status, content type and body that answer returns for it.</summary>
    public LoopbackServer(int port, Func<HttpListenerContext, (int Status, string Type, byte[] Body)> answer)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        Url = $"http://127.0.0.1:{port}/";
        Task.Run(() => Loop(answer));
    }

    private async Task Loop(Func<HttpListenerContext, (int Status, string Type, byte[] Body)> answer)
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync().ConfigureAwait(false); }
            catch (Exception) { return; }
            var (status, type, bytes) = answer(ctx);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
