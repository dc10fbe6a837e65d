/*
 * Speaks text through a COM voice created from a ProgID and called by reflection, and splits text
 * into sentence-based chunks. The voice is created on first use and cached. Speak and StopSpeaking
 * share speakLock and swallow COM errors. Speak cuts long text with Truncate at a sentence or word
 * boundary. SplitIntoChunks groups the pieces from SplitSentences under a first-chunk limit and a
 * later limit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using App.Strings;

namespace App.Speech
{
    internal static class SapiSpeaker
    {
        /// <summary>
        /// Longest text passed to the voice in one Speak call; longer text is cut by Truncate.
        /// </summary>
        public const int MaxChunkChars = 600;
        public const int ShortChunkChars = 180;

        // SVSFlagsAsync | SVSFPurgeBeforeSpeak
        private const int SpeakFlags = 3;

        /// <summary>
        /// Created once by GetVoice and then reused. It stays null while creation fails, so each
        /// later call tries again.
        /// </summary>
        private static object? voice;
        private static readonly object speakLock = new object();

        private static object? GetVoice()
        {
            if (voice != null)
            {
                return voice;
            }

            try
            {
                Type? type = Type.GetTypeFromProgID(StringTable.SapiProgId());
                if (type == null)
                {
                    return null;
                }
                voice = Activator.CreateInstance(type);
            }
            catch
            {
                voice = null;
            }
            return voice;
        }

        public static bool IsAvailable => GetVoice() != null;

        public static void Speak(string text)
        {
            if (text.Trim().Length == 0)
            {
                return;
            }

            object? engine = GetVoice();
            if (engine == null)
            {
                return;
            }

            lock (speakLock)
            {
                try
                {
                    // With the async and purge flags the call returns at once and drops any speech
                    // in progress, so the new text replaces it. Whitespace-only text and a missing
                    // voice are skipped above.
                    engine.GetType().InvokeMember(StringTable.SapiSpeakMethod(), BindingFlags.InvokeMethod, null, engine,
                        new object[] { Truncate(text, MaxChunkChars), SpeakFlags });
                }
                catch
                {
                }
            }
        }

        public static void StopSpeaking()
        {
            object? engine = GetVoice();
            if (engine == null)
            {
                return;
            }

            lock (speakLock)
            {
                try
                {
                    // Speaking the table string with the purge flag discards whatever is queued or
                    // playing.
                    engine.GetType().InvokeMember(StringTable.SapiSpeakMethod(), BindingFlags.InvokeMethod, null, engine,
                        new object[] { StringTable.GetString113(), SpeakFlags });
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A sentence is added to the current chunk unless that would exceed the limit. The first
        /// chunk uses firstLimit and later ones use nextLimit. With sentences of 50, 50 and 30
        /// chars, adding the second gives 101 &gt; 90, so the first chunk holds one sentence; the
        /// third joins the second (81 ≤ 200). A single sentence longer than the limit is never
        /// split.
        /// </summary>
        public static List<string> SplitIntoChunks(string text, int firstLimit = 90, int nextLimit = 200)
        {
            var chunks = new List<string>();
            var current = new StringBuilder();
            foreach (string sentence in SplitSentences(text))
            {
                int limit = chunks.Count == 0 ? firstLimit : nextLimit;
                if (current.Length > 0 && current.Length + 1 + sentence.Length > limit)
                {
                    chunks.Add(current.ToString());
                    current.Clear();
                }
                if (current.Length > 0)
                {
                    current.Append(' ');
                }
                current.Append(sentence);
            }

            if (current.Length > 0)
            {
                chunks.Add(current.ToString());
            }
            if (chunks.Count == 0 && text.Trim().Length > 0)
            {
                chunks.Add(text.Trim());
            }
            return chunks;
        }

        private static IEnumerable<string> SplitSentences(string text)
        {
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // A sentence ends at '.', '!' or '?' followed by a space or the end of the text,
                // so "3.14" is not split. "Hi. Go!" gives "Hi." and "Go!", and any trailing text
                // without a mark is yielded last.
                bool isEnd = ch == '.' || ch == '!' || ch == '?';
                if (isEnd && (i + 1 >= text.Length || text[i + 1] == ' '))
                {
                    string sentence = text.Substring(start, i + 1 - start).Trim();
                    if (sentence.Length > 0)
                    {
                        yield return sentence;
                    }
                    start = i + 1;
                }
            }

            string rest = text.Substring(start).Trim();
            if (rest.Length > 0)
            {
                yield return rest;
            }
        }

        private static string Truncate(string text, int maxLength)
        {
            if (text.Length <= maxLength)
            {
                return text;
            }

            // Keeps the last sentence end that lies within the first maxLength chars. With a '.'
            // at index 549 in 700 chars and a limit of 600, the cut is at 550.
            int cut = -1;
            for (int i = 0; i < text.Length && i < maxLength; i++)
            {
                char ch = text[i];
                bool isEnd = ch == '.' || ch == '!' || ch == '?';
                if (isEnd && (i + 1 >= text.Length || text[i + 1] == ' '))
                {
                    cut = i + 1;
                }
            }

            if (cut <= 0)
            {
                // When no sentence end fits, the cut falls back to the last space at or before
                // index maxLength, and failing that to a hard cut at maxLength.
                cut = text.LastIndexOf(' ', Math.Min(maxLength, text.Length - 1));
                if (cut <= 0)
                {
                    cut = maxLength;
                }
            }
            // The marker is appended after trimming, so the result can be longer than maxLength by
            // the marker's length.
            return text.Substring(0, cut).TrimEnd() + StringTable.TruncationMarker();
        }

        private static void FlushSentence(ref SentenceBuffer buffer)
        {
            string sentence = buffer.Pending.ToString().Trim();
            buffer.Pending.Clear();
            if (sentence.Length == 0)
            {
                return;
            }

            buffer.Output.Append(sentence);
            if (!sentence.EndsWith('.') && !sentence.EndsWith('?') && !sentence.EndsWith('!') && !sentence.EndsWith(':'))
            {
                buffer.Output.Append('.');
            }
            buffer.Output.Append(' ');
        }

        private struct SentenceBuffer
        {
            public StringBuilder Pending;
            public StringBuilder Output;
        }
    }
}
