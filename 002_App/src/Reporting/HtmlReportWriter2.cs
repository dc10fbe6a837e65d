/*
 * Builds one self-contained HTML page of duplicate element groups, with the stylesheet and script
 * inlined so the file needs no other resources. BuildDuplicateReport sorts every item into kept,
 * held back or to delete, then writes the header, summary tiles and facts. It then writes one
 * collapsible section per category through Sec, whose body callback fills a table and uses IdChip
 * for each element. The inlined toggle, copyAll and showToast functions depend on markup written
 * here: the body_ div ids from Sec, the section ids c0, c1 and so on, and the element with id
 * toast at the end of the page.
 */
using System.Globalization;
using System.Text;
using Resources;

namespace Reporting
{
    /// <summary>
    /// Building blocks for a self-contained HTML report (one file, inline CSS/JS): collapsible sections,
    /// clickable IDs and Copy-all buttons.
    /// </summary>
    public static class HtmlReportWriter2
    {
        /// <summary>
        /// Upper bound on the groups listed in one section's table of the duplicate report.
        /// </summary>
        private const int RowLimit = 600;

        /// <summary>The chassis stylesheet.</summary>
        private const string css =
":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n*{box-sizing:border-box;margin:0;padding:0}\nbody{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\n.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n.page{position:relative;z-index:1}\nheader{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n.header-right{display:flex;align-items:center;gap:20px}\n.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n.total{margin-top:18px;display:flex;align-items:baseline;gap:14px}\n.total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--accent);line-height:1}\n.total.clean b{color:var(--pass)}\n.total span{font-size:14px;color:var(--muted)}\n.verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:780px;line-height:1.6}\n.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}\n.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}\n.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}\n.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n.content{max-width:1400px;margin:0 auto;padding:32px}\n.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}\n.section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\n.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\n.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}\n.note b{color:var(--text)}\n.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:34px}\n.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}\n.bar-row{padding:9px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}.bar-row:last-child{border-bottom:none}\n.bar-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px}\n.bar-top b{font-family:var(--fm);font-weight:600;color:var(--accent);white-space:nowrap}\n.bar{height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}\n.bar i{display:block;height:100%;background:linear-gradient(90deg,var(--accent),var(--accent2));border-radius:3px}\n.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\n.dt thead th.td-num{text-align:right}\n.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n.dt td{padding:8px 14px;vertical-align:top}\n.td-name{color:var(--text);font-weight:600}\n.td-extra{color:var(--muted)}\n.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}\n.id{display:inline-block;margin:1px 4px 1px 0;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;white-space:nowrap}\n.id-keep{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n.id-go{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.id-block{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n.id:hover{filter:brightness(1.35)}\n.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}\n.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n.section-header:hover{background:rgba(255,255,255,0.02)}\n.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap;background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.chevron{font-size:12px;color:var(--muted)}\n.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}\n.copy-all-btn:hover{background:rgba(0,212,170,0.2)}\n.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}\n.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}\n.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\nfooter{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}\n@media print{.copy-all-btn,.section-actions{display:none}}";

        /// <summary>Template-generic helpers (toggle/copy/toast).</summary>
        private const string scriptJs =
"function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}\nfunction copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}\nfunction copyId(id){copyText(id,'ID '+id+' copied');}\nfunction copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}\nfunction showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

        /// <summary>
        /// Null becomes ValueFormatter's default before escaping, so callers may pass optional
        /// fields straight in.
        /// </summary>
        private static string H(string? s) => ValueFormatter.EncodeHtml(s);
        /// <summary>
        /// Counts are formatted with the invariant culture, so digits and grouping do not depend on
        /// the machine's locale.
        /// </summary>
        private static string H(int n) => n.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);

        /// <summary>One check as a collapsible section with a count badge and, when <paramref name="ids"/> is given,
        /// a copy-all button.</summary>
        private static void Sec(StringBuilder sb, string id, string badgeClass, string label,
            int count, string why, Action<StringBuilder> body, List<long>? ids = null)
        {
            // The id is written unescaped into a JavaScript string and into element ids, so it
            // must be a plain token such as "c0". The label and why are also appended unchanged,
            // so callers pass text that has already gone through H. BuildDuplicateReport does this
            // for the category name and the group count.
            sb.Append($"<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('{id}')\">")
              .Append($"{StringDecoder.GetString268()}{badgeClass}{StringDecoder.GetString164()}")
              .Append($"{StringDecoder.GetString269()}{label}{StringDecoder.GetString229()}")
              .Append($"{StringDecoder.GetString270()}{why}{StringDecoder.GetString271()}{why}{StringDecoder.GetString106()}{H(count)}{StringDecoder.GetString164()}")
              .Append($"{StringDecoder.GetString272()}{id}{StringDecoder.GetString273()}")
              .Append($"<div id=\"body_{id}\">");
            // The callback writes the section's contents into the same builder, between the
            // opening body div and the closing markup added below.
            body(sb);
            // A null or empty id list leaves out the copy-all button, so a section with nothing to
            // copy shows no button.
            if (ids is not null && ids.Count > 0)
            {
                // Every id is embedded in the onclick attribute, and copyAll also receives the
                // count for its toast. For example, ids 12 and 34 produce
                // copyAll('12<separator>34',2).
                var joined = string.Join(StringDecoder.GetString194(), ids);
                sb.Append(StringDecoder.GetString275()).Append(StringDecoder.GetString276())
                  .Append($"<button class=\"copy-all-btn\" onclick=\"copyAll('{joined}',{ids.Count})\">")
                  .Append($"{StringDecoder.GetString280()}{H(ids.Count)}{StringDecoder.GetString281()}");
            }
            // Closes the section markup opened above, whether or not the button was written.
            sb.Append(StringDecoder.GetString184());
        }

