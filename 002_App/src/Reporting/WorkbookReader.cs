/*
 * Reads text out of a spreadsheet package, an Open XML zip archive. FindEntry locates a part by
 * name regardless of case or slash style, and ReadSharedStrings loads the shared-string table in
 * index order. ReadDateStyles turns the style list into one date flag per style index.
 * ReadCellValue turns one cell element into text, looking up shared-string indexes in that table;
 * ColumnIndex converts a reference's letters into a zero-based column, ReadCellTexts flattens a
 * workbook's cells to their values, and Sheet holds one sheet's rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Reporting;

public static partial class WorkbookReader {
    /// <summary>
    /// XML namespaces of the SpreadsheetML main part, the officeDocument relationships and the
    /// package relationships, as the Open XML standard defines them.
    /// </summary>
    private const string SpreadsheetNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private const string PackageRelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>
    /// ZipFile.OpenRead throws for a missing or non-zip path. ToList runs the query before the
    /// using declaration disposes the archive; returning the lazy sequence would read from a
    /// disposed archive.
    /// </summary>
    public static List<string> ReadCellTexts(string path)
    {
        using ZipArchive archive = ZipFile.OpenRead(path);
        // Each cell's Value is kept and its position and style are dropped, so the list follows
        // the order ReadAllCells returns cells in across the workbook.
        return ReadAllCells(archive).Select(static c => c.Value).ToList();
    }

    /// <summary>
    /// reader must be positioned on a cell element. ReadSubtree keeps all reading inside that
    /// element, and cellType decides how the collected text is interpreted.
    /// </summary>
    private static string ReadCellValue(XmlReader reader, string cellType, string[] sharedStrings)
    {
        string value = Resources.StringDecoder.GetString18();
        string inlineText = Resources.StringDecoder.GetString18();
        using (XmlReader subtree = reader.ReadSubtree())
        {
            // This first Read lands on the cell element itself, so the loop below sees only what
            // lies inside it.
            subtree.Read();
            while (subtree.Read())
            {
                if (subtree.NodeType == XmlNodeType.Element)
                {
                    if (subtree.LocalName == Resources.StringDecoder.GetString19())
                    {
                        // If several GetString19 elements appear, the last one wins. GetString15
                        // elements instead accumulate in document order.
                        value = subtree.ReadElementContentAsString();
                        continue;
                    }

                    if (subtree.LocalName == Resources.StringDecoder.GetString15())
                    {
                        inlineText += subtree.ReadElementContentAsString();
                    }
                }
            }
        }

        // For this type, value is an index into sharedStrings: "2" returns sharedStrings[2]. "5"
        // against a three-entry table, a negative number, or text for which ParseInt yields no
        // value all return GetString18.
        if (cellType == Resources.StringDecoder.GetString17())
        {
            int? parsed = ParseInt(value);
            int index = parsed.GetValueOrDefault(-1);
            if (index >= 0 && index < sharedStrings.Length)
            {
                return sharedStrings[index];
            }

            return Resources.StringDecoder.GetString18();
        }

        if (cellType == Resources.StringDecoder.GetString20())
        {
            return inlineText.Trim();
        }

        // This type maps two exact raw values, GetString22 to GetString25 and GetString23 to
        // GetString24. Any other value is returned trimmed.
        if (cellType == Resources.StringDecoder.GetString21())
        {
            if (!(value == Resources.StringDecoder.GetString22()))
            {
                if (!(value == Resources.StringDecoder.GetString23()))
                {
                    return value.Trim();
                }

                return Resources.StringDecoder.GetString24();
            }

            return Resources.StringDecoder.GetString25();
        }

        if (cellType == Resources.StringDecoder.GetString26())
        {
            return value.Trim();
        }

        // An unknown or missing type prefers the GetString19 value and falls back to the inline
        // text.
        return ((value.Length > 0) ? value : inlineText).Trim();
    }

    /// <summary>
    /// A missing part yields an empty array, so every shared-string index is then out of range.
    /// Each GetString42 element becomes one entry, made of all its GetString15 text joined and
    /// trimmed, and its position in the array is the index cells refer to.
    /// </summary>
    private static string[] ReadSharedStrings(ZipArchive archive)
    {
        ZipArchiveEntry zipArchiveEntry = FindEntry(archive, Resources.StringDecoder.GetString41());
        if (zipArchiveEntry == null)
        {
            return Array.Empty<string>();
        }

        List<string> list = new List<string>();
        using (Stream stream = zipArchiveEntry.Open())
        {
            foreach (XElement entry in XDocument.Load(stream).Descendants(XName.Get(Resources.StringDecoder.GetString42(), Resources.StringDecoder.GetString35())))
            {
                IEnumerable<string> texts = entry.Descendants(XName.Get(Resources.StringDecoder.GetString15(), Resources.StringDecoder.GetString35()))
                                           .Select(static c => c.Value);
                list.Add(string.Concat(texts).Trim());
            }

            return list.ToArray();
        }
    }

    /// <summary>
    /// Returns one flag per child of the first GetString47 element, in child order, or an empty
    /// array when the part or that element is absent. Custom format codes are gathered by id first;
    /// a code without a usable id is ignored, and a repeated id keeps its last code.
    /// </summary>
    private static bool[] ReadDateStyles(ZipArchive archive)
    {
        ZipArchiveEntry zipArchiveEntry = FindEntry(archive, Resources.StringDecoder.GetString43());
        if (zipArchiveEntry == null)
        {
            return Array.Empty<bool>();
        }

        using Stream stream = zipArchiveEntry.Open();
        XDocument xDocument = XDocument.Load(stream);
        Dictionary<int, string> formatCodes = new Dictionary<int, string>();
        foreach (XElement item in xDocument.Descendants(XName.Get(Resources.StringDecoder.GetString44(), Resources.StringDecoder.GetString35())))
        {
            int? parsed = ParseInt(item.Attribute(Resources.StringDecoder.GetString45())?.Value);
            int formatId = parsed.GetValueOrDefault(-1);
            if (formatId >= 0)
            {
                formatCodes[formatId] = (item.Attribute(Resources.StringDecoder.GetString46())?.Value ?? Resources.StringDecoder.GetString18());
            }
        }

        XElement xElement = xDocument.Descendants(XName.Get(Resources.StringDecoder.GetString47(), Resources.StringDecoder.GetString35())).FirstOrDefault();
        if (xElement == null)
        {
            return Array.Empty<bool>();
        }

        List<bool> list = new List<bool>();
        foreach (XElement format in xElement.Elements(XName.Get(Resources.StringDecoder.GetString48(), Resources.StringDecoder.GetString35())))
        {
            int? parsed = ParseInt(format.Attribute(Resources.StringDecoder.GetString45())?.Value);
            // A child without a usable id gets 0, which lies outside both date ranges.
            int formatId = parsed.GetValueOrDefault();
            // Ids 14–22 and 45–47 count as dates outright. Any other id is a date only if its
            // gathered code passes IsDateFormat, so an id with no gathered code is not a date.
            bool isDate = (formatId >= 14 && formatId <= 22) || (formatId >= 45 && formatId <= 47);
            if (!isDate && formatCodes.TryGetValue(formatId, out string code))
            {
                isDate = IsDateFormat(code);
            }

            list.Add(isDate);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Scans a format code for y, d, h, s or m in either case, outside double-quoted text and
    /// square brackets, and stops at the first hit. "yyyy-mm" is a date; "[Red]0.00" and "General"
    /// are not, and neither is a code whose only d sits between double quotes.
    /// </summary>
    private static bool IsDateFormat(string format)
    {
        bool inQuotes = false;
        bool inBrackets = false;
        for (int i = 0; i < format.Length; i++)
        {
            switch (format[i])
            {
                case '"':
                    inQuotes = !inQuotes;
                    break;
                case '[':
                    inBrackets = true;
                    break;
                case ']':
                    inBrackets = false;
                    break;
                default:
                    {
                        if (inQuotes || inBrackets)
                        {
                            break;
                        }

                        switch (format[i])
                        {
                            case 'y':
                            case 'Y':
                            case 'd':
                            case 'D':
                            case 'h':
                            case 'H':
                            case 's':
                            case 'S':
                                return true;
                        }

                        if (format[i] == 'm' || format[i] == 'M')
                        {
                            return true;
                        }

                        break;
                    }
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the leading letters of a reference as a base-26 number where A is 1, in either case,
    /// stopping at the first non-letter. "A1" gives 0 and "AB12" gives 1*26+2-1 = 27. Null, empty,
    /// or a reference that starts with a non-letter gives -1.
    /// </summary>
    private static int ColumnIndex(string reference)
    {
        if (string.IsNullOrEmpty(reference))
        {
            return -1;
        }

        int index = 0;
        int letters = 0;
        for (int i = 0; i < reference.Length; i++)
        {
            char c = reference[i];
            if (c >= 'A' && c <= 'Z')
            {
                index = index * 26 + (c - 65 + 1);
                letters++;
                continue;
            }

            if (c >= 'a' && c <= 'z')
            {
                index = index * 26 + (c - 97 + 1);
                letters++;
                continue;
            }

            break;
        }

        if (letters != 0)
        {
            return index - 1;
        }

        return -1;
    }

    /// <summary>
    /// Backslashes in entry names become forward slashes and case is ignored before comparing. The
    /// first match is returned, or null when there is none.
    /// </summary>
    private static ZipArchiveEntry FindEntry(ZipArchive archive, string name)
    {
        using IEnumerator<ZipArchiveEntry> enumerator = archive.Entries.GetEnumerator();
        while (enumerator.MoveNext())
        {
            ZipArchiveEntry current = enumerator.Current;
            if (string.Equals(current.FullName.Replace('\\', '/'), name, StringComparison.OrdinalIgnoreCase))
            {
                return current;
            }
        }

        return null;
    }

    /// <summary>
    /// One sheet's name and its rows of cell text; rows may differ in length.
    /// </summary>
    public sealed class Sheet
    {
        public string SheetName { get; set; } = Resources.StringDecoder.GetString18();


        public List<string[]> Rows { get; } = new List<string[]>();


        /// <summary>
        /// The length of the longest row, or 0 with no rows: rows of 3 and 5 cells give 5. It is
        /// recomputed on every read.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                if (Rows.Count != 0)
                {
                    return Rows.Max(static row => row.Length);
                }

                return 0;
            }
        }
    }
}
