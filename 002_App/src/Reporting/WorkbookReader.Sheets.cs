using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Reporting;

public static partial class WorkbookReader {
    /// <summary>One cell as stored: zero-based row and column, cell style position and text.</summary>
    private readonly record struct Cell(int Row, int Column, int Style, string Value);

    /// <summary>Sheet names in workbook order.</summary>
    public static List<string> ReadSheetNames(string path)
    {
        using ZipArchive archive = ZipFile.OpenRead(path);
        return SheetParts(archive).Select(static s => s.Name).ToList();
    }

    /// <summary>
    /// The named sheet's rows, placed by their row and column references, so skipped rows come
    /// back empty and skipped cells as empty text. maxRows 0 reads every row; otherwise only rows
    /// above that index are read. An unknown name gives a sheet without rows. Numbers in a date
    /// style come back as dates.
    /// </summary>
    public static Sheet ReadSheet(string path, string sheetName, int maxRows)
    {
        Sheet sheet = new Sheet { SheetName = sheetName ?? string.Empty };
        using ZipArchive archive = ZipFile.OpenRead(path);
        string part = SheetParts(archive).FirstOrDefault(s => s.Name == sheetName).Path;
        if (part == null)
        {
            return sheet;
        }

        bool[] dateStyles = ReadDateStyles(archive);
        foreach (Cell cell in ReadCells(archive, part, ReadSharedStrings(archive)))
        {
            if (maxRows > 0 && cell.Row >= maxRows)
            {
                break;
            }

            while (sheet.Rows.Count <= cell.Row)
            {
                sheet.Rows.Add(Array.Empty<string>());
            }

            string[] row = sheet.Rows[cell.Row];
            if (row.Length <= cell.Column)
            {
                int length = row.Length;
                Array.Resize(ref row, cell.Column + 1);
                for (int i = length; i < row.Length; i++) row[i] = string.Empty;
                sheet.Rows[cell.Row] = row;
            }

            row[cell.Column] = cell.Style < dateStyles.Length && dateStyles[cell.Style]
                && double.TryParse(cell.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double serial)
                ? DateTime.FromOADate(serial).ToString(serial % 1 == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                : cell.Value;
        }

        return sheet;
    }

    /// <summary>Every cell of every sheet, sheet by sheet in workbook order.</summary>
    private static IEnumerable<Cell> ReadAllCells(ZipArchive archive)
    {
        string[] sharedStrings = ReadSharedStrings(archive);
        return SheetParts(archive).SelectMany(s => ReadCells(archive, s.Path, sharedStrings));
    }

    /// <summary>A whole decimal number, or null for null, empty or other text.</summary>
    private static int? ParseInt(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : null;

    /// <summary>
    /// Sheet names with their part paths, from the workbook part and its relationships. Targets
    /// are relative to the xl folder unless they start with a slash.
    /// </summary>
    private static List<(string Name, string Path)> SheetParts(ZipArchive archive)
    {
        XDocument workbook = LoadPart(archive, "xl/workbook.xml");
        if (workbook == null)
        {
            return [];
        }

        Dictionary<string, string> targets = LoadPart(archive, "xl/_rels/workbook.xml.rels")?.Root
            .Elements(XName.Get("Relationship", PackageRelationshipsNamespace))
            .GroupBy(r => (string)r.Attribute("Id") ?? string.Empty)
            .ToDictionary(g => g.Key, g => (string)g.First().Attribute("Target") ?? string.Empty) ?? new Dictionary<string, string>();
        return workbook.Descendants(XName.Get("sheet", SpreadsheetNamespace))
            .Select(s => targets.TryGetValue((string)s.Attribute(XName.Get("id", RelationshipsNamespace)) ?? string.Empty, out string target)
                ? ((string)s.Attribute("name") ?? string.Empty, target.StartsWith("/") ? target.Substring(1) : "xl/" + target)
                : ((string)s.Attribute("name") ?? string.Empty, null))
            .ToList();
    }

    private static XDocument LoadPart(ZipArchive archive, string name)
    {
        ZipArchiveEntry entry = FindEntry(archive, name);
        if (entry == null)
        {
            return null;
        }

        using Stream stream = entry.Open();
        return XDocument.Load(stream);
    }

    /// <summary>
    /// Cells of one sheet part in document order. A row or cell without a reference follows the
    /// one before it.
    /// </summary>
    private static IEnumerable<Cell> ReadCells(ZipArchive archive, string part, string[] sharedStrings)
    {
        ZipArchiveEntry entry = part == null ? null : FindEntry(archive, part);
        if (entry == null)
        {
            yield break;
        }

        using Stream stream = entry.Open();
        using XmlReader reader = XmlReader.Create(stream);
        int row = -1;
        int column = -1;
        while (reader.Read())
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (reader.LocalName == "row")
            {
                row = ParseInt(reader.GetAttribute("r")) - 1 ?? row + 1;
                column = -1;
            }
            else if (reader.LocalName == "c")
            {
                int index = ColumnIndex(reader.GetAttribute("r"));
                column = index >= 0 ? index : column + 1;
                int style = ParseInt(reader.GetAttribute("s")).GetValueOrDefault();
                yield return new Cell(Math.Max(row, 0), column, style, ReadCellValue(reader, reader.GetAttribute("t") ?? string.Empty, sharedStrings));
            }
        }
    }
}
