/*
 * Checks the local review server that turns a posted review workbook into a KPI dashboard, and the
 * status matching and number formatting that dashboard uses. Workbook builds a minimal xlsx in
 * memory from three parts: a workbook naming one sheet, its relationship file, and a sheet whose
 * rows hold plain cell values. The server test walks one run: it is refused without the token, is
 * served the page, posts the workbook as base64 inside JSON, and reads per-initiator and
 * per-approver figures from the report.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using App.Strings;
using KpiReviewHost;
using Reporting2;
using Resources;

namespace App.Tests;

public class KpiReviewHostTests
{
    /// <summary>A review workbook whose cells use the placeholder value element name, with a title row above the header.</summary>
    static byte[] Workbook(params string[][] rows)
    {
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        string v = StringDecoder.GetString19();
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        {
            void Part(string name, string xml) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(xml); }
            Part("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Reviews\" r:id=\"rId1\"/></sheets></workbook>");
            Part("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Target=\"worksheets/a.xml\"/></Relationships>");
            var data = string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(c => $"<c><{v}>{c}</{v}></c>")) + "</row>"));
            Part("xl/worksheets/a.xml", $"<worksheet xmlns=\"{main}\"><sheetData>{data}</sheetData></worksheet>");
        }
        return buffer.ToArray();
    }

    [Fact]
    public async Task Server_RefusesWithoutToken_ServesPage_BuildsDashboardFromPostedWorkbook()
    {
        var server = new LocalReviewServer("run-token");
        var url = server.Start();
        // Start returns the page URL with the token as its query. Every later request reuses that
        // query, while a request to the bare root shows the refusal.
        var root = url.Substring(0, url.IndexOf('?'));
        var query = url.Substring(url.IndexOf('?'));
        var name = Guid.NewGuid() + ".xlsx";
        string Status(int i) => new[] { StringDecoder.GetString2418(), StringDecoder.GetString2419(), StringDecoder.GetString2421() }[i];
        var workbook = Workbook(
            ["Drawing review log"],
            [StringDecoder.GetString2413(), StringDecoder.GetString37(), StringDecoder.GetString2414(), StringDecoder.GetString2415(), StringDecoder.GetString2416(), StringDecoder.GetString2417()],
            ["A-101", Status(1), "Ann", "Bob", "2024-03-04 09:00", "2024-03-05 09:00"],
            ["", Status(0), "Ann", "Bob", "2024-03-04 09:00", "2024-03-05 09:00"],
            ["a 101", " " + Status(0).ToUpperInvariant(), "ann", "Bob", "2024-03-06 09:00", "2024-03-06 21:00"],
            ["B-201", Status(2), "Dee", "", "2024-03-12 09:00", ""]);
        using var http = new HttpClient();
        // The upload is a JSON object holding the file name and the base64 bytes. The answer's
        // root element is returned so the test can read its ok, sheet, file and error fields.
        async Task<JsonElement> Post(string route, string file, byte[] data) => JsonDocument.Parse(await (await http.PostAsync(root + route + query, new StringContent(JsonSerializer.Serialize(
            new Dictionary<string, string> { [StringTable.GetString43()] = file, [StringTable.GetString44()] = Convert.ToBase64String(data) })))).Content.ReadAsStringAsync()).RootElement;
        try
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await http.GetAsync(root)).StatusCode);
            Assert.Contains("app.js?" + StringTable.GetString14() + "=run-token", await http.GetStringAsync(url));

            var export = await Post(StringTable.GetString38(), name, workbook);
            Assert.True(export.GetProperty("ok").GetBoolean());
            Assert.Equal("Reviews", export.GetProperty("sheet").GetString());
            var report = await http.GetStringAsync(root + StringTable.GetString39() + query);
            // A-101 and a 101, whose initiator is written in two cases, count as one drawing with
            // two rounds, so total is 1 and totalRounds is 2. The row with an empty drawing number
            // adds neither a drawing nor a round.
            Assert.Contains("var INITIATORS=[{\"name\":\"ann\",\"total\":1,\"approved\":1,\"rejected\":0,\"revise\":0,\"open\":0,\"void\":0,\"other\":0,\"resubmitted\":1,\"resubmittedThenApproved\":1,\"totalRounds\":2,\"approvalRate\":100,\"resubmitRate\":100,\"avgRounds\":2}", report);
            // The one approver's two reviews take 24 h and 12 h from start to end, so both median
            // and mean are 18. The row without a drawing number adds no review, and the row
            // without an approver or end time adds no approver.
            Assert.Contains("var APPROVERS=[{\"name\":\"Bob\",\"reviews\":2,\"median\":18,\"avg\":18,\"min\":12,\"max\":24,\"hours\":[12,24]}];var TEAM_MEDIAN=18.00;", report);
            // The answer gives the path where the upload was saved; the file is deleted here and
            // again by name in finally.
            File.Delete(export.GetProperty("file").GetString());

            var notWorkbook = await Post(StringTable.GetString38(), name, [1, 2, 3]);
            // Three bytes that are not a zip archive give ok false with a non-empty error message.
            Assert.False(notWorkbook.GetProperty("ok").GetBoolean());
            Assert.False(string.IsNullOrEmpty(notWorkbook.GetProperty("error").GetString()));
        }
        finally
        {
            server.Stop();
            File.Delete(Path.Combine(LocalReviewServer.GetDataDirectory(), name));
        }
    }

    [Fact]
    public void Dashboard_StatusMatchesAfterNormalising_ElseOther()
    {
        // Matching ignores surrounding spaces, case and an inserted hyphen. A trailing extra
        // letter, or an empty string, gives -1.
        Assert.Equal(1, DashboardTemplate.StatusIndex(" " + StringDecoder.GetString2419().ToUpperInvariant().Insert(3, "-")));
        Assert.Equal(4, DashboardTemplate.StatusIndex(StringDecoder.GetString2422()));
        Assert.Equal(-1, DashboardTemplate.StatusIndex(StringDecoder.GetString2419() + "x"));
        Assert.Equal(-1, DashboardTemplate.StatusIndex(""));
    }

    [Fact]
    public void Classifier_MedianAndHourFormatTheDashboardShows()
    {
        // The median is taken after sorting: 1,3,5,7 gives (3+5)/2 = 4, 1,5,9 gives 5, and no
        // values give 0.
        Assert.Equal(4, Classifier.Median([7, 1, 5, 3]));
        Assert.Equal(5, Classifier.Median([9, 5, 1]));
        Assert.Equal(0, Classifier.Median([]));
        // Larger hour values switch to days and weeks: 36 h shows as 1.5d, 336 h is 14 days and
        // shows as 2wk, and NaN shows as TBD.
        Assert.Equal("12.5h", Classifier.FormatHours(12.5));
        Assert.Equal("1.5d", Classifier.FormatHours(36));
        Assert.Equal("2wk", Classifier.FormatHours(336));
        Assert.Equal("TBD", Classifier.FormatHours(double.NaN));
    }
}
