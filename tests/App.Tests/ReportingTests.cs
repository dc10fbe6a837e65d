/*
 * Writes small files by hand and reads them back: a two-sheet workbook zipped into the temp folder
 * for WorkbookReader, and a six-sector compound file in memory for CompoundFileReader. The last
 * two tests check ValueFormatter.EncodeHtml and NaturalComparer on strings taken from
 * StringDecoder.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Reporting;
using Resources;

namespace App.Tests;

public class ReportingTests
{
    [Fact]
    public void WorkbookReader_ReadsSheetsByNameAndPlacesCellsByReference()
    {
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        // v names the element that wraps each cell's text in the sheets below.
        string v = StringDecoder.GetString19();
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        // The archive is closed at the end of this block, before any reader opens the file.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            void Part(string name, string xml)
            {
                using var w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(xml);
            }
            Part("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" +
                "<sheet name=\"Log\" r:id=\"rId1\"/><sheet name=\"Review\" r:id=\"rId2\"/></sheets></workbook>");
            // The relationships come in reverse order, with one absolute and one relative target,
            // so the sheet names only line up if each sheet is found by its id with both target
            // forms resolved.
            Part("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId2\" Target=\"/xl/worksheets/b.xml\"/><Relationship Id=\"rId1\" Target=\"worksheets/a.xml\"/></Relationships>");
            Part("xl/worksheets/a.xml", $"<worksheet xmlns=\"{main}\"><sheetData><row r=\"1\"><c r=\"A1\"><{v}>x</{v}></c></row></sheetData></worksheet>");
            Part("xl/worksheets/b.xml", $"<worksheet xmlns=\"{main}\"><sheetData>" +
                $"<row r=\"1\"><c r=\"A1\"><{v}>Drawing</{v}></c><c r=\"C1\"><{v}> Status </{v}></c></row>" +
                $"<row r=\"3\"><c r=\"A3\"><{v}>D-101</{v}></c></row></sheetData></worksheet>");
        }
        try
        {
            Assert.Equal(new[] { "Log", "Review" }, WorkbookReader.ReadSheetNames(path));
            // Texts from every sheet come back in sheet order and trimmed, as " Status " shows.
            Assert.Equal(new[] { "x", "Drawing", "Status", "D-101" }, WorkbookReader.ReadCellTexts(path));

            var sheet = WorkbookReader.ReadSheet(path, "Review", 0);
            // Rows are placed by their numbers: the missing row 2 comes back empty, and C1 lands
            // at index 2 with "" filling B.
            Assert.Equal(3, sheet.Rows.Count);
            Assert.Equal(new[] { "Drawing", "", "Status" }, sheet.Rows[0]);
            Assert.Empty(sheet.Rows[1]);
            Assert.Equal(new[] { "D-101" }, sheet.Rows[2]);
            // With 1 instead of 0 as the last argument, only one row comes back.
            Assert.Single(WorkbookReader.ReadSheet(path, "Review", 1).Rows);
            // An unknown sheet gives no rows rather than an exception.
            Assert.Empty(WorkbookReader.ReadSheet(path, "Missing", 0).Rows);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void CompoundFileReader_FollowsTheFatToDirectoryEntries()
    {
        // Chain markers used in the table below.
        const uint end = 0xFFFFFFFE, free = 0xFFFFFFFF;
        // Six 512-byte blocks: the header, then sectors 0 to 4.
        var file = new byte[512 * 6];
        void U32(int offset, uint value) => BitConverter.GetBytes(value).CopyTo(file, offset);
        void U16(int offset, int value) => BitConverter.GetBytes((ushort)value).CopyTo(file, offset);
        void Entry(int sector, int slot, string name, byte type, uint start, uint size)
        {
            // Sector n starts at (n + 1) × 512, and each sector holds four 128-byte directory
            // slots.
            int at = (sector + 1) * 512 + slot * 128;
            Encoding.Unicode.GetBytes(name).CopyTo(file, at);
            // The length counts UTF-16 bytes with a terminator: "Data" gives (4 + 1) × 2 = 10.
            U16(at + 64, (name.Length + 1) * 2);
            file[at + 66] = type;
            U32(at + 116, start);
            U32(at + 120, size);
        }
        new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }.CopyTo(file, 0);
        U16(26, 3); U16(28, 0xFFFE); U16(30, 9); U16(32, 6);
        U32(44, 1); U32(48, 1); U32(56, 4096); U32(60, end); U32(68, end);
        // Of these 109 slots only the first is used, pointing at sector 0, where the table is
        // written.
        for (int i = 0; i < 109; i++) U32(76 + i * 4, i == 0 ? 0 : free);
        // FAT in sector 0; directory chain 1 -> 4; stream chain 2 -> 3.
        uint[] fat = { 0xFFFFFFFD, 4, 3, end, end };
        // Sector 0 holds 128 four-byte entries; those past the five given are set free.
        for (int i = 0; i < 128; i++) U32(512 + i * 4, i < fat.Length ? fat[i] : free);
        Entry(1, 0, "Root Entry", 5, end, 0);
        // Data starts at sector 2 with 600 bytes, more than one 512-byte sector, hence its chain 2
        // to 3; the entry itself sits in sector 4, reached only by following the directory chain
        // from sector 1.
        Entry(4, 0, "Data", 2, 2, 600);

        using (var reader = new CompoundFileReader(new MemoryStream(file), true))
        {
            Assert.True(reader.IsReady());
            // The name is found regardless of case.
            Assert.Equal(600, reader.GetEntrySize("DATA"));
        }

        // Zeroing the first of the eight leading bytes written above makes the file unreadable.
        file[0] = 0;
        using var broken = new CompoundFileReader(new MemoryStream(file), true);
        Assert.False(broken.IsReady());
        // A reader that is not ready reports size 0 instead of throwing.
        Assert.Equal(0, broken.GetEntrySize("Data"));
    }

    [Fact]
    public void EncodeHtml_ReplacesEachMarkupCharacterAndTreatsNullAsEmpty()
    {
        // Null input does not throw; it yields the fixed text expected here.
        Assert.Equal(StringDecoder.GetString18(), ValueFormatter.EncodeHtml(null));
        // The plain "a" passes through, and each of the five input pieces becomes the piece in the
        // same place of the expected string.
        Assert.Equal(
            "a" + StringDecoder.GetString320() + StringDecoder.GetString322() + StringDecoder.GetString324() + StringDecoder.GetString325() + StringDecoder.GetString327(),
            ValueFormatter.EncodeHtml("a" + StringDecoder.GetString319() + StringDecoder.GetString321() + StringDecoder.GetString323() + StringDecoder.GetString197() + StringDecoder.GetString326()));
    }

    [Fact]
    public void NaturalComparer_OrdersDigitRunsByValueAndTextIgnoringCase()
    {
        string digits = StringDecoder.GetString328();
        var names = new List<string> { "b", "A" + digits + "10", "a" + digits + "009", "a" };
        names.Sort(NaturalComparer.Instance);
        // "a" sorts first as a prefix of the longer names; the two middle names order by their
        // trailing number, 9 before 10, whatever the case of their first letter; "b" comes last.
        Assert.Equal(new[] { "a", "a" + digits + "009", "A" + digits + "10", "b" }, names);
    }
}
