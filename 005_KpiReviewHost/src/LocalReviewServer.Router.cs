/*
 * Answers HTTP requests on the loopback address with an index page, resources and JSON endpoints
 * built around one imported workbook and its report. Start binds a prefix and starts AcceptLoop,
 * which gives every accepted request its own Handle task. Handle answers 403 unless IsAuthorized
 * passes, then hands the trimmed path to Route, which falls back to ReadResource or 404.
 * ImportWorkbook sets lastFile and lastReport, which the download, save, open and show routes
 * read; busyCount stays raised while an import or save runs.
 */
using System.IO;
using System.Net;
using App.Strings;
using Reporting2;

namespace KpiReviewHost
{

public sealed partial class LocalReviewServer
{
    /// <summary>Listens on a free loopback port and returns the page URL carrying the token.</summary>
    public string Start()
    {
        var prefix = "http://" + IPAddress.Loopback + ":" + FindFreePort() + "/";
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(AcceptLoop);
        return prefix + "?" + StringTable.GetString14() + "=" + token;
    }

    async Task AcceptLoop()
    {
        while (!cancellation.IsCancellationRequested)
        {
            HttpListenerContext context;
            // Any exception from GetContextAsync ends the loop, after which no further request is
            // accepted.
            try { context = await listener.GetContextAsync(); } catch { return; /* stopped */ }
            // Requests are not awaited here, so several Handle calls can run at once over the
            // shared fields.
            _ = Task.Run(() => Handle(context));
        }
    }

    async Task Handle(HttpListenerContext context)
    {
        // Set before the authorization check, so refused requests also count as activity.
        LastRequestTime = DateTime.Now;
        try
        {
            if (!IsAuthorized(context)) { await WriteResponse(context, 403, StringTable.GetString28(), new byte[0]); return; }
            // Slashes are trimmed from both ends, e.g. "/a/" becomes "a" and "/" becomes empty,
            // which Route serves as the index page.
            await Route(context, context.Request.Url.AbsolutePath.Trim('/'));
        }
        catch (Exception exception) { try { await WriteError(context, exception); } catch { /* client gone */ } }
    }

    async Task Route(HttpListenerContext context, string route)
    {
        if (route.Length == 0) { await WriteResponse(context, 200, GetContentType(StringTable.GetString17()), GetIndexPage()); return; }
        if (route == StringTable.GetString37())
        {
            await WriteJson(context, new AppSettings { App = AppConstants.AppTitle, ReportsDir = GetDataDirectory(), LastFile = lastFile, LastReport = lastReport });
            return;
        }
        if (route == StringTable.GetString38()) { await ImportWorkbook(context); return; }
        if (route == StringTable.GetString39()) { await WriteResponse(context, 200, GetContentType(lastReport), File.ReadAllBytes(lastReport)); return; }
        if (route == StringTable.GetString40()) { await WriteJson(context, SaveReport()); return; }
        if (route == StringTable.GetString41()) { OpenFile(lastReport); await WriteJson(context, new OkResponse()); return; }
        if (route == StringTable.GetString42()) { ShowInExplorer(lastReport); await WriteJson(context, new OkResponse()); return; }
        var resource = ReadResource(route);
        if (resource == null) { await WriteResponse(context, 404, StringTable.GetString28(), new byte[0]); return; }
        await WriteResponse(context, 200, GetContentType(route), resource);
    }

    /// <summary>Stores the posted workbook, builds its KPI dashboard and writes it to the report path.</summary>
    async Task ImportWorkbook(HttpListenerContext context)
    {
        var body = await ReadJsonBody(context);
        Interlocked.Increment(ref busyCount);
        try
        {
            Directory.CreateDirectory(GetDataDirectory());
            // The client's file name is passed through SanitizeFileName before joining the data
            // directory; WriteAllBytes replaces any file of that name.
            var path = Path.Combine(GetDataDirectory(), SanitizeFileName(body.GetProperty(StringTable.GetString43()).GetString()));
            File.WriteAllBytes(path, Convert.FromBase64String(body.GetProperty(StringTable.GetString44()).GetString()));
            var sheet = WorkbookImport.Import(path);
            // A workbook with no items is answered with Ok false and one message, leaving lastFile
            // and lastReport unchanged.
            if (!sheet.HasItems)
            {
                var invalid = new ValidationResult { Ok = false };
                invalid.GetMessages().Add(StringTable.GetString45());
                await WriteJson(context, invalid);
                return;
            }
            lastFile = path;
            var report = GetReportPath();
            File.WriteAllText(report, DashboardTemplate.Render(sheet, Path.GetFileName(path)));
            // lastReport changes only after the dashboard is written, so a failed render leaves
            // the earlier report for the other routes.
            lastReport = report;
            await WriteJson(context, new WorkbookExportResult { File = report, Sheet = sheet.SheetName });
        }
        finally { Interlocked.Decrement(ref busyCount); }
    }

    /// <summary>Copies the last report to a place the user picks in the save dialog.</summary>
    SaveResult SaveReport()
    {
        Interlocked.Increment(ref busyCount);
        try
        {
            var chosen = NativeWindowDialog.ShowSaveDialog(lastReport);
            // A null path means the dialog was cancelled and nothing is copied; otherwise an
            // existing file at the chosen path is overwritten.
            if (chosen == null) { return new SaveResult { Ok = false, Cancelled = true }; }
            File.Copy(lastReport, chosen, true);
            return new SaveResult { Path = chosen, Bytes = new FileInfo(chosen).Length };
        }
        finally { Interlocked.Decrement(ref busyCount); }
    }

    static async Task WriteResponse(HttpListenerContext context, int status, string contentType, byte[] body)
    {
        var response = context.Response;
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body, 0, body.Length);
        response.Close();
    }
}

}
