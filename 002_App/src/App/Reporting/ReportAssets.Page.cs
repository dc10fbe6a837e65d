/*
 * Renders the health report as one HTML string: a head with embedded css and scr, a header with an
 * optional logo, a switch row when there are several pages, then each page through AppendPage.
 * Page position is the link between the parts. It decides which page starts visible, which switch
 * button starts marked, and the prefix of every collapsible section id. Percent and ValueClass
 * turn scores and statuses into display text and CSS classes.
 */
using System.Globalization;
using System.Text;

namespace App.Reporting;

public static partial class ReportAssets
{
    /// <summary>Check outcomes as CheckSummary holds them; each is also the CSS class of its pill and card.</summary>
    public const string Pass = "pass";
    public const string Fail = "fail";
    public const string Warn = "warn";
    public const string Skip = "skip";

    /// <summary>The ring's stroke-dasharray in the stylesheet: the length of the whole circle.</summary>
    private const double RingLength = 408;

    /// <summary>
    /// The self-contained health report: one page per model, with a switch row when there are
    /// several, each holding its score ring, its checks by category, the issues and the flagged
    /// elements, whose ids can be copied for the host's select-by-id.
    /// </summary>
    public static string BuildHealthReport(IReadOnlyList<HealthPage> pages, string logoBase64, DateTime created)
    {
        // A null or empty logo gives an empty string, which drops both the watermark div and the
        // header image.
        string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;
        var sb = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Model health check</title><style>");
        sb.Append(css).Append("</style></head><body>");
        if (logo.Length > 0) sb.Append("<div class=\"wm\" style=\"background-image:url(").Append(logo).Append(")\"></div>");
        sb.Append("<div class=\"page\"><header><div class=\"logo\">");
        if (logo.Length > 0) sb.Append("<img src=\"").Append(logo).Append("\" alt=\"\">");
        sb.Append("<div><div class=\"logo-text\">MODEL HEALTH</div><div class=\"logo-sub\">AlriLin</div></div></div>")
          .Append("<div class=\"header-right\"><span class=\"badge-type\">Health check</span><span class=\"header-date\">")
          .Append(created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</span></div></header>");
        // A single page gets no switch row.
        if (pages.Count > 1)
        {
            // showModel pairs the buttons with the pages by position.
            sb.Append("<div class=\"switch\">");
            // Only the first button starts with class "on", matching AppendPage, which hides every
            // page after index 0.
            for (int i = 0; i < pages.Count; i++)
                sb.Append("<button").Append(i == 0 ? " class=\"on\"" : "").Append(" onclick=\"showModel(").Append(i).Append(")\">")
                  .Append(Encode(pages[i].Model.GetTitle())).Append("<b>").Append(Percent(pages[i].Model.GetScore())).Append("</b></button>");
            sb.Append("</div>");
        }
        // The index goes into the section ids so that toggles on different pages do not collide.
        for (int i = 0; i < pages.Count; i++) AppendPage(sb, pages[i], i);
        sb.Append("<div class=\"toast\" id=\"toast\"></div><footer>ALRILIN &middot; MODEL HEALTH CHECK</footer></div><script>")
          .Append(scr).Append("</script></body></html>");
        return sb.ToString();
    }

    private static void AppendPage(StringBuilder sb, HealthPage page, int index)
    {
        double score = page.Model.GetScore();
        // RingColors gives the stroke colour and the band label shown under the percentage.
        var (ring, band) = RingColors(score);
        // The dash offset is the unfilled part of the ring, computed from the score clamped to
        // 0..100: a score of 75 gives 408 × 0.25 = 102, 120 gives 0 and -5 gives 408. Percent
        // still shows the unclamped score.
        sb.Append("<div class=\"mpage\"").Append(index > 0 ? " style=\"display:none\"" : "").Append("><section class=\"hero\"><div class=\"model-info\"><h1>")
          .Append(Encode(page.Model.GetTitle())).Append("</h1><p>").Append(Encode(page.Model.GetSubtitle())).Append("</p></div>")
          .Append("<div class=\"score-section\"><div class=\"gauge-wrap\"><svg width=\"160\" height=\"160\"><circle class=\"gauge-bg\" cx=\"80\" cy=\"80\" r=\"65\"/>")
          .Append("<circle class=\"gauge-fill\" cx=\"80\" cy=\"80\" r=\"65\" stroke=\"").Append(ring).Append("\" style=\"color:").Append(ring)
          .Append(";--target:").Append((RingLength * (1 - Math.Max(0, Math.Min(100, score)) / 100)).ToString("0.#", CultureInfo.InvariantCulture))
          .Append("\"/></svg><div class=\"gauge-center\"><div class=\"gauge-pct\" style=\"color:").Append(ring).Append("\">").Append(Percent(score))
          .Append("</div><div class=\"gauge-label\">").Append(Encode(band)).Append("</div></div></div><div class=\"kpi-row\">");
        // Each KPI counts checks whose status exactly equals one of the four constants; any other
        // status is counted nowhere.
        foreach (var (status, label, cls) in new[] { (Pass, "Passed", "ok"), (Fail, "Failed", "bad"), (Warn, "Warnings", "warn"), (Skip, "Skipped", "skip") })
            sb.Append("<div class=\"kpi\"><div class=\"kpi-val metric-val ").Append(cls).Append("\">").Append(page.Checks.Count(c => c.GetStatus() == status))
              .Append("</div><div class=\"kpi-label\">").Append(label).Append("</div></div>");
        sb.Append("</div></div></section><div class=\"content\"><div class=\"section-title\">Checks by category</div><div class=\"cat-grid\">");
        // Cards follow CategoryOrder, so a check whose category is not listed there appears on no
        // card.
        foreach (string category in CategoryLabels.CategoryOrder)
        {
            var checks = page.Checks.Where(c => c.GetCategory() == category).ToList();
            if (checks.Count == 0) continue;
            // A card takes its worst outcome; skipped checks count only when nothing else ran.
            string worst = new[] { Fail, Warn, Pass, Skip }.First(s => checks.Any(c => c.GetStatus() == s));
            sb.Append("<div class=\"cat-card c-").Append(worst).Append("\"><div class=\"cat-head\"><span class=\"cat-name\">").Append(Encode(category))
              .Append("</span><span class=\"status-pill ").Append(worst).Append("\">").Append(worst.ToUpperInvariant()).Append("</span></div>");
            foreach (var check in checks)
                sb.Append("<div class=\"metric-row").Append(check.GetStatus() == Skip ? " skipped" : "").Append("\"><span class=\"metric-key\" title=\"")
                  .Append(Encode(check.GetDescription())).Append("\">").Append(Encode(check.GetTitle())).Append("</span><span class=\"metric-val ")
                  .Append(ValueClass(check.GetStatus())).Append("\"><i class=\"dot ").Append(ValueClass(check.GetStatus())).Append("\"></i>")
                  .Append(Encode(check.GetRemarks())).Append("</span></div>");
            sb.Append("</div>");
        }
        sb.Append("</div><div class=\"section-title\">Issues</div><div class=\"issues-grid\">");
        // Failures and warnings are listed first, in check order, then the passes; skipped checks
        // are left out of this list.
        foreach (var check in page.Checks.Where(c => c.GetStatus() == Fail || c.GetStatus() == Warn))
            sb.Append("<div class=\"issue-item\"><span class=\"issue-tag\">").Append(check.GetStatus().ToUpperInvariant()).Append("</span><span class=\"issue-text\">")
              .Append(Encode(check.GetTitle())).Append(": ").Append(Encode(check.GetRemarks())).Append("</span></div>");
        foreach (var check in page.Checks.Where(c => c.GetStatus() == Pass))
            sb.Append("<div class=\"pass-item\"><span class=\"pass-check\">&#10003;</span><span class=\"pass-text\">").Append(Encode(check.GetTitle()))
              .Append(": ").Append(Encode(check.GetRemarks())).Append("</span></div>");
        sb.Append("</div><div class=\"dsections\">");
        foreach (var check in page.Checks)
        {
            // A check with no entry in Findings, or with an empty list, gets no section.
            if (!page.Findings.TryGetValue(check.GetId(), out var findings) || findings.Count == 0) continue;
            // Example: check "walls" on page 1 gives "1_walls". This feeds toggle('1_walls'),
            // chv_1_walls and body_1_walls.
            string id = index + "_" + check.GetId();
            sb.Append("<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('").Append(id).Append("')\"><span class=\"section-title-text\">")
              .Append(Encode(check.GetTitle())).Append("</span><span><span class=\"section-count\">").Append(findings.Count).Append("</span> <span class=\"chevron\" id=\"chv_")
              .Append(id).Append("\">&#9660;</span></span></div><div id=\"body_").Append(id).Append("\"><table class=\"dt\"><thead><tr><th>ID</th><th>Name</th><th>Found</th></tr></thead><tbody>");
            foreach (var finding in findings)
            {
                // Only a positive id gets a clickable copy cell; an id of 0 marks a finding with
                // no element and shows "-".
                sb.Append("<tr>").Append(finding.Id > 0
                    ? "<td class=\"td-id\" onclick=\"copyId('" + finding.Id + "')\">" + finding.Id + "</td>"
                    : "<td class=\"td-extra\">-</td>");
                sb.Append("<td class=\"td-name\">").Append(Encode(finding.Name)).Append("</td><td class=\"td-extra\">").Append(Encode(finding.Detail)).Append("</td></tr>");
            }
            // Ids are deduplicated and joined with ";": findings with ids 12, 12, 0 and 15 give
            // "12;15". When no finding has a positive id, the string is empty and the copy-all
            // button is omitted.
            string ids = string.Join(";", findings.Where(f => f.Id > 0).Select(f => f.Id).Distinct());
            sb.Append("</tbody></table>");
            if (ids.Length > 0)
                sb.Append("<div class=\"section-actions\"><button class=\"copy-all-btn\" onclick=\"copyAll('").Append(ids).Append("')\">Copy all IDs</button></div>");
            sb.Append("</div></div>");
        }
        sb.Append("</div></div></div>");
    }

    /// <summary>
    /// The score is rounded to a whole number: 87.6 gives "88%".
    /// </summary>
    private static string Percent(double score) => score.ToString("0", CultureInfo.InvariantCulture) + "%";

    private static string ValueClass(string status) => status switch
    {
        Pass => "ok",
        Fail => "bad",
        Warn => "warn",
        _ => "skip",
    };
}
