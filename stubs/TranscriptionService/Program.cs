// Stand-in for the speech-to-text service, which can't be had: a loopback HTTP server that takes the
// transcription request the assistant's client sends (a multipart form with the recording as "file",
// a WAV file, and the "model") and answers {"text": ...} computed from the recording alone: how long
// it is, at what rate, and with which model it was "heard". A request without an
// "Authorization: Bearer ..." header gets 401, one without a WAV file 400. It checks no key.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TranscriptionService;

public sealed class TranscriptionServer : IDisposable
{
    private readonly LoopbackServer _server;

    /// <summary>The address to point the client at (see the README).</summary>
    public string Url => _server.Url;

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one when it is 0.</summary>
    public TranscriptionServer(int port = 0) => _server = new LoopbackServer(port, Handle);

    private static (int, string, byte[]) Handle(HttpListenerContext ctx)
    {
        var body = new MemoryStream();
        ctx.Request.InputStream.CopyTo(body);
        int status = 200;
        JsonObject answer;
        if (!(ctx.Request.Headers["Authorization"] ?? "").StartsWith("Bearer "))
        {
            status = 401;
            answer = new JsonObject { ["error"] = new JsonObject { ["message"] = "No key came with the request." } };
        }
        else
        {
            try
            {
                var parts = Parts(body.ToArray(), ctx.Request.ContentType ?? "");
                answer = new JsonObject { ["text"] = Heard(parts["file"], parts.TryGetValue("model", out var model) ? Encoding.UTF8.GetString(model) : "no model") };
            }
            catch (Exception ex)
            {
                status = 400;
                answer = new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } };
            }
        }
        Console.WriteLine($"{status} {ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} <- {body.Length} bytes");
        Console.WriteLine($"    -> {answer.ToJsonString()}");
        return (status, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString()));
    }

    /// <summary>The form's fields by name; Latin-1 keeps one character per byte, so the file's bytes come back whole.</summary>
    private static Dictionary<string, byte[]> Parts(byte[] body, string contentType)
    {
        var boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)");
        if (!boundary.Success) throw new InvalidDataException("The request is not a multipart form.");
        var latin1 = Encoding.GetEncoding(28591);
        var parts = new Dictionary<string, byte[]>();
        foreach (string part in latin1.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
        {
            int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var name = head < 0 ? Match.Empty : Regex.Match(part.Substring(0, head), "(?:^|[;\\s])name=\"?([^\";\\r\\n]+)");
            if (!name.Success) continue;
            string value = part.Substring(head + 4);
            parts[name.Groups[1].Value] = latin1.GetBytes(value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value);
        }
        return parts;
    }

    /// <summary>What the recording holds, read from its WAV header: its length, rate and channels.</summary>
    private static string Heard(byte[] wav, string model)
    {
        if (wav.Length < 44 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            throw new InvalidDataException("The file is not a WAV recording.");
        int channels = BitConverter.ToInt16(wav, 22), rate = BitConverter.ToInt32(wav, 24), bytesPerSecond = BitConverter.ToInt32(wav, 28);
        double seconds = (double)(wav.Length - 44) / bytesPerSecond;
        return $"I heard {seconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} seconds of audio ({rate} Hz, {channels} channel) with {model}.";
    }

    public void Dispose() => _server.Dispose();

    /// <summary>Usage: TranscriptionService.exe [port]. Prints its address and answers until Enter or end of input.</summary>
    public static void Main(string[] args)
    {
        using var server = new TranscriptionServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine(server.Url);
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
    }
}
