/*
 * A Windows Forms chat window that writes each message into a rich text box as a bold sender line
 * followed by the text. The mic button works as push-to-talk: pressing it opens an MciSession in
 * `_recorder`, and releasing it or leaving it calls StopRecording. Work running off the UI thread
 * reports back through OnLog and the Post* methods, which use BeginInvoke to set the status label
 * on the UI thread. When the form closes, it cancels pending work and releases the recording,
 * speech, sound and model-server resources before the base close runs.
 */
using System;
using System.Drawing;
using System.Text.Json.Nodes;
using System.Threading;
using System.Windows.Forms;
using App.Strings;
using Autodesk.Revit.UI;
using AlriLin.Core;
using AlriLin.Licensing;

namespace App.Speech;

internal sealed partial class AssistantForm : Form
{
    private readonly RichTextBox _chatBox;
    private readonly TextBox _inputBox;
    private readonly Label _statusLabel;
    private readonly Button _sendButton;
    private readonly Button _micButton;
    private readonly ComboBox _voiceCombo;
    private bool _voiceReady;
    private bool _isBusy;
    private int _dpi;
    private CancellationTokenSource _cts;
    private readonly UIApplication _uiApp;
    internal const string WhisperModel = "whisper-large-v3-turbo";
    private void AppendMessage(string sender, string text, Color color)
    {
        // Moving the caret to the end first makes the colour and font settings apply only to the
        // text appended next.
        _chatBox.SelectionStart = _chatBox.TextLength;
        _chatBox.SelectionColor = color;
        _chatBox.SelectionFont = new Font(StringTable.GetString317(), 10f, FontStyle.Bold);
        // Chooses the prefix by whether the box already holds text, so the first message gets a
        // different lead-in than later ones.
        _chatBox.AppendText(((_chatBox.TextLength > 0) ? StringTable.GetString189() : StringTable.GetString113()) + sender + StringTable.GetString189());
        _chatBox.SelectionColor = ((!(sender == StringTable.fpx())) ? ThemeColors.AccentTextColor : ThemeColors.AccentTextColor);
        _chatBox.SelectionFont = new Font(StringTable.GetString206(), 10f);
        _chatBox.AppendText(text.TrimEnd() + StringTable.GetString189());
        _chatBox.SelectionStart = _chatBox.TextLength;
        _chatBox.ScrollToCaret();
    }

    private void SetStatus(string text, Color? color = null)
    {
        _statusLabel.Text = text;
        // When no colour is given, AccentBackColor is used.
        _statusLabel.ForeColor = color ?? ThemeColors.AccentBackColor;
    }

    private void StartRecording()
    {
        // Ignored while a recording is open or a request still holds `_cts`, so a second press
        // cannot start overlapping work.
        if (_recorder == null && _cts == null)
        {
            // Without a stored key, the settings dialog opens instead of recording.
            if (!_keyStore.HasKey())
            {
                OpenSettings();
                return;
            }
            try
            {
                _recorder = new MciSession();
                _recorder.Open();
                _micButton.Text = StringTable.fpy();
                _micButton.ForeColor = ThemeColors.DisabledColor;
                SetStatus(StringTable.fpz(), ThemeColors.DisabledColor);
            }
            catch (Exception ex)
            {
                // Disposes a session that failed partway and clears the field, so the next press
                // can try again.
                _recorder?.Dispose();
                _recorder = null;
                SetStatus(ex.Message, ThemeColors.DisabledColor);
            }
        }
    }

    private void OnLog(string message)
    {
        try
        {
            // Both the IsDisposed check and the empty catch are needed. The form can close between
            // the check and BeginInvoke, and BeginInvoke then throws; losing one status line is
            // preferable to an exception on the logging thread.
            if (IsDisposed)
            {
                return;
            }
            BeginInvoke((Action)delegate
            {
                SetStatus(message, ThemeColors.AccentBackColor);
            });
        }
        catch
        {
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Pending work is cancelled first. Unsubscribing OnLog before the server stops keeps
        // further log messages from being posted to the closing form.
        _cts?.Cancel();
        _capture?.Dispose();
        _capture = null;
        ModelManager.UnsubscribeLog(OnLog);
        SapiSpeaker.StopSpeaking();
        SoundPlayer.Stop();
        ModelManager.StopServer();
        _recorder?.Dispose();
        base.OnFormClosed(e);
    }

    private void OnSettingsClick(object sender, EventArgs e)
    {
        OpenSettings();
    }

    private void OnClearClick(object sender, EventArgs e)
    {
        _history.Clear();
        _conversation = NewConversation();
        _chatBox.Clear();
        ShowGreeting();
    }

    private void OnInputKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return && !e.Shift)
        {
            // Plain Enter sends the message and is kept out of the text box. Shift+Enter passes
            // through unchanged.
            e.SuppressKeyPress = true;
            SendMessage();
        }
    }

    private void OnSendClick(object sender, EventArgs e)
    {
        SendMessage();
    }

    private void OnMicMouseDown(object sender, MouseEventArgs e)
    {
        StartRecording();
    }

    private void OnMicMouseUp(object sender, MouseEventArgs e)
    {
        StopRecording();
    }

    private void OnMicMouseLeave(object sender, EventArgs e)
    {
        // Only stops when a recording is actually open, so merely moving over the button does
        // nothing.
        if (_recorder != null)
        {
            StopRecording();
        }
    }

    private void OnHandsFreeChanged(object sender, EventArgs e)
    {
        SetHandsFree(_handsFreeBox.Checked);
    }

    private void OnVoiceChanged(object sender, EventArgs e)
    {
        // Clears the engine cache and marks the voice as not ready after the selection changes.
        OrpheusEngine.ResetCache();
        _voiceReady = false;
    }

    private void PostToolStatus(string message)
    {
        BeginInvoke((Action)delegate
        {
            SetStatus(message, ThemeColors.DisabledColor);
        });
    }

    private void PostError(string message)
    {
        BeginInvoke((Action)delegate
        {
            SetStatus(message, ThemeColors.DisabledColor);
            // Besides showing the error, unchecks hands-free mode.
            _handsFreeBox.Checked = false;
        });
    }

    private void PostReply(string message)
    {
        BeginInvoke((Action)delegate
        {
            // Uses SetStatus's default colour, unlike the tool and error messages.
            SetStatus(message);
        });
    }
}
