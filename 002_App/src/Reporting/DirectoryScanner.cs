using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Resources;

namespace Reporting;

/// Helpers for walking folders and picking file names out of binary content.
public static class DirectoryScanner
{
    /// <summary>
    /// 64 KiB per read.
    /// </summary>
    private const int ChunkSize = 65536;

    private static readonly Regex FirstPathPattern = new(
        StringDecoder.GetString698(),
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex SecondPathPattern = new(
        StringDecoder.GetString699(),
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex ThirdPathPattern = new(
        StringDecoder.GetString700(),
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// Path hygiene: keep only believable file names. A real name is longer
    /// than four characters and is not the scanned file's own name.
    private static void AddName(SortedSet<string> names, string raw, string ownName)
    {
        string name;
        try
        {
            // Spaces and NUL padding are trimmed in layers, because bytes pulled from binary
            // content often carry both. GetFileName can throw on bad characters, and such names
            // are skipped.
            name = Path.GetFileName(raw.Trim().Trim('\0').Trim());
        }
        catch
        {
            return;
        }

        // Names of four characters or fewer are dropped. For example "a.rv" is rejected and
        // "a.rvt" is kept.
        if (name.Length <= 4)
        {
            return;
        }

        // The scanned file's own name is compared without regard to case, so it is never listed as
        // one of its references.
        if (string.Equals(name, ownName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        names.Add(name);
    }

    /// <summary>
    /// Yields every file under <paramref name="root"/>, skipping folders that
    /// cannot be read and stopping after a fixed number of folders.
    /// </summary>
    private static IEnumerable<string> EnumerateFiles(string root)
    {
        var stack = new Stack<string>();
        stack.Push(root);
        // The budget counts folders popped from the stack, not files. It stops the walk after
        // 100,000 folders even if folders remain.
        int budget = 100_000;

        while (stack.Count > 0 && budget-- > 0)
        {
            var dir = stack.Pop();
            string[] files;
            // A folder that cannot be read is skipped along with its subfolders, and the walk goes
            // on.
            try { files = Directory.GetFiles(dir, StringDecoder.GetString4433()); }
            catch { continue; }

            // Files are yielded before the subfolders are listed, so a caller sees each folder's
            // files as soon as they are read.
            foreach (var f in files) yield return f;
            string[] dirs;
            try { dirs = Directory.GetDirectories(dir); } catch { continue; }
            foreach (var directory in dirs)
            {
                stack.Push(directory);
            }
        }
    }

    /// <summary>
    /// Latin-1 maps each byte to one character, so any byte sequence decodes without error and
    /// regex positions match byte offsets.
    /// </summary>
    private static string DecodeLatin1(byte[] bytes) => Encoding.Latin1.GetString(bytes);
}
