/*
 * Static helpers shape strings for reports. They fit text to column widths, derive short keys,
 * write escaped CSV rows, and group labels in a dictionary-backed index where entries without a
 * key or label share one fallback key.
 */
using System.Text;

namespace Reporting;

public static class TextUtils
{
    private const string SeparatorLine = "==============================================================================";
    public const string UnassignedLabel = "Unassigned";

    /// <summary>
    /// Null becomes the GetString18 string. Text that fits is right-padded to exactly width
    /// characters. Longer text keeps width minus one characters and then gets the GetString53
    /// suffix, and a width of 1 takes a plain prefix.
    /// </summary>
    private static string PadOrTruncate(string text, int width) { if (text == null) { text = Resources.StringDecoder.GetString18(); } if (text.Length <= width) { return text.PadRight(width); } if (width > 1) { return text.Substring(0, width - 1) + Resources.StringDecoder.GetString53(); } return text.Substring(0, width); }
    /// <summary>
    /// Cuts at the first space after trimming. With no space, the whole trimmed text is returned.
    /// </summary>
    private static string FirstWord(string text) { string trimmed = text.Trim(); int sp = trimmed.IndexOf(' '); if (sp <= 0) { return trimmed; } return trimmed.Substring(0, sp); }

    /// <summary>
    /// Letters and digits are lowercased and every other character becomes an underscore, so '-Ab!'
    /// becomes 'ab' after outer underscores are trimmed. The loop then repeats a replacement until
    /// the GetString528 pattern is gone. A result with no characters left falls back to
    /// GetString530.
    /// </summary>
    private static string ToSlug(string text) { System.Text.StringBuilder sb = new System.Text.StringBuilder(); string slug; string trimmed = text.Trim(); for (int lastIndex = trimmed.Length - 1, j = 0; j <= lastIndex; j++) { char ch = trimmed[j]; sb.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '_'); } slug = sb.ToString().Trim('_'); while (slug.Contains(Resources.StringDecoder.GetString528())) { slug = slug.Replace(Resources.StringDecoder.GetString528(), Resources.StringDecoder.GetString529()); } if (slug.Length == 0) { return Resources.StringDecoder.GetString530(); } return slug; }
    /// <summary>
    /// A cell is quoted when it contains a comma, quote, newline or carriage return. Null cells are
    /// written as GetString18, and every row ends with '\n'.
    /// </summary>
    private static void AppendCsvRow(System.Text.StringBuilder builder, params string[] cells) { for (int i = 0; i < cells.Length; i++) { if (i > 0) { builder.Append(','); } string c = cells[i] ?? Resources.StringDecoder.GetString18(); if (c.AsSpan().IndexOfAny(',', '"', '\n') >= 0 || c.Contains('\r')) { builder.Append('"').Append(c.Replace(Resources.StringDecoder.GetString197(), Resources.StringDecoder.GetString198())).Append('"'); } else { builder.Append(c); } } builder.Append('\n'); }
    private sealed class LabelEntry { public string Key; public string Label; }
    /// <summary>
    /// The entry key is the key, else the label, else the GetString477 fallback that IsUnassigned
    /// tests. The first entry stored under a key is reused, and it takes a label only if it had
    /// none.
    /// </summary>
    private static LabelEntry GetOrAddEntry(string key, string label, ref EntryIndex index) { string entryKey = key.Length > 0 ? key : label.Length > 0 ? label : Resources.StringDecoder.GetString477(); LabelEntry entry; if (!index.Entries.TryGetValue(entryKey, out entry)) { entry = new LabelEntry() { Key = entryKey, Label = label }; index.Entries[entryKey] = entry; } if (entry.Label.Length == 0 && label.Length > 0) { entry.Label = label; } return entry; }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct EntryIndex { public Dictionary<string, LabelEntry> Entries; }
    [System.Serializable]
    private sealed class EntryFilters
    {
        public static readonly EntryFilters Instance = new EntryFilters();
        public static Func<LabelEntry, bool> UnassignedPredicate;
        public static Func<LabelEntry, string> KeySelector;
        internal bool IsUnassigned(LabelEntry x) => x.Key == Resources.StringDecoder.GetString477();
        internal string GetKey(LabelEntry x) => x.Key;
    }
}
