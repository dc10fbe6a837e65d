/*
 * Renders the nested families report as one HTML page. The host grouping is built first from the
 * nested rows. It feeds the "Host families" card and the by-host table, and both appear only when
 * hosts is set. A null nested or families list leaves out its counts, cards and table. An empty
 * list still gets a table.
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
    /// The nested families report: the counts, then as asked the nested families (each with its
    /// model, category, instance count and, with hosts, the host families it sits in), the host
    /// families with the nested families they hold, and the families in use with their instance
    /// counts. A null list leaves its section out. Text is encoded here.
    /// </summary>
    public static string BuildNestedFamilyReport(string title, string modelTitle, string logoBase64, bool hosts,
        IList<(string Source, string Family, string Category, int Count, IList<string> Hosts)> nested,
        IList<(string Source, string Family, string Category, int Instances)> families)
    {
        // Each nested row is spread into one pair per host name, and the pairs are grouped by
        // model and host. Rows A with hosts H1 and H2 and B with H1, in one model, give H1: A, B
        // and H2: A. Grouping is case-sensitive while the host sort ignores case, so "H1" and "h1"
        // stay apart but sort together.
        var byHost = (nested ?? []).SelectMany(r => r.Hosts.Select(h => (Host: h, Nested: r)))
            .GroupBy(p => (p.Nested.Source, p.Host)).OrderBy(g => g.Key.Source).ThenBy(g => g.Key.Host, StringComparer.OrdinalIgnoreCase).ToList();
        string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;
        var sb = new StringBuilder();
        sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)} - {Encode(modelTitle)}</title><style>{Css}</style></head><body>");
        if (logo.Length > 0) sb.Append($"<div class=\"wm\" style=\"background-image:url('{logo}')\"></div>");
        sb.Append("<div class=\"page\"><header><div class=\"logo\">");
        if (logo.Length > 0) sb.Append($"<img src=\"{logo}\" alt=\"\">");
        sb.Append($"<div><div class=\"logo-text\">{Encode(title)}</div><div class=\"logo-sub\">{Encode(modelTitle)}</div></div></div>")
          .Append($"<div class=\"header-right\"><span class=\"badge-type\">Report</span><span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>")
          .Append($"<div class=\"hero\"><div><h1>{Encode(modelTitle)}</h1>");
        // The hero line appears only with a nested list, and counts instances as the sum of Count.
        if (nested != null) sb.Append($"<p>{FormatNumber(nested.Sum(r => r.Count))} nested instance(s) of {FormatNumber(nested.Count)} nested family(ies)</p>");
        sb.Append("</div><div class=\"kpi-row\">");
        // Cards are added in a fixed order, each only when its input is present. With no nested
        // list, hosts set and 12 families, only "Host families" and "Families in use" appear.
        var kpis = new List<(int, string)>();
        if (nested != null) kpis.AddRange(new[] { (nested.Sum(r => r.Count), "Nested instances"), (nested.Count, "Nested families") });
        if (hosts) kpis.Add((byHost.Count, "Host families"));
        if (families != null) kpis.Add((families.Count, "Families in use"));
        foreach (var (value, label) in kpis)
            sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{FormatNumber(value)}</div><div class=\"kpi-label\">{label}</div></div>");
        sb.Append("</div></div><div class=\"content\">");

        if (nested != null)
        {
            sb.Append("<div class=\"section-title\">Nested families</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>Nested family</th><th>Category</th><th>Model</th>")
              .Append("<th class=\"td-num\">Instances</th>").Append(hosts ? "<th>Host families</th>" : "").Append("</tr></thead><tbody>");
            foreach (var row in nested)
            {
                sb.Append($"<tr><td class=\"td-name\">{Encode(row.Family)}</td><td class=\"td-extra\">{Encode(row.Category)}</td><td class=\"td-extra\">{Encode(row.Source)}</td>")
                  .Append($"<td class=\"td-num\">{FormatNumber(row.Count)}</td>");
                // The host column exists only when hosts is set, which is why the empty row below
                // spans 5 columns instead of 4.
                if (hosts) sb.Append($"<td>{JoinList(row.Hosts.Select(Encode).ToList())}</td>");
                sb.Append("</tr>");
            }
            // An empty nested list gives one "None" row instead of an empty table body.
            if (nested.Count == 0) sb.Append($"<tr><td colspan=\"{(hosts ? 5 : 4)}\"><span class=\"o o-skip\">None</span> no nested family instance in the chosen categories.</td></tr>");
            sb.Append("</tbody></table></div>");
        }

        // With hosts set but no host names in any row, this whole section is left out, not shown
        // empty.
        if (hosts && byHost.Count > 0)
        {
            sb.Append("<div class=\"section-title\">By host family</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>Host family</th><th>Model</th><th>Nested families</th></tr></thead><tbody>");
            // A host's nested families are listed in the order their rows appear in the nested
            // list.
            foreach (var host in byHost)
                sb.Append($"<tr><td class=\"td-name\">{Encode(host.Key.Host)}</td><td class=\"td-extra\">{Encode(host.Key.Source)}</td><td>{JoinList(host.Select(p => Encode(p.Nested.Family)).ToList())}</td></tr>");
            sb.Append("</tbody></table></div>");
        }

        if (families != null)
        {
            sb.Append("<div class=\"section-title\">Families in use</div><div class=\"section\"><table class=\"dt\"><thead><tr><th>Family</th><th>Category</th><th>Model</th>")
              .Append("<th class=\"td-num\">Instances</th></tr></thead><tbody>");
            foreach (var row in families)
                sb.Append($"<tr><td class=\"td-name\">{Encode(row.Family)}</td><td class=\"td-extra\">{Encode(row.Category)}</td><td class=\"td-extra\">{Encode(row.Source)}</td>")
                  .Append($"<td class=\"td-num\">{FormatNumber(row.Instances)}</td></tr>");
            sb.Append("</tbody></table></div>");
        }
        // The footer repeats the title and model, both encoded.
        sb.Append($"</div><footer>{Encode(title)} &middot; {Encode(modelTitle)}</footer></div></body></html>");
        return sb.ToString();
    }
}