        /// <summary>A clickable element-ID chip: clicking copies it; <paramref name="cls"/> is its colour class.</summary>
        private static void IdChip(StringBuilder sb, long id, string cls) =>
            sb.Append($"{StringDecoder.GetString282()}{cls}{StringDecoder.GetString283()}{id}{StringDecoder.GetString267()}{id}{StringDecoder.GetString284()}");

        /// <summary>
        /// A value is quoted only when it holds a comma, a double quote or a newline, and inner
        /// quotes are doubled. For example, a"b becomes "a""b", while abc stays unchanged.
        /// </summary>
        private static string Csv(string s) =>
            (s.Contains(',') || s.Contains('"') || s.Contains('\n')) ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;

        /// <summary>
        /// The class, name and value are written unchanged, so any text that needs escaping must be
        /// encoded before the call.
        /// </summary>
        private static void AppendRow(string name, string value, string cls, StringBuilder builder)
        {
            builder.Append($"{StringDecoder.GetString199()}{cls}{StringDecoder.GetString106()}{name}{StringDecoder.GetString93()}")
                   .Append($"{StringDecoder.GetString200()}{value}{StringDecoder.GetString184()}");
        }

        /// <summary>
        /// The label and value go into the markup as given. BuildDuplicateReport passes literal
        /// labels and values already encoded with H.
        /// </summary>
        private static void AppendFact(string label, string value, StringBuilder builder) =>
            builder.Append($"<div class=\"fact\">{label}<b>{value}</b></div>");

