// Stand-in for the chat service (a language model), which can't be had: a loopback HTTP server that
// answers a chat request {"model", "messages", "tools"} with {"choices": [{"message": ...}]}, the
// shape the assistant's client reads, computed from the request and nothing else:
// - after tool results, a text naming each tool and holding its result;
// - for a user message that names one of the request's tools, a call of that tool, its arguments
//   taken from the message's "name=value" words that name the tool's parameters;
// - otherwise the last user message repeated.
// A request without an "Authorization: Bearer ..." header gets 401. It checks no key and makes none.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace ChatService;

public sealed class ChatServer : IDisposable
{
    private readonly LoopbackServer _server;
    private int _calls;

    /// <summary>The address to point the client at (see the README).</summary>
    public string Url => _server.Url;

    /// <summary>Listens on 127.0.0.1 at the port given, or at a free one when it is 0.</summary>
    public ChatServer(int port = 0) => _server = new LoopbackServer(port, Handle);

    private (int, string, byte[]) Handle(HttpListenerContext ctx)
    {
        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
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
                var request = JsonNode.Parse(body).AsObject();
                answer = new JsonObject
                {
                    ["model"] = (string)request["model"],
                    ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["message"] = Answer(request) })
                };
            }
            catch (Exception ex)
            {
                status = 400;
                answer = new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } };
            }
        }
        Console.WriteLine($"{status} {ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} <- {body}");
        Console.WriteLine($"    -> {answer.ToJsonString()}");
        return (status, "application/json", Encoding.UTF8.GetBytes(answer.ToJsonString()));
    }

    private JsonObject Answer(JsonObject request)
    {
        var messages = request["messages"].AsArray();
        var last = messages[messages.Count - 1];
        if ((string)last["role"] == "tool")
        {
            // Each trailing tool result, named by the call it answers.
            var results = new List<string>();
            for (int i = messages.Count - 1; i >= 0 && (string)messages[i]["role"] == "tool"; i--)
            {
                string id = (string)messages[i]["tool_call_id"];
                string name = messages.Where(m => m["tool_calls"] is JsonArray).SelectMany(m => m["tool_calls"].AsArray())
                    .Where(c => (string)c["id"] == id).Select(c => (string)c["function"]["name"]).LastOrDefault() ?? id;
                results.Insert(0, $"{name} returned {(string)messages[i]["content"]}");
            }
            return new JsonObject { ["role"] = "assistant", ["content"] = string.Join("\n", results) };
        }

        string text = (string)messages.Last(m => (string)m["role"] == "user")["content"];
        var tool = (request["tools"] as JsonArray ?? new JsonArray()).Select(t => t["function"])
            .FirstOrDefault(f => text.IndexOf((string)f["name"], StringComparison.OrdinalIgnoreCase) >= 0);
        if (tool == null)
        {
            return new JsonObject { ["role"] = "assistant", ["content"] = $"You said: {text}" };
        }

        var properties = tool["parameters"]?["properties"] as JsonObject ?? new JsonObject();
        var arguments = new JsonObject();
        foreach (string word in text.Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = word.IndexOf('=');
            if (eq <= 0 || !properties.ContainsKey(word.Substring(0, eq))) continue;
            string name = word.Substring(0, eq), value = word.Substring(eq + 1);
            arguments[name] = (string)properties[name]["type"] switch
            {
                "number" => JsonValue.Create(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)),
                "boolean" => JsonValue.Create(bool.Parse(value)),
                "array" => new JsonArray(value.Split(',').Select(v => (JsonNode)JsonValue.Create(long.Parse(v))).ToArray()),
                _ => JsonValue.Create(value),
            };
        }
        return new JsonObject
        {
            ["role"] = "assistant",
            ["content"] = null,
            ["tool_calls"] = new JsonArray(new JsonObject
            {
                ["id"] = $"call_{Interlocked.Increment(ref _calls)}",
                ["type"] = "function",
                ["function"] = new JsonObject { ["name"] = (string)tool["name"], ["arguments"] = arguments.ToJsonString() }
            })
        };
    }

    public void Dispose() => _server.Dispose();

    /// <summary>Usage: ChatService.exe [port]. Prints its address and answers until Enter or end of input.</summary>
    public static void Main(string[] args)
    {
        using var server = new ChatServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine(server.Url);
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
    }
}
