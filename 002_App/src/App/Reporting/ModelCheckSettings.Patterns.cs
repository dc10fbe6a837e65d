namespace App.Reporting;

public sealed partial class ModelCheckSettings
{
    /// <summary>
    /// The entries of a user pattern spec: split at commas and semicolons, trimmed, blanks dropped.
    /// "|" stays inside an entry, where MatchesPattern reads it as alternation.
    /// </summary>
    private static IEnumerable<string> UserPatterns(string spec) =>
        (spec ?? "").Split([',', ';']).Select(s => s.Trim()).Where(s => s.Length > 0);
}
