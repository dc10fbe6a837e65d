/*
 * Finds the model folder beside the executing assembly, checks that its files are present and
 * large enough, and runs a separate speech process that writes spoken text to WAV files.
 * StartServerAsync launches the process on the thread pool. RunServerAsync and SynthesizeAsync
 * both hold serverLock, so only one start or request talks to the process at a time, one line per
 * request and one per answer. The process, its writer and its reader are static state shared by
 * every caller and cleared together by StopServer. Status lines and the process's error output go
 * to the log subscribers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AlriLin.Speech;
using App.Strings;

namespace App.Speech
{
    internal static partial class ModelManager
    {
        /// <summary>
        /// Set by the static constructor to the folder of ModelFilePath.
        /// </summary>
        private static readonly string modelDirectory;

        const string ModelFile = "kokoro.onnx";
        const string TokenizerFile = "tokenizer.json";
        const string CmudictFile = "cmudict.dict";

        const string ModelUrl =
            "https://huggingface.co/onnx-community/Kokoro-82M-v1.0-ONNX/resolve/main/onnx/model.onnx";
        const string TokenizerUrl =
            "https://huggingface.co/onnx-community/Kokoro-82M-v1.0-ONNX/resolve/main/tokenizer.json";
        const string VoicesBase =
            "https://huggingface.co/onnx-community/Kokoro-82M-v1.0-ONNX/resolve/main/voices/";
        const string CmudictUrl =
            "https://raw.githubusercontent.com/cmusphinx/cmudict/master/cmudict.dict";

        const string VoicePackUrl =
            "https://assets.example/d/voice-pack.zip";

        public const string DefaultVoice = "af_bella";

        /// <summary>
        /// Multicast delegate: each handler added by SubscribeLog receives every status and error
        /// line.
        /// </summary>
        private static Action<string>? logHandler;
        private static readonly HttpClient http;
        private static readonly SemaphoreSlim downloadLock;
        /// <summary>
        /// These three are set together by RunServerAsync and cleared together by StopServer.
        /// IsServerRunning requires all three.
        /// </summary>
        private static Process? serverProcess;
        private static StreamWriter? serverInput;
        private static StreamReader? serverOutput;
        private static readonly SemaphoreSlim serverLock;

        static ModelManager()
        {
            modelDirectory = Path.GetDirectoryName(ModelFilePath);
            http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            downloadLock = new SemaphoreSlim(1, 1);
            serverLock = new SemaphoreSlim(1, 1);
        }

        public static string ModelDirectory => modelDirectory;

        public static void SubscribeLog(Action<string> handler)
        {
            logHandler += handler;
        }

        public static void UnsubscribeLog(Action<string> handler)
        {
            logHandler -= handler;
        }

        /// <summary>
        /// The model file lies in a named folder beside the executing assembly. If the assembly's
        /// directory is null, a table value is used in its place.
        /// </summary>
        public static string ModelFilePath => Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? StringTable.GetString113(),
            StringTable.ModelFolderName(),
            StringTable.ModelFileName());

        public static bool ModelFileExists => File.Exists(ModelFilePath);

        /// <summary>
        /// True only when the model file exists and each of the four named assets passes
        /// HealthyFile.
        /// </summary>
        public static bool AreAssetsReady
        {
            get
            {
                if (!ModelFileExists) return false;
                string[] files = { StringTable.RequiredAssetName1(), StringTable.RequiredAssetName2(), StringTable.RequiredAssetName3() };
                foreach (string f in files)
                {
                    if (!HealthyFile(Path.Combine(ModelDirectory, f))) return false;
                }
                return HealthyFile(Path.Combine(ModelDirectory, StringTable.RequiredAssetName4()));
            }
        }

        /// <summary>
        /// A file of 1,024 bytes or less counts as missing, so an empty or cut-short file fails.
        /// I/O errors also give false.
        /// </summary>
        static bool HealthyFile(string path)
        {
            try { return File.Exists(path) && new FileInfo(path).Length > 1024; }
            catch { return false; }
        }

        static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch
            {
            }
        }

        private static bool IsServerRunning
        {
            get
            {
                // The field is read once, so the null test and HasExited check the same object
                // even if StopServer clears the field in between.
                Process? process = serverProcess;
                return process != null && !process.HasExited && serverInput != null && serverOutput != null;
            }
        }

        public static Task StartServerAsync()
        {
            // Checked without the lock for a quick return. RunServerAsync checks again under
            // serverLock, so two concurrent starts launch only one process.
            if (!AreAssetsReady || IsServerRunning)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() => RunServerAsync());
        }

        /// <summary>
        /// Starts the speech process from the model folder with the model file's path and waits, under
        /// serverLock, for the line it writes once the model is loaded. What it writes to its error
        /// stream goes to the log; a process that fails to start or ends before that line is cleared.
        /// </summary>
        private static async Task RunServerAsync()
        {
            await serverLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (IsServerRunning) return;
                logHandler?.Invoke(StringTable.SpeechServerStarting());
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(Path.Combine(ModelDirectory, StringTable.SpeechServerFileName()), "\"" + ModelFilePath + "\"")
                    {
                        WorkingDirectory = ModelDirectory,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardOutputEncoding = Encoding.UTF8
                    }
                };
                // The handler is attached before Start and reading begins right after. The child's
                // error output is therefore drained into the log instead of filling its pipe.
                process.ErrorDataReceived += (_, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data)) logHandler?.Invoke(e.Data);
                };
                process.Start();
                process.BeginErrorReadLine();
                serverProcess = process;
                // UTF8Encoding(false) writes no byte-order mark, so the first request line reaches
                // the process without one. AutoFlush sends each line at once.
                serverInput = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
                serverOutput = process.StandardOutput;
                // Any first line counts as the ready signal. Null means the output closed, so the
                // process ended before loading.
                bool ready = await serverOutput.ReadLineAsync().ConfigureAwait(false) != null;
                if (!ready) StopServer();
                logHandler?.Invoke(ready ? StringTable.SpeechServerReady() : StringTable.SpeechEngineUnavailable());
            }
            catch (Exception ex)
            {
                // A failed start, such as a missing executable, clears any half-set fields before
                // the message is logged.
                StopServer();
                logHandler?.Invoke(ex.Message);
            }
            finally
            {
                serverLock.Release();
            }
        }

        /// <summary>
        /// Speaks the text in the voice through the speech process, started first when it is not
        /// running, into a new WAV file and returns its path. A voice not in the voice list is refused
        /// before the process is asked. One request is one line, "voice, file, text" split by tabs;
        /// the process answers with the file's path, or else with the reason, which is thrown.
        /// </summary>
        public static async Task<string> SynthesizeAsync(string text, string voice)
        {
            if (!Voices.Known(voice))
            {
                throw new ArgumentException(StringTable.UnknownVoiceMessage() + voice, nameof(voice));
            }
            if (!IsServerRunning)
            {
                // The await lasts until the ready line or a failure. The running check is repeated
                // under the lock below, because the start may have failed or been skipped for
                // missing assets.
                await StartServerAsync().ConfigureAwait(false);
            }

            // Each request gets its own file name, so the path also serves as the success answer
            // checked below.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + StringTable.WavExtension());
            await serverLock.WaitAsync().ConfigureAwait(false);
            try
            {
                StreamWriter? input = serverInput;
                StreamReader? output = serverOutput;
                if (!IsServerRunning || input == null || output == null)
                {
                    throw new InvalidOperationException(StringTable.SpeechEngineUnavailable());
                }
                // Tabs and line breaks in the text would end its field or the request.
                await input.WriteLineAsync(voice + "\t" + path + "\t" + Regex.Replace(text, "\\s+", " ").Trim()).ConfigureAwait(false);
                string? answer = await output.ReadLineAsync().ConfigureAwait(false);
                // Success is an answer exactly equal to the requested path. Any other line is the
                // process's reason, and null (output closed) becomes the unavailable message.
                if (answer != path)
                {
                    throw new InvalidOperationException(answer ?? StringTable.SpeechEngineUnavailable());
                }
                return path;
            }
            finally
            {
                // Released on success and on every throw, so a failed request does not block later
                // ones.
                serverLock.Release();
            }
        }

        /// <summary>
        /// Asks the process to quit, waits up to 1.5 seconds, and kills it if it is still running.
        /// It then disposes the process and clears all three fields. Each step swallows its errors,
        /// so the fields always end up cleared. No lock is taken here, which lets RunServerAsync
        /// call it while holding serverLock.
        /// </summary>
        public static void StopServer()
        {
            try
            {
                Process? process = serverProcess;
                if (process != null && !process.HasExited)
                {
                    serverInput?.WriteLine(StringTable.ServerQuitCommand());
                    serverInput?.Flush();
                }
            }
            catch
            {
            }

            try
            {
                Process? process = serverProcess;
                if (process != null && !process.HasExited && !serverProcess.WaitForExit(1500))
                {
                    serverProcess.Kill();
                }
            }
            catch
            {
            }

            serverProcess?.Dispose();
            serverProcess = null;
            serverInput = null;
            serverOutput = null;
        }
    }
}
