using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlriLin.Core;
using App.Strings;

namespace App.Speech
{
    internal static class OrpheusEngine
    {
        public const string ModelId = "canopylabs/orpheus-v1-english";
        public const string DefaultVoice = "daniel";

        /// <summary>
        /// One shared client with a 60-second timeout.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static readonly string[] Voices =
        {
            StringTable.OrpheusVoice1(),
            StringTable.OrpheusVoice2(),
            StringTable.OrpheusVoice3(),
            StringTable.OrpheusVoice4(),
            StringTable.OrpheusVoice5(),
            StringTable.OrpheusVoice6()
        };

        /// <summary>
        /// DateTime.MinValue marks the cache as empty.
        /// </summary>
        private static DateTime cachedAt = DateTime.MinValue;
        private static string cachedText = StringTable.GetString113();

        public static string CachedText => cachedText;

        /// <summary>
        /// Resets both fields together so the timestamp and text stay consistent.
        /// </summary>
        public static void ResetCache()
        {
            cachedAt = DateTime.MinValue;
            cachedText = StringTable.GetString113();
        }

        /// <summary>The service's address: the environment variable's value where it is set, else the built-in one.</summary>
        private static string ServiceUrl()
        {
            string url = Environment.GetEnvironmentVariable(StringTable.SpeechServiceUrlVariable());
            return string.IsNullOrEmpty(url) ? StringTable.SpeechServiceUrl() : url;
        }

        /// <summary>
        /// Asks the speech service, with the user's key, for the text spoken in the voice as WAV. The
        /// audio that comes back is kept in a temporary file named by its kind (AudioFormat), a WAV
        /// file's lengths mended, and the file's path returned; a refusal is thrown with the
        /// service's answer.
        /// </summary>
        public static async Task<string> SynthesizeAsync(string text, string voice)
        {
            var payload = new JsonObject { ["model"] = ModelId, ["input"] = text, ["voice"] = voice, ["response_format"] = "wav" };
            using var request = new HttpRequestMessage(HttpMethod.Post, ServiceUrl())
            {
                Content = new StringContent(payload.ToJsonString(), Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", new KeyStore().Get());
            using HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
            byte[] audio = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + Encoding.UTF8.GetString(audio));
            }

            string extension = AudioFormat.DetectExtension(audio, response.Content.Headers.ContentType?.MediaType);
            AudioFormat.FixWavHeader(audio);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(path, audio);
            return path;
        }

        /// <summary>
        /// Returns 0 when the group did not match or its text is not a number; parsing uses the
        /// invariant culture so a decimal point is read the same on every locale.
        /// </summary>
        internal static double ParseGroupDouble(Group group)
        {
            if (!group.Success || !double.TryParse(group.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return 0d;
            }
            return value;
        }
    }
}
