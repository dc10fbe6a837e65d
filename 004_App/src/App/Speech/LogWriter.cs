/*
 * Appends timestamped log text to per-source files in the folder of a main log file under
 * LocalApplicationData. All writes go through AppendText, which serializes them with `_lock`
 * within the process and swallows I/O failures, so logging never throws to callers. LogException
 * writes a header line and then each exception in the inner chain with part of its stack trace.
 * LogError writes one truncated line.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Strings;
using Autodesk.Revit.DB;

namespace App.Speech;

internal static partial class LogWriter
{
    private static readonly object _lock = new object();

    private static string _lastMessage = StringTable.GetString113();

    private static DateTime _lastTime = DateTime.MinValue;

    private const int ThrottleSeconds = 30;

    public static string LogFilePath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString287(), StringTable.fwn());
    }

    private static void AppendText(string source, string text)
    {
        try
        {
            lock (_lock)
            {
                // Writes UTF-8 without a byte order mark, so creating a file never puts a BOM
                // before the first entry.
                File.AppendAllText(LogPathFor(source), text, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            }
        }
        catch
        {
        }
    }

    public static void LogException(string source, string text, long length, Exception exception)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append($"{Timestamp()}{StringTable.fxe()}{text}{StringTable.fwx()}{length}{StringTable.fxf()}");
        // Walks from the outer exception through each InnerException, so the root cause is written
        // last.
        for (Exception ex = exception; ex != null; ex = ex.InnerException)
        {
            stringBuilder.Append($"{Timestamp()}{StringTable.fxd()}{ex.GetType().Name}{StringTable.GetString126()}{ex.Message}{StringTable.fwu()}");
            if (string.IsNullOrEmpty(ex.StackTrace))
            {
                continue;
            }

            // Keeps at most eight lines per stack trace. TrimEnd strips the carriage return left
            // by splitting on '\n'.
            foreach (string item in ex.StackTrace.Split('\n').Take(8))
            {
                stringBuilder.Append($"{Timestamp()}{StringTable.fxg()}{item.TrimEnd()}{StringTable.fwu()}");
            }
        }

        AppendText(source, stringBuilder.ToString());
    }

    /// <summary>The log file of one source, beside the main log file; the folder is made when missing.</summary>
    private static string LogPathFor(string source)
    {
        string main = LogFilePath();
        Directory.CreateDirectory(Path.GetDirectoryName(main));
        // A null or empty source writes to the main file. Otherwise the source name takes the main
        // file's extension in the same folder, so source "speech" with a ".log" main file gives
        // speech.log.
        return string.IsNullOrEmpty(source) ? main : Path.Combine(Path.GetDirectoryName(main), source + Path.GetExtension(main));
    }

    /// <summary>
    /// The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss. It uses local time and the
    /// invariant culture, so entries sort as text.
    /// </summary>
    private static string Timestamp() => DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Null or short text is returned as is; for example, 500 characters with a limit of 400 keep
    /// the first 400.
    /// </summary>
    private static string Truncate(string text, int maxLength) => text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);

    public static void LogError(string source, string message)
    {
        AppendText(source, Timestamp() + StringTable.fxn() + Truncate(message, 400) + StringTable.fwu());
    }
}
