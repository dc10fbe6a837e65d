using System;
using System.Drawing;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using App.Strings;
using Autodesk.Revit.UI;
using AlriLin.Core;
using AlriLin.Speech;

namespace App.Speech;

/// <summary>
/// The assistant's window: the conversation, the box the user types in, send and push-to-talk,
/// and its own controls for a new conversation, the settings (the service key), the voice and
/// hands-free listening.
/// </summary>
internal sealed partial class AssistantForm
{
    private readonly KeyStore _keyStore = new KeyStore();
    private readonly ChatHistory _history;
    private readonly ThemedCheckBox _handsFreeBox;
    /// <summary>The request the chat service gets: model, tools and the messages so far.</summary>
    private JsonObject _conversation;
    private MciSession _recorder;
    private AudioCapture _capture;

    public AssistantForm(UIApplication uiApp)
    {
        _uiApp = uiApp;
        _dpi = this.DeviceDpiOrDefault();
        Func<double, int> dp = value => (int)Math.Round(value * _dpi / 96.0);
        // Each document keeps its own conversation, saved under its title.
        _history = new ChatHistory(uiApp.ActiveUIDocument?.Document?.Title);
        _conversation = NewConversation();

        Size = new Size(dp(440), dp(620));
        MinimumSize = new Size(dp(340), dp(400));
        StartPosition = FormStartPosition.CenterScreen;
        ShowInTaskbar = false;
        BackColor = ThemeColors.BorderColor;

        _chatBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = Color.White, DetectUrls = false };

        var newButton = ButtonFactory.CreateButton(StringTable.NewConversationText(), false, dp);
        newButton.Click += OnClearClick;
        var settingsButton = ButtonFactory.CreateButton(StringTable.SettingsText(), false, dp);
        settingsButton.Click += OnSettingsClick;
        _voiceCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = dp(140), DisplayMember = nameof(VoiceInfo.Name) };
        _voiceCombo.Items.AddRange(Voices.All.ToArray());
        _voiceCombo.SelectedItem = Voices.All.First(v => v.Id == Voices.Default);
        _voiceCombo.SelectedIndexChanged += OnVoiceChanged;
        _handsFreeBox = new ThemedCheckBox { Text = StringTable.HandsFreeText(), AutoSize = true, ForeColor = ThemeColors.AccentTextColor };
        _handsFreeBox.CheckedChanged += OnHandsFreeChanged;
        var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(dp(6)) };
        top.Controls.AddRange(new Control[] { newButton, settingsButton, _voiceCombo, _handsFreeBox });

        // Enter sends, Shift+Enter starts a new line.
        _inputBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        _inputBox.KeyDown += OnInputKeyDown;
        _sendButton = ButtonFactory.CreateButton(StringTable.SendButtonText(), true, dp);
        _sendButton.Click += OnSendClick;
        _micButton = ButtonFactory.CreateButton(StringTable.MicButtonText(), false, dp);
        _micButton.MouseDown += OnMicMouseDown;
        _micButton.MouseUp += OnMicMouseUp;
        _micButton.MouseLeave += OnMicMouseLeave;
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
        buttons.Controls.AddRange(new Control[] { _sendButton, _micButton });
        var bottom = new DoubleBufferedPanel { Dock = DockStyle.Bottom, Height = dp(86), Padding = new Padding(dp(6)) };
        bottom.Controls.Add(_inputBox);
        bottom.Controls.Add(buttons);
        _statusLabel = new Label { Dock = DockStyle.Bottom, Height = dp(24), Padding = new Padding(dp(6), 0, 0, 0), UseMnemonic = false };

        // Docking runs from the last added: the status line at the very bottom, the chat fills the rest.
        Controls.Add(_chatBox);
        Controls.Add(top);
        Controls.Add(bottom);
        Controls.Add(_statusLabel);

        ModelManager.SubscribeLog(OnLog);
        foreach (JsonNode message in _history.GetMessages())
        {
            ShowMessage(message);
        }
        if (!_history.HasMessages())
        {
            ShowGreeting();
        }
        SetStatus(StringTable.ReadyStatus());
    }

    private void ShowGreeting()
    {
        AppendMessage(StringTable.AssistantSender(), StringTable.GreetingText(), ThemeColors.HoverTextColor);
    }

    /// <summary>Shows the user's and the assistant's messages that hold text; tool calls and results are not shown.</summary>
    private void ShowMessage(JsonNode message)
    {
        string role = (string)message["role"];
        string content = (string)message["content"];
        if (string.IsNullOrWhiteSpace(content) || role == "tool")
        {
            return;
        }
        bool user = role == "user";
        AppendMessage(user ? StringTable.fpx() : StringTable.AssistantSender(), content, user ? ThemeColors.PrimaryTextColor : ThemeColors.HoverTextColor);
    }

    /// <summary>A conversation starts with the instructions and goes on from the saved history.</summary>
    private JsonObject NewConversation()
    {
        var messages = new JsonArray { new JsonObject { ["role"] = "system", ["content"] = StringTable.SystemPrompt() } };
        foreach (JsonNode message in _history.GetMessages())
        {
            messages.Add(message.DeepClone());
        }
        return new JsonObject { ["model"] = StringTable.ChatModel(), ["messages"] = messages, ["tools"] = RevitHelpers.GetToolSchemas() };
    }

    /// <summary>Asks for the service key, starting from the saved one; Cancel keeps it as it was.</summary>
    private void OpenSettings()
    {
        string key = FocusHandlers.AskText(this, StringTable.SettingsText(), StringTable.KeyPrompt(), _keyStore.Get());
        if (key != null)
        {
            _keyStore.Set(key);
        }
    }

    /// <summary>
    /// Hands-free listens all the time: each utterance the capture hands on is sent as a spoken message.
    /// Without a key the settings open instead, as for recording.
    /// </summary>
    private void SetHandsFree(bool on)
    {
        _capture?.Dispose();
        _capture = null;
        if (!on)
        {
            return;
        }
        if (!_keyStore.HasKey())
        {
            _handsFreeBox.Checked = false;
            OpenSettings();
            return;
        }
        _capture = new AudioCapture();
        _capture.Message += text => BeginInvoke((Action)delegate
        {
            _inputBox.Text = text;
            SendMessage(true);
        });
        _capture.Error += PostError;
        _capture.Start();
    }
}
