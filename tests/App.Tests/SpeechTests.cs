/*
 * Runs the speech path end to end against test servers. TranscriptionServer and OrpheusServer each
 * expose a Url that the app is pointed to through an environment variable named by StringTable.
 * WithKey runs each check under a given key. Heard feeds raw PCM to AudioCapture and waits for
 * whichever of its two events fires first, and Within bounds an awaited task at 20 s. The last
 * test fills a model folder, starts ModelManager's speech process, synthesizes through it and
 * stops it.
 */
using System.Diagnostics;
using System.Reflection;
using AlriLin.Speech;
using App.Speech;
using App.Strings;
using OrpheusService;
using TranscriptionService;
using static App.Tests.CommandHarness;

namespace App.Tests;

/// <summary>The assistant's speech: an utterance heard, an answer made into sound by each engine that runs here.</summary>
public class SpeechTests
{
    /// <summary>What the capture raises for the clip: its Message, or its Error prefixed "error: ".</summary>
    private static string Heard(byte[] pcm)
    {
        using var capture = new AudioCapture();
        var heard = new TaskCompletionSource<string>();
        // TrySetResult keeps only the first event raised. Any later Message or Error is ignored.
        capture.Message += text => heard.TrySetResult(text);
        capture.Error += error => heard.TrySetResult("error: " + error);
        capture.Transcribe(pcm);
        // Wait returns false after 20000 ms with no event, which fails the assertion.
        Assert.True(heard.Task.Wait(20000), "nothing heard");
        return heard.Task.Result;
    }

    /// <summary>Fails the test when the task has not ended within 20 s.</summary>
    private static async Task Within(Task task)
    {
        // If the task outlasts the 20 s delay, WhenAny returns the delay task and Assert.Same
        // fails.
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(20000)));
        // Awaiting again rethrows any exception the task ended with.
        await task;
    }

    [Fact]
    public void Utterance_GoesToTheSpeechToTextService_AndComesBackAsAMessage_ARefusalAsAnError()
    {
        using var service = new TranscriptionServer();
        // The URL is set before the capture is created inside Heard.
        Environment.SetEnvironmentVariable(StringTable.TranscriptionServiceUrlVariable(), service.Url);
        // 1.5 s of the capture's 16 kHz 16-bit mono.
        var pcm = new byte[48_000];
        WithKey("user-key", () =>
        {
            string text = Heard(pcm);
            // The reply reports the clip's length: 48,000 bytes ÷ 32,000 bytes per second = 1.50
            // seconds.
            Assert.Contains("1.50 seconds", text);
            Assert.Contains(AssistantForm.WhisperModel, text);
        });
        // With an empty key the service refuses with 401, which arrives through Error rather than
        // Message.
        WithKey("", () => Assert.StartsWith("error: 401", Heard(pcm)));
    }

    [Fact]
    public void Text_ThroughOrpheusEngine_ComesBackAsAudioThatAudioFormatRecognises()
    {
        using var service = new OrpheusServer();
        Environment.SetEnvironmentVariable(StringTable.SpeechServiceUrlVariable(), service.Url);
        WithKey("user-key", () =>
        {
            // The lambda passed to WithKey is synchronous, so the task is waited on here.
            string path = OrpheusEngine.SynthesizeAsync("Hello there.", OrpheusEngine.DefaultVoice).GetAwaiter().GetResult();
            try
            {
                // Both the file name and the content bytes must say WAV.
                Assert.Equal(StringTable.WavExtension(), Path.GetExtension(path));
                Assert.Equal(StringTable.WavExtension(), AudioFormat.DetectExtension(File.ReadAllBytes(path), null));
            }
            finally { File.Delete(path); }
        });
    }

    [Fact]
    public async Task ModelManager_StartsTheSpeechProcessOnAModelFolder_SpeaksAKnownVoice_RefusesAnUnknownOne_AndStopsIt()
    {
        // The model folder the downloads would fill: the model, the assets, a voice and the speech process.
        string dir = ModelManager.ModelDirectory;
        // Creating the voices subfolder also creates the model folder itself.
        Directory.CreateDirectory(Path.Combine(dir, "voices"));
        var filler = new byte[2048];
        try
        {
            File.WriteAllBytes(ModelManager.ModelFilePath, filler);
            foreach (string asset in new[] { StringTable.RequiredAssetName1(), StringTable.RequiredAssetName2(), StringTable.RequiredAssetName3(), StringTable.RequiredAssetName4() })
                File.WriteAllBytes(Path.Combine(dir, asset), filler);
            File.WriteAllBytes(Path.Combine(dir, "voices", Voices.Default + ".bin"), filler);
            // The test's own speech engine assembly is copied in under the server file name, so
            // the started process runs it.
            File.Copy(typeof(SpeechEngine.Program).Assembly.Location, Path.Combine(dir, StringTable.SpeechServerFileName()));

            await Within(ModelManager.StartServerAsync());
            // The private static serverProcess field is read by reflection to learn the started
            // process id.
            var process = (Process)typeof(ModelManager).GetField("serverProcess", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int id = process.Id;

            var spoken = ModelManager.SynthesizeAsync("Hello there.", Voices.Default);
            await Within(spoken);
            string path = await spoken;
            byte[] wav = File.ReadAllBytes(path);
            File.Delete(path);
            Assert.Equal(StringTable.WavExtension(), AudioFormat.DetectExtension(wav, null));
            // The engine's tone follows the text: 70 ms a character at 24 kHz, 16-bit.
            Assert.Equal(44 + 2 * (int)("Hello there.".Length * 0.07 * 24_000), wav.Length);

            var refused = await Assert.ThrowsAsync<ArgumentException>(() => ModelManager.SynthesizeAsync("Hello there.", "xx_nobody"));
            // The refusal names the unknown voice.
            Assert.Contains("xx_nobody", refused.Message);

            ModelManager.StopServer();
            // GetProcessById throws ArgumentException when no process has that id, which shows the
            // process has ended.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(id));
        }
        finally
        {
            // This runs again in finally, so a failed assertion still stops the process before the
            // folder is deleted.
            ModelManager.StopServer();
            Directory.Delete(dir, true);
        }
    }
}
