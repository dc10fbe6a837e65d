using System;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using AlriLin.Speech;

namespace App.Speech;

/// <summary>
/// The chat client: the typed message goes with the conversation to the chat service; where the
/// answer asks for tools, they run in the host and their results go back until the service answers
/// in text. Every message is kept in the history.
/// </summary>
internal sealed partial class AssistantForm
{
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>The service's address: the environment variable's value where it is set, else the built-in one.</summary>
    private static string ChatServiceUrl()
    {
        string url = Environment.GetEnvironmentVariable(StringTable.ChatServiceUrlVariable());
        return string.IsNullOrEmpty(url) ? StringTable.ChatServiceUrl() : url;
    }

    /// <summary>Sends the box's text; the answer to a spoken message is spoken too, in the chosen voice.</summary>
    private void SendMessage(bool spoken = false)
    {
        string text = _inputBox.Text.Trim();
        // Nothing is sent for an empty box or while an answer is awaited.
        if (text.Length == 0 || _isBusy)
        {
            return;
        }
        // Without a key the service is not asked: the message says so and the settings open.
        if (!_keyStore.HasKey())
        {
            SetStatus(StringTable.MissingKeyMessage(), ThemeColors.DisabledColor);
            OpenSettings();
            return;
        }

        _inputBox.Clear();
        var message = new JsonObject { ["role"] = "user", ["content"] = text };
        ShowMessage(message);
        Remember(message);
        _isBusy = true;
        _sendButton.Enabled = false;
        // Hands-free does not listen while the answer is awaited.
        _capture?.Mute();
        _cts = new CancellationTokenSource();
        SetStatus(StringTable.ThinkingStatus());
        string key = _keyStore.Get();
        CancellationToken token = _cts.Token;
        string voice = spoken ? ((VoiceInfo)_voiceCombo.SelectedItem).Id : null;
        Task.Run(() => Converse(key, token, voice));
    }

    /// <summary>Adds the message to the conversation sent to the service and to the saved history.</summary>
    private void Remember(JsonObject message)
    {
        _conversation["messages"].AsArray().Add(message);
        _history.Add(message.DeepClone());
    }

    /// <summary>
    /// Runs on a worker thread. Each tool call runs in the host through the request bridge (the
    /// host's API is only used on its own thread); a tool's failure goes back to the service as its
    /// result.
    /// </summary>
    private async Task Converse(string key, CancellationToken token, string voice)
    {
        try
        {
            while (true)
            {
                JsonObject answer = await RequestAnswer(key, token);
                Remember(answer);
                if (answer["tool_calls"] is not JsonArray calls || calls.Count == 0)
                {
                    BeginInvoke((Action)delegate { ShowMessage(answer); });
                    if (voice != null && !string.IsNullOrWhiteSpace((string)answer["content"]))
                    {
                        await Speak((string)answer["content"], voice);
                    }
                    PostReply(StringTable.ReadyStatus());
                    return;
                }
                foreach (JsonNode call in calls)
                {
                    string name = (string)call["function"]["name"];
                    PostToolStatus(StringTable.ToolRunningPrefix() + name);
                    string result;
                    try
                    {
                        var arguments = JsonNode.Parse((string)call["function"]["arguments"] ?? "{}") as JsonObject;
                        result = (await ExternalRequestBridge.EnqueueRequest(name, arguments ?? new JsonObject()))?.ToJsonString() ?? "null";
                    }
                    catch (Exception ex)
                    {
                        result = new JsonObject { ["error"] = ex.Message }.ToJsonString();
                    }
                    Remember(new JsonObject { ["role"] = "tool", ["tool_call_id"] = (string)call["id"], ["content"] = result });
                }
            }
        }
        catch (Exception ex)
        {
            // A closed window cancelled the request; there is nothing left to show it in.
            if (!token.IsCancellationRequested) PostError(ex.Message);
        }
        finally
        {
            if (!token.IsCancellationRequested) BeginInvoke((Action)EndRequest);
        }
    }

    /// <summary>Posts the conversation; the service's answer is the message of its first choice.</summary>
    private async Task<JsonObject> RequestAnswer(string key, CancellationToken token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, ChatServiceUrl())
        {
            Content = new StringContent(_conversation.ToJsonString(), Encoding.UTF8, "application/json")
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
        using HttpResponseMessage response = await Http.SendAsync(request, token);
        string body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
        }
        return JsonNode.Parse(body)["choices"][0]["message"].DeepClone().AsObject();
    }

    private void EndRequest()
    {
        _isBusy = false;
        _sendButton.Enabled = true;
        _capture?.ResetState();
        _cts?.Dispose();
        _cts = null;
    }
}