        /// <summary>
        /// The duplicate-elements report: one section per category, one table row per element of
        /// each group, the kept element as a green chip, the ones to delete (or deleted) red, and the
        /// ones held back orange with their reason. The copy-all button holds the ids still to delete.
        /// </summary>
        internal static string BuildDuplicateReport(string title, string modelTitle, string scope, string logoBase64,
            IList<HostTypes.ExportRoot> groups, bool deleted)
        {
            // Flattens all groups into one item list, so the summary counts cover every element,
            // not only the rows shown in the tables.
            var items = groups.SelectMany(g => g.Items).ToList();
            // Each item falls into exactly one bucket, so kept plus blocked plus go always equals
            // items.Count. A kept item counts as kept even if it has a Reason. For example, 10
            // items with 3 kept and 2 non-kept items carrying a reason give go = 5.
            int kept = items.Count(i => i.Keep);
            int blocked = items.Count(i => !i.Keep && !string.IsNullOrEmpty(i.Reason));
            int go = items.Count - kept - blocked;
            // The same label is reused for the KPI tile and the Action column, so the page reads
            // "Deleted" after deletion and "To delete" before.
            string goLabel = deleted ? "Deleted" : "To delete";
            // A data URI is built only when base64 text is given; the image is always declared as
            // PNG.
            string logo = string.IsNullOrEmpty(logoBase64) ? "" : "data:image/png;base64," + logoBase64;

            var sb = new StringBuilder();
            // Title and model name are escaped. The stylesheet and script are inlined here, so the
            // page opens without any other resources.
            sb.Append($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{H(title)} - {H(modelTitle)}</title>")
              .Append($"<style>{css}</style><script>{scriptJs}</script></head><body>");
            // The faint watermark and the header image both appear only when a logo exists.
            if (logo.Length > 0) sb.Append($"<div class=\"wm\" style=\"background-image:url('{logo}')\"></div>");
            sb.Append("<div class=\"page\"><header><div class=\"logo\">");
            if (logo.Length > 0) sb.Append($"<img src=\"{logo}\" alt=\"\">");
            // The header badge switches between "Deleted" and "Report". The date is the local time
            // of generation, written in a fixed format with the invariant culture.
            sb.Append($"<div><div class=\"logo-text\">{H(title)}</div><div class=\"logo-sub\">{H(modelTitle)}</div></div></div>")
              .Append($"<div class=\"header-right\"><span class=\"badge-type\">{(deleted ? "Deleted" : "Report")}</span>")
              .Append($"<span class=\"header-date\">{DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}</span></div></header>");

            // With zero groups, the total gets the clean class, which colours it with the pass
            // colour, and the verdict says nothing was found. Otherwise the verdict is "good"
            // after deletion and "warn" before, and it quotes the go and blocked counts.
            sb.Append($"<div class=\"hero\"><div><h1>{H(modelTitle)}</h1><p>{H(scope)}</p>")
              .Append($"<div class=\"total{(groups.Count == 0 ? " clean" : "")}\"><b>{H(groups.Count)}</b><span>groups of duplicates</span></div>")
              .Append(groups.Count == 0
                  ? "<div class=\"verdict good\">No duplicate elements were found.</div>"
                  : $"<div class=\"verdict {(deleted ? "good" : "warn")}\">{H(go)} {(deleted ? "duplicates were deleted" : "duplicates can be deleted")}, {H(blocked)} held back. In each group the host model's element with the lowest id is kept.</div>")
              .Append("</div><div class=\"kpi-row\">");
            // Four tiles are written in a fixed order: groups, kept, to delete or deleted, and
            // held back.
            foreach (var (value, label) in new[] { (groups.Count, "Groups"), (kept, "Kept"), (go, goLabel), (blocked, "Held back") })
                sb.Append($"<div class=\"kpi\"><div class=\"kpi-val\">{H(value)}</div><div class=\"kpi-label\">{label}</div></div>");
            // Closes the hero and opens the content area and its row of fact boxes.
            sb.Append("</div></div><div class=\"content\"><div class=\"facts\">");
            AppendFact("Model", H(modelTitle), sb);
            AppendFact("Scope", H(scope), sb);
            // Counts every element in all groups, including the kept ones.
            AppendFact("Elements in groups", H(items.Count), sb);
            sb.Append("</div><div class=\"section-title\">Duplicates by category</div>");

            // The running counter gives each section a distinct id, c0, c1 and so on, which toggle
            // uses to find its body.
            int section = 0;
            // GroupBy yields categories in the order each first appears in groups, so sections
            // follow the input order.
            foreach (var category in groups.GroupBy(g => g.CategoryName))
            {
                // Uses the same rule as go: not kept and no reason. It covers every group in the
                // category, including any groups beyond RowLimit that the table does not show.
                var goIds = category.SelectMany(g => g.Items).Where(i => !i.Keep && string.IsNullOrEmpty(i.Reason)).Select(i => i.Id).ToList();
                // Counts every member after the first in each group. For example, groups of 3 and
                // 2 items give 2 + 1 = 3 in the badge.
                int duplicates = category.Sum(g => g.Items.Count - 1);
                // After deletion, no id list is passed, so a finished report has no copy-all
                // buttons. Before deletion, the button copies goIds.
                Sec(sb, "c" + section++, "tag", H(category.Key), duplicates, H(category.Count() + " groups"), body =>
                {
                    // The first three columns describe the whole group; the last three describe
                    // one element.
                    body.Append("<table class=\"dt\"><thead><tr><th>Family / type</th><th>Level</th><th class=\"td-num\">X, Y, Z (mm)</th>")
                        .Append("<th>Element</th><th>Source</th><th>Action</th></tr></thead><tbody>");
                    // RowLimit caps the number of groups, not rows. Each group that is listed
                    // still shows all of its items.
                    foreach (var group in category.Take(RowLimit))
                    {
                        // Every item of a group gets its own table row, in the group's item order.
                        for (int i = 0; i < group.Items.Count; i++)
                        {
                            var item = group.Items[i];
                            body.Append("<tr>");
                            // Only the group's first row writes the shared cells, with rowspan set
                            // to the item count. A group of 3 items gets rowspan="3", and its
                            // second and third rows hold only the last three cells.
                            if (i == 0)
                            {
                                string rows = $" rowspan=\"{group.Items.Count}\"";
                                // Coordinates are rounded to whole numbers with the invariant
                                // culture and joined with ", ". For example, 1234.6 is written as
                                // 1235.
                                body.Append($"<td class=\"td-name\"{rows}>{H(group.FamilyName)} : {H(group.TypeName)}</td><td class=\"td-extra\"{rows}>{H(group.LevelName)}</td>")
                                    .Append($"<td class=\"td-num\"{rows}>{string.Join(", ", new[] { group.X, group.Y, group.Z }.Select(v => v.ToString("0", CultureInfo.InvariantCulture)))}</td>");
                            }
                            // Uses the same test as blocked, so the row colours match the summary
                            // counts.
                            bool held = !item.Keep && !string.IsNullOrEmpty(item.Reason);
                            body.Append("<td>");
                            // The chip class is id-keep for the kept element, id-block for
                            // held-back ones and id-go for the rest.
                            IdChip(body, item.Id, item.Keep ? "id-keep" : held ? "id-block" : "id-go");
                            // The Action cell shows Keep, the escaped reason, or the shared
                            // goLabel, in that order of precedence.
                            body.Append($"</td><td class=\"td-extra\">{H(item.Source)}</td><td>{(item.Keep ? "Keep" : held ? H(item.Reason) : goLabel)}</td></tr>");
                        }
                    }
                    body.Append("</tbody></table>");
                }, deleted ? null : goIds);
            }
            // Closes the content and page, then adds the toast element that showToast looks up by
            // the id toast.
            sb.Append($"</div><footer>{H(title)} &middot; {H(modelTitle)}</footer></div><div class=\"toast\" id=\"toast\"></div></body></html>");
            return sb.ToString();
        }
    }
}
