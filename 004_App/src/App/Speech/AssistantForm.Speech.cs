using System;
using System.IO;
using System.Threading.Tasks;
using App.Strings;

namespace App.Speech;

/// <summary>
/// The assistant's speech: push-to-talk's recording becomes a message through the speech-to-text
/// service, and the answers to spoken messages are spoken.
/// </summary>
internal sealed partial class AssistantForm
{
    /// <summary>
    /// Ends push-to-talk: the recording is saved and closed, its file read and deleted, and the sound
    /// goes to the speech-to-text service; the text heard is sent as a spoken message. A recording
    /// that cannot be ended or heard says why in the status line.
    /// </summary>
    private void StopRecording()
    {
        MciSession recorder = _recorder;
        _recorder = null;
        _micButton.Text = StringTable.MicButtonText();
        _micButton.ForeColor = ThemeColors.AccentTextColor;
        if (recorder == null)
        {
            return;
        }

        byte[] wav;
        try
        {
            recorder.Close();
            wav = File.ReadAllBytes(recorder.FilePath);
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, ThemeColors.DisabledColor);
            return;
        }
        finally
        {
            recorder.Dispose();
        }

        SetStatus(StringTable.TranscribingStatus());
        Task.Run(async () =>
        {
            try
            {
                string text = (await Transcriber.TranscribeAsync(wav, WhisperModel)).Trim();
                BeginInvoke((Action)delegate
                {
                    _inputBox.Text = text;
                    if (text.Length == 0) SetStatus(StringTable.ReadyStatus());
                    else SendMessage(true);
                });
            }
            catch (Exception ex)
            {
                PostError(ex.Message);
            }
        });
    }

    /// <summary>
    /// Speaks an answer: the local speech process in the chosen voice where its model folder is
    /// ready, else the Orpheus speech service, played by SoundPlayer. Where neither can, the failure
    /// is logged and SAPI speaks it.
    /// </summary>
    private static async Task Speak(string text, string voice)
    {
        try
        {
            string path = ModelManager.AreAssetsReady
                ? await ModelManager.SynthesizeAsync(text, voice)
                : await OrpheusEngine.SynthesizeAsync(text, OrpheusEngine.DefaultVoice);
            SoundPlayer.Play(path, text);
        }
        catch (Exception ex)
        {
            LogWriter.LogException(StringTable.SpeechLogSource(), text, text.Length, ex);
            SapiSpeaker.Speak(text);
        }
    }
}
