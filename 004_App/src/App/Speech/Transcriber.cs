using System;
using System.Net.Http;

namespace App.Speech
{
    internal static class Transcriber
    {
        /// <summary>
        /// One shared client with a 90-second timeout, reused for all requests.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
    }
}
