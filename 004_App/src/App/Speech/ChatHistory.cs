using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using App.Strings;

namespace App.Speech;

internal sealed class ChatHistory
{
    private readonly string _filePath;

    private readonly JsonArray _messages;

    private readonly string _sessionId;

    private DateTime? _lastSaved;

    private const int MaxSessions = 12;

    private const int MaxMessages = 200;

    public string GetSessionId()
    {
        return _sessionId;
    }

    public DateTime? GetLastSavedTime()
    {
        return _lastSaved;
    }

    private void SetLastSavedTime(DateTime? value)
    {
        _lastSaved = value;
    }

    public static string HistoryFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString287(), StringTable.fxo());
    }

    private static string SafeFileName(string name)
    {
        StringBuilder stringBuilder = new StringBuilder();
        string text = name;
        foreach (char c in text)
        {
            // Each invalid file-name character becomes '_'. For example, "a/b:c" becomes "a_b_c".
            stringBuilder.Append(Path.GetInvalidFileNameChars().Contains(c) ? '_' : c);
        }

        string stem = stringBuilder.ToString().Trim();
        // The name is cut to 80 characters before the extension is added, so the suffix is never
        // lost.
        if (stem.Length > 80)
        {
            stem = stem.Substring(0, 80);
        }

        // A name that is empty after trimming falls back to a default name, so the result always
        // has a usable stem.
        return ((stem.Length == 0) ? StringTable.fsg() : stem) + StringTable.fxp();
    }

    public void Clear()
    {
        // Memory is cleared even if deleting the file fails; a failed delete is ignored, so an old
        // file may come back on the next load.
        _messages.Clear();
        try
        {
            if (File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
        catch
        {
        }
    }

    public bool HasMessages()
    {
        return _messages.Count > 0;
    }

    /// <summary>
    /// Opens the history kept under the session's name (the document's title) with the messages
    /// saved for it before; a file that cannot be read starts an empty history.
    /// </summary>
    public ChatHistory(string sessionId)
    {
        _sessionId = sessionId;
        _filePath = Path.Combine(HistoryFolder(), SafeFileName(sessionId ?? string.Empty));
        try
        {
            _messages = File.Exists(_filePath) ? JsonNode.Parse(File.ReadAllText(_filePath)).AsArray() : new JsonArray();
        }
        catch
        {
            _messages = new JsonArray();
        }
    }

    /// <summary>The messages in the order they were added.</summary>
    public IEnumerable<JsonNode> GetMessages()
    {
        return _messages;
    }

    /// <summary>
    /// Keeps the message and saves the history: only its last MaxMessages messages are kept, and
    /// only the MaxSessions most recently saved histories stay in the folder.
    /// </summary>
    public void Add(JsonNode message)
    {
        _messages.Add(message);
        while (_messages.Count > MaxMessages)
        {
            _messages.RemoveAt(0);
        }

        Directory.CreateDirectory(HistoryFolder());
        File.WriteAllText(_filePath, _messages.ToJsonString());
        SetLastSavedTime(DateTime.Now);
        foreach (FileInfo old in new DirectoryInfo(HistoryFolder()).GetFiles("*" + StringTable.fxp()).OrderByDescending(f => f.LastWriteTimeUtc).Skip(MaxSessions))
        {
            old.Delete();
        }
    }
}
