/*
 * Builds one HTML string for a view dependencies report from a list of view rows. It first derives
 * the placed-view and dependent-view totals, then writes the header, the hero with an optional
 * verdict and four KPI tiles, the optional type summary and templates tables, the optional
 * per-view table and the footer. Encode, FormatNumber, JoinList and Css come from the rest of the
 * partial class. Everything goes into a single StringBuilder in code order, so the page's sections
 * appear in exactly that order.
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
    /// The view dependencies report: the counts, then as asked a summary by view type (with the
    /// templates and the views that use them) and the table of the views with their sheets, dependent
    /// views, template and the elements each owns. With sheets, a view is marked ok when it is on a
    /// sheet and warn when it is on none. Text is encoded here.
    /// </summary>
    public static string BuildViewReport(string title, string modelTitle, string logoBase64, int sheetCount,
        bool sheets, bool dependents, bool summary, bool templates, bool details,
        IList<(string Name, string Type, IList<string> Sheets, string Template, IList<string> Dependents, int Owned)> rows)
    {
        // A view counts as placed when it has at least one sheet; rows with 3, 0 and 1 sheets give
        // 2.
        int placed = rows.Count(r => r.Sheets.Count > 0);
        // Sums list lengths, so a dependent view listed under two views is counted twice.
        int dependentCount = rows.Sum(r => r.Dependents.Count);
        // Null or empty input gives an empty string, which the checks below use to leave out both
        // the watermark and the header image.
        string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;
        var sb = new StringBuilder();
        sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)} - {Encode(modelTitle)}</title><style>{Css}</style></head><body>");
        if (logo.Length > 0) sb.Append($"<div class=\"wm\" style=\"background-image:url('{logo}')\"></div>");
        sb.Append("<div class=\"page\"><header><div class=\"logo\">");
        if (logo.Length > 0) sb.Append($"<img src=\"{logo}\" alt=\"\">");
        sb.Append($"<div><div class=\"logo-text\">{Encode(title)}</div><div class=\"logo-sub\">{Encode(modelTitle)}</div></div></div>")
          .Append($"<div class=\"header-right\"><span class=\"badge-type\">Report</span><span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>")
          .Append($"<div class=\"hero\"><div><h1>{Encode(modelTitle)}</h1><p>{FormatNumber(rows.Count)} view(s)</p>");
        // The verdict is good only when every view is placed; with no rows at all, 0 of 0 also
        // counts as good.
        if (sheets)
            sb.Append($"<div class=\"verdict {(placed == rows.Count ? "good" : "warn")}\">{FormatNumber(placed)} of {FormatNumber(rows.Count)} view(s) are on a sheet.</div>");
        sb.Append("</div><div class=\"kpi-row\">");
        // Four tiles in fixed order; sheetCount is passed in rather than derived from the rows.
        foreach (var (value, label) in new[] { (rows.Count, "Views"), (placed, "On sheets"), (dependentCount, "Dependent views"), (sheetCount, "Sheets") })
            sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{FormatNumber(value)}</div><div class=\"kpi-label\">{label}</div></div>");
        sb.Append("</div></div><div class=\"content\">");

        if (summary)
        {
            sb.Append("<div class=\"section-title\">By view type</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>Type</th>")
              .Append("<th class=\"td-num\">Views</th><th class=\"td-num\">On sheets</th><th class=\"td-num\">Dependent views</th></tr></thead><tbody>");
            // Grouping uses the exact type text but sorting ignores case, so "Plan" and "plan"
            // become two adjacent rows.
            foreach (var type in rows.GroupBy(r => r.Type).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                sb.Append($"<tr><td class=\"td-name\">{Encode(type.Key)}</td><td class=\"td-num\">{FormatNumber(type.Count())}</td>")
                  .Append($"<td class=\"td-num\">{FormatNumber(type.Count(r => r.Sheets.Count > 0))}</td><td class=\"td-num\">{FormatNumber(type.Sum(r => r.Dependents.Count))}</td></tr>");
            sb.Append("</tbody></table></div>");
            // The templates table sits inside the summary branch, so templates without summary
            // writes nothing.
            if (templates)
            {
                sb.Append("<div class=\"section-title\">Templates</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>Template</th><th>Views that use it</th></tr></thead><tbody>");
                // Rows with a null or empty template are skipped. Names are encoded before
                // JoinList, so JoinList receives already-encoded text.
                foreach (var template in rows.Where(r => !string.IsNullOrEmpty(r.Template)).GroupBy(r => r.Template).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                    sb.Append($"<tr><td class=\"td-name\">{Encode(template.Key)}</td><td>{JoinList(template.Select(r => Encode(r.Name)).ToList())}</td></tr>");
                sb.Append("</tbody></table></div>");
            }
        }

        if (details)
        {
            // Header cells must match the row cells written below: sheets adds two columns (the
            // sheet list and the status badge) and dependents adds one.
            sb.Append("<div class=\"section-title\">Views</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>View</th><th>Type</th>")
              .Append(sheets ? "<th>Sheets</th>" : "").Append(dependents ? "<th>Dependent views</th>" : "")
              .Append("<th>Template</th><th class=\"td-num\">Owned elements</th>").Append(sheets ? "<th></th>" : "").Append("</tr></thead><tbody>");
            foreach (var row in rows)
            {
                sb.Append($"<tr><td class=\"td-name\">{Encode(row.Name)}</td><td class=\"td-extra\">{Encode(row.Type)}</td>");
                if (sheets) sb.Append($"<td>{JoinList(row.Sheets.Select(Encode).ToList())}</td>");
                if (dependents) sb.Append($"<td>{JoinList(row.Dependents.Select(Encode).ToList())}</td>");
                sb.Append($"<td class=\"td-extra\">{Encode(row.Template)}</td><td class=\"td-num\">{FormatNumber(row.Owned)}</td>");
                // Status cell, written last to match the empty header cell added for sheets.
                if (sheets) sb.Append(row.Sheets.Count > 0 ? "<td><span class=\"o o-ok\">On sheet</span></td>" : "<td><span class=\"o o-warn\">No sheet</span></td>");
                sb.Append("</tr>");
            }
            sb.Append("</tbody></table></div>");
        }
        // Closes the content div opened before the sections and the page div opened in the header.
        sb.Append($"</div><footer>{Encode(title)} &middot; {Encode(modelTitle)}</footer></div></body></html>");
        return sb.ToString();
    }
}
