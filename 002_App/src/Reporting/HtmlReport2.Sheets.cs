/*
 * Renders the on-which-sheet report as one HTML page. The placed count and the distinct sheet
 * count are taken first. They feed the verdict and the four cards. Then each picked element
 * becomes one row listing its sheet and view pairs. The legend note is written only when asked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Reporting;

public static partial class HtmlReport2
{
    /// <summary>
    /// The on-which-sheet report: one table row per picked element with the sheets whose placed views
    /// show it (each with the view, and the sheet's revision when one is given), marked ok when it is
    /// on a sheet and skip when it is on none. The legend explains the marks. Text is encoded here.
    /// </summary>
    public static string BuildSheetReport(string title, string modelTitle, string logoBase64, bool legend,
        IList<(long Id, string Name, string Category, string Level, IList<(string Sheet, string Revision, string View)> Sheets)> rows)
    {
        // An element counts as placed when it has at least one sheet entry, whatever the number of
        // entries.
        int placed = rows.Count(r => r.Sheets.Count > 0);
        // Sheets are counted by distinct name across all rows: one sheet that shows two elements
        // through two views counts once.
        int sheets = rows.SelectMany(r => r.Sheets.Select(s => s.Sheet)).Distinct().Count();
        string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;
        var sb = new StringBuilder();
        sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)} - {Encode(modelTitle)}</title><style>{Css}</style></head><body>");
        if (logo.Length > 0) sb.Append($"<div class=\"wm\" style=\"background-image:url('{logo}')\"></div>");
        sb.Append("<div class=\"page\"><header><div class=\"logo\">");
        if (logo.Length > 0) sb.Append($"<img src=\"{logo}\" alt=\"\">");
        // The verdict is "good" only when every row is placed; with no rows, 0 equals 0, so it is
        // also "good".
        sb.Append($"<div><div class=\"logo-text\">{Encode(title)}</div><div class=\"logo-sub\">{Encode(modelTitle)}</div></div></div>")
          .Append($"<div class=\"header-right\"><span class=\"badge-type\">Report</span><span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>")
          .Append($"<div class=\"hero\"><div><h1>{Encode(modelTitle)}</h1><p>{FormatNumber(rows.Count)} element(s) picked</p>")
          .Append($"<div class=\"verdict {(placed == rows.Count ? "good" : "warn")}\">{FormatNumber(placed)} of {FormatNumber(rows.Count)} element(s) appear on a sheet.</div></div><div class=\"kpi-row\">");
        // "On no sheet" is derived as rows minus placed rather than counted, so the two cards
        // always add up to "Elements".
        foreach (var (value, label) in new[] { (rows.Count, "Elements"), (placed, "On sheets"), (rows.Count - placed, "On no sheet"), (sheets, "Sheets") })
            sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{FormatNumber(value)}</div><div class=\"kpi-label\">{label}</div></div>");
        sb.Append("</div></div><div class=\"content\">");
        if (legend)
            sb.Append("<div class=\"note\"><span class=\"o o-ok\">On sheets</span> a view placed on the sheet shows the element; ")
              .Append("<span class=\"o o-skip\">No sheet</span> no view placed on a sheet shows it.</div>");
        sb.Append("<div class=\"section-title\">Elements</div><div class=\"section\"><table class=\"dt\"><thead><tr><th class=\"td-num\">Id</th>")
          .Append("<th>Family / type</th><th>Category</th><th>Level</th><th>Sheets (view)</th><th></th></tr></thead><tbody>");
        foreach (var row in rows)
        {
            // Each entry reads "sheet (view)", plus " rev R" when a revision is given; a null or
            // empty revision adds nothing. For example: "A101 (Level 1) rev B".
            var entries = row.Sheets.Select(s => Encode(s.Sheet) + " (" + Encode(s.View) + ")" + (string.IsNullOrEmpty(s.Revision) ? "" : " rev " + Encode(s.Revision))).ToList();
            // The ok badge shows the number of sheet and view entries, so one sheet reached
            // through two views shows 2.
            sb.Append($"<tr><td class=\"td-num\">{row.Id.ToString(CultureInfo.InvariantCulture)}</td><td class=\"td-name\">{Encode(row.Name)}</td>")
              .Append($"<td class=\"td-extra\">{Encode(row.Category)}</td><td class=\"td-extra\">{Encode(row.Level)}</td><td>{JoinList(entries)}</td>")
              .Append(entries.Count > 0 ? $"<td><span class=\"o o-ok\">{FormatNumber(entries.Count)}</span></td></tr>" : "<td><span class=\"o o-skip\">No sheet</span></td></tr>");
        }
        sb.Append($"</tbody></table></div></div><footer>{Encode(title)} &middot; {Encode(modelTitle)}</footer></div></body></html>");
        return sb.ToString();
    }
}
