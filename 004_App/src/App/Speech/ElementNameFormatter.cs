/*
 * Private helpers turn raw or element names into display strings by replacing reserved path
 * characters and whitespace with dots and capping the length. They also cut log text to 70
 * characters plus an ellipsis.
 */
using System.Linq;using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace App.Speech;

/// <summary>
/// Helpers that scrub element names for display and logging.
/// </summary>
internal static class ElementNameFormatter
{
    private const int  MaxLen      = 58;
    private static string CleanName(string? raw)
    {
        // Example: " Wall: Type " becomes ".Wall..Type." here, then "Wall..Type" after the trim.
        string s = Regex.Replace(raw ?? "", @"[\s\\/:\*\?\""<>|\[\]]", ".");
        s = string.Join(".", s.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).Trim('.');
        if (s.Length > MaxLen) s = s[..MaxLen].TrimEnd();
        return s;
    }

    private static string CleanName(Element? e)
    {
        try { return e.Name ?? ""; } catch { return ""; }
    }

    private static string TruncateForLog(string s) =>
        s.Length <= 70 ? s : s[..70] + "…";


}
