using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AlriLin.Core;
using App.Strings;

namespace App.Speech
{
    internal static class Transcriber
    {
        /// <summary>
        /// One shared client with a 90-second timeout, reused for all requests.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };

        /// <summary>The service's address: the environment variable's value where it is set, else the built-in one.</summary>
        private static string ServiceUrl()
        {
            string url = Environment.GetEnvironmentVariable(StringTable.TranscriptionServiceUrlVariable());
            return string.IsNullOrEmpty(url) ? StringTable.TranscriptionServiceUrl() : url;
        }

        /// <summary>
        /// Posts the WAV recording as a form (the file and the model) with the user's key and returns
        /// the text the service heard; a refusal is thrown with the service's answer.
        /// </summary>
        public static async Task<string> TranscribeAsync(byte[] wav, string model)
        {
            using var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(wav), "file", "speech" + StringTable.WavExtension() },
                { new StringContent(model), "model" }
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, ServiceUrl()) { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", new KeyStore().Get());
            using HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
            }
            return (string)JsonNode.Parse(body)["text"] ?? string.Empty;
        }
    }
}
