// Stand-in for the Orpheus speech service, which can't be had: a loopback HTTP server that takes the
// speech request the assistant's client sends ({"model", "input", "voice", "response_format"}) and
// answers with audio computed from it: a WAV file (24 kHz, 16-bit mono), a tone 70 ms long per
// character of the input, its pitch taken from the voice's name. A request without an
// "Authorization: Bearer ..." header gets 401; one without input, or asking for another format than
// WAV, gets 400. It checks no key.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace OrpheusService;

public sealed class OrpheusServer : IDisposable
{
    private readonly LoopbackServer _server;

    /// <summary>The address to point the client at (see the README).</summary>
    public string Url => _server.Url;

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one when it is 0.</summary>
    public OrpheusServer(int port = 0) => _server = new LoopbackServer(port, Handle);

    private static (int, string, byte[]) Handle(HttpListenerContext ctx)
    {
        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        int status = 200;
        string type = "audio/wav";
        byte[] bytes;
        try
        {
            if (!(ctx.Request.Headers["Authorization"] ?? "").StartsWith("Bearer "))
            {
                status = 401;
                throw new UnauthorizedAccessException("No key came with the request.");
            }
            var request = JsonNode.Parse(body).AsObject();
            string input = (string)request["input"], voice = (string)request["voice"] ?? "", format = (string)request["response_format"] ?? "wav";
            if (string.IsNullOrWhiteSpace(input) || format != "wav")
            {
                status = 400;
                throw new InvalidDataException(string.IsNullOrWhiteSpace(input) ? "No input to speak." : "Only wav is made here, not " + format + ".");
            }
            bytes = ToneWave.Tone(input.Length * 0.07, 150 + voice.Sum(c => c) % 150);
        }
        catch (Exception ex)
        {
            if (status == 200) status = 400;
            type = "application/json";
            bytes = Encoding.UTF8.GetBytes(new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } }.ToJsonString());
        }
        Console.WriteLine($"{status} {ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} <- {body}");
        Console.WriteLine($"    -> {type}, {bytes.Length} bytes");
        return (status, type, bytes);
    }

    public void Dispose() => _server.Dispose();

    /// <summary>Usage: OrpheusService.exe [port]. Prints its address and answers until Enter or end of input.</summary>
    public static void Main(string[] args)
    {
        using var server = new OrpheusServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine(server.Url);
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
    }
}
