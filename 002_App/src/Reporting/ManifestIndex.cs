/*
 * Maps normalised file names to a code and title pair, with a version and label alongside.
 * NormalizeFileName reduces any path to a lower-cased file name with the TagNoise pattern removed.
 * ResolveEntry applies the same normalisation to a query, trying the full name before the name
 * without extension. ParseFile splits CSV text into rows, and LooksLikeHeader, FindColumn and
 * Field read cells from those rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Resources;

namespace Reporting;

/// Index from a normalised file name to its code and title, read from a CSV file.
public sealed class ManifestIndex
{
    /// <summary>
    /// Ordinal comparison, so keys must already be normalised; ResolveEntry normalises each query
    /// the same way.
    /// </summary>
    private readonly Dictionary<string, (string Code, string Title)> _byOldName =
        new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _coordinators = new(StringComparer.Ordinal);

    private int _version;
    private string _label = StringDecoder.GetString642();

    /// Recognised filename extensions.
    private static readonly string[] KnownExtensions = new[]
    {
        StringDecoder.GetString60(), StringDecoder.GetString644(), StringDecoder.GetString645(),
        StringDecoder.GetString62(), StringDecoder.GetString646()
    };

    /// Noise removed from a lower-cased file name so it matches its CSV row.
    private static readonly Regex TagNoise = new(
        StringDecoder.GetString643(),
        RegexOptions.Compiled);

    public int GetVersion() => _version;

    private void SetVersion(int value) => _version = value;

    public string GetLabel() => _label;

    private void SetLabel(string value) => _label = value;

    public bool IsEmpty() => _byOldName.Count == 0;

    /// <summary>
    /// Reduces a path to its lower-cased file name with the tag noise removed.
    /// </summary>
    public static string NormalizeFileName(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return StringDecoder.GetString18();
        }

        // Backslashes become slashes so both separator styles are cut: "C:\dir\Plan.PDF" keeps
        // "Plan.PDF".
        string name = text.Trim().Replace('\\', '/');
        int slash = name.LastIndexOf('/');
        if (slash >= 0)
        {
            name = name.Substring(slash + 1);
        }

        // Lower-casing comes first because TagNoise is built without IgnoreCase; the final Trim
        // clears any spaces left at the edges.
        name = TagNoise.Replace(name.ToLowerInvariant(), StringDecoder.GetString52());
        return name.Trim();
    }

    /// <summary>
    /// Looks up a file by its full name, then by its name without extension.
    /// </summary>
    public (string Code, string Title) ResolveEntry(string name)
    {
        if (IsEmpty() || string.IsNullOrWhiteSpace(name))
        {
            return (StringDecoder.GetString18(), StringDecoder.GetString18());
        }

        if (_byOldName.TryGetValue(NormalizeFileName(name), out var entry))
        {
            return entry;
        }

        // Fallback on the stem: if "plan.pdf" is absent, "plan" is tried; a stem that normalises
        // to nothing is not looked up.
        string stem = NormalizeFileName(Path.GetFileNameWithoutExtension(name));
        if (stem.Length > 0 && _byOldName.TryGetValue(stem, out entry))
        {
            return entry;
        }

        return (StringDecoder.GetString18(), StringDecoder.GetString18());
    }

    /// <summary>
    /// Reads a CSV file into rows of fields, honouring RFC 4180 quoting and
    /// doubled-quote escapes.
    /// </summary>
    private static List<string[]> ParseFile(string path)
    {
        var text = File.ReadAllText(path, Encoding.UTF8);
        var rows = new List<string[]>();
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    // A doubled quote inside a quoted field yields one quote and skips the second,
                    // so "a""b" reads as a"b.
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        // Quotes only toggle state, so text around them joins the same field:
                        // a"b,c"d reads as one field, ab,cd.
                        quoted = false;        // closing quote
                    }
                }
                else
                {
                    field.Append(c);
                }

                continue;
            }

            switch (c)
            {
                // Carriage returns are dropped only outside quotes; inside a quoted field they are
                // kept.
                case '\r': continue;                 // normalise CRLF
                case '"': quoted = true; continue;   // opening quote
                case ',':
                    fields.Add(field.ToString()); field.Clear(); break;
                // A newline ends the row, so a blank line gives a row with one empty field.
                case '\n': fields.Add(field.ToString()); field.Clear(); rows.Add(fields.ToArray()); fields.Clear(); break;
                default: field.Append(c); break;
            }
        }

        // Flushes a last row that lacks a trailing newline; when the text ends in a newline, both
        // buffers are empty and no extra row is added.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            rows.Add(fields.ToArray());
        }

        // Strip a byte-order mark if the exporter emitted one.
        if (rows.Count > 0 && rows[0].Length > 0)
        {
            rows[0][0] = rows[0][0].TrimStart('\uFEFF');
        }

        return rows;
    }

    /// <summary>
    /// Treats the row as a header when any of its first three cells, normalised like a file name,
    /// equals one of four fixed names.
    /// </summary>
    private static bool LooksLikeHeader(string[] cells) =>
        cells.Take(3).Any(cell =>
        {
            string name = NormalizeFileName(cell);
            return name == StringDecoder.GetString1165() || name == StringDecoder.GetString4423() ||
                   name == StringDecoder.GetString2413() || name == StringDecoder.GetString2437();
        });

    private static int FindColumn(string[] cells, Func<string, bool> match)
    {
        for (int i = 0; i < cells.Length; i++)
        {
            // Cells are trimmed and lower-cased before matching, and null cells are replaced by
            // the GetString18 value. The first match wins, and -1 means no column matched.
            if (match((cells[i] ?? StringDecoder.GetString18()).Trim().ToLowerInvariant()))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Any index outside the row, including -1 from FindColumn, reads as the GetString18 value
    /// rather than throwing.
    /// </summary>
    private static string Field(string[] cells, int index) =>
        index < 0 || index >= cells.Length ? StringDecoder.GetString18() : (cells[index] ?? StringDecoder.GetString18()).Trim();
}
