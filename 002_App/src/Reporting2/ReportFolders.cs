/*
 * Resolves where a model's report file goes. EnsureFolder picks the configured folder or a default
 * under My Documents and tries to create it. FilePathFor joins that folder with a stem built by
 * ModelStem and cleaned by Sanitize, plus a fixed suffix.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using Resources;

namespace Reporting2;

public static class ReportFolders
{
    private static readonly JsonSerializerOptions jsonOptions = new() { WriteIndented = true };

    public static string DefaultFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        StringDecoder.GetString472(),
        StringDecoder.GetString473(),
        StringDecoder.GetString2477());

    public static string EnsureFolder(string? configured)
    {
        var folder = string.IsNullOrWhiteSpace(configured) ? DefaultFolder : configured.Trim();
        try
        {
            // Creation errors are swallowed, so the folder returned may not exist.
            Directory.CreateDirectory(folder);
        }
        catch
        {
        }

        return folder;
    }

    public static string ModelStem(string? modelName)
    {
        var name = modelName ?? StringDecoder.GetString1165();
        if (name.EndsWith(StringDecoder.GetString60(), StringComparison.OrdinalIgnoreCase))
        {
            // Cuts exactly four characters when the name ends with the GetString60 suffix,
            // compared case-insensitively.
            name = name.Substring(0, name.Length - 4);
        }

        if (name.Length <= 0)
        {
            return StringDecoder.GetString1165();
        }

        return name;
    }

    public static string FilePathFor(string? folder, string? modelName)
    {
        return Path.Combine(EnsureFolder(folder), Sanitize(ModelStem(modelName)) + StringDecoder.GetString2478());
    }

    private static string Sanitize(string name)
    {
        var sb = new StringBuilder();
        foreach (var c in name)
        {
            var keep = char.IsLetterOrDigit(c) || c == '-' || c == '_';
            sb.Append(keep ? c : '_');
        }

        // Letters, digits, '-' and '_' are kept, every other character becomes '_', and then
        // leading and trailing underscores are trimmed: "My Model (1)" becomes "My_Model__1".
        var result = sb.ToString().Trim('_');
        if (result.Length <= 0)
        {
            return StringDecoder.GetString1165();
        }

        return result;
    }

    public static string LabelFor(string? value)
    {
        // The comparison is exact and ordinal; null takes the GetString2479 branch.
        return value == StringDecoder.GetString1409() ? StringDecoder.GetString2480() : StringDecoder.GetString2479();
    }
}
