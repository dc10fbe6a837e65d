/*
 * Renders one level-change report as a single HTML string with its stylesheet, script and optional
 * logo inlined, so the page needs no other files. LevelChangePage is the only public entry: it
 * groups the rows by section and kind, then writes the header, verdict and count cards, the level
 * pairs, and one collapsible table per section, with the script appended last. The private helpers
 * escape text, format numbers with invariant culture and emit card and row fragments whose markup
 * comes from StringDecoder. The CSS class names in Stylesheet and the element ids that Script
 * looks up must match what LevelChangePage writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Reporting;
using Resources;

namespace Reporting2;

public static class HtmlReportWriter
{
    /// <summary>
    /// Caps the rows written into each section table; rows past it are still counted, and their ids
    /// still go into that section's Copy all IDs list. With 450 rows in a section, 300 are shown
    /// and the label reads 300 / 450.
    /// </summary>
    private const int MaxRows = 300;

    /// <summary>
    /// Inline dark theme. Kind values become classes here: verdictKind good, warn or bad colours
    /// the verdict border, and section kinds map to the c-ok, c-warn, c-bad or c-info badges. Below
    /// 800 px wide the hero stacks into one column, and printing hides the copy buttons and the
    /// section action bars.
    /// </summary>
    private const string Stylesheet =
        ":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n" +
        "*{box-sizing:border-box;margin:0;padding:0}\n" +
        "body{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\n" +
        ".wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n" +
        ".page{position:relative;z-index:1}\n" +
        "header{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n" +
        ".logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n" +
        ".logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n" +
        ".header-right{display:flex;align-items:center;gap:20px}\n" +
        ".badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n" +
        ".header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n" +
        ".hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n" +
        ".hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n" +
        ".hero h1 .arrow{color:var(--accent);margin:0 10px}\n" +
        ".hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n" +
        ".verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:15px;max-width:720px}\n" +
        ".verdict.good{border-left-color:var(--pass)}.verdict.warn{border-left-color:var(--warn)}.verdict.bad{border-left-color:var(--danger)}\n" +
        ".verdict b{font-weight:700}\n" +
        ".verdict .sub{display:block;margin-top:5px;font-size:13px;color:var(--muted)}\n" +
        ".kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:520px}\n" +
        ".kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n" +
        ".kpi-val{font-family:var(--fm);font-size:26px;font-weight:600;line-height:1}\n" +
        ".kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n" +
        ".content{max-width:1400px;margin:0 auto;padding:32px}\n" +
        ".section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}\n" +
        ".section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n" +
        ".facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n" +
        ".fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\n" +
        ".fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\n" +
        ".flow{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n" +
        ".flow-card{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;display:flex;align-items:center;gap:12px}\n" +
        ".flow-card .lv{font-size:14px;font-weight:600}\n" +
        ".flow-card .ar{color:var(--accent);font-family:var(--fm)}\n" +
        ".flow-card .n{font-family:var(--fm);font-size:13px;color:var(--accent);background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.25);border-radius:3px;padding:2px 9px}\n" +
        ".note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}\n" +
        ".note b{color:var(--text)}\n" +
        ".dsections{display:flex;flex-direction:column;gap:16px;margin-bottom:40px}\n" +
        ".section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden}\n" +
        ".section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n" +
        ".section-header:hover{background:rgba(255,255,255,0.02)}\n" +
        ".section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n" +
        ".section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n" +
        ".section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap}\n" +
        ".c-bad{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n" +
        ".c-warn{background:rgba(249,115,22,0.15);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n" +
        ".c-ok{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n" +
        ".c-info{background:rgba(90,112,144,0.12);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}\n" +
        ".chevron{font-size:12px;color:var(--muted)}\n" +
        ".dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n" +
        ".dt thead th{text-align:left;padding:10px 16px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\n" +
        ".dt thead th.td-num{text-align:right}\n" +
        ".dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n" +
        ".dt td{padding:9px 16px;vertical-align:top}\n" +
        ".td-name{color:var(--text);font-weight:600}\n" +
        ".td-id{color:var(--accent);cursor:pointer;white-space:nowrap}.td-id:hover{text-decoration:underline}\n" +
        ".td-extra{color:var(--muted)}\n" +
        ".td-num{text-align:right;white-space:nowrap}\n" +
        ".td-num.move{color:var(--danger)}\n" +
        ".lvl{white-space:nowrap}.lvl .ar{color:var(--accent)}\n" +
        ".why{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 8px;border-radius:3px;white-space:nowrap}\n" +
        ".w-host{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n" +
        ".w-conn{background:rgba(0,212,170,0.15);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}\n" +
        ".w-room{background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n" +
        ".w-geom{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n" +
        ".why-txt{color:var(--muted);margin-left:8px}\n" +
        ".id-copy-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:3px;padding:2px 8px;font-size:10px;cursor:pointer;font-family:var(--fm);margin-left:6px}\n" +
        ".id-copy-btn:hover,.copy-all-btn:hover{background:rgba(0,212,170,0.2)}\n" +
        ".copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}\n" +
        ".section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}\n" +
        ".section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}\n" +
        ".toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\n" +
        "footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n" +
        "@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}\n" +
        "@media print{.id-copy-btn,.copy-all-btn,.section-actions{display:none}}";

    /// <summary>
    /// Client-side behaviour. toggle flips one section's body_ and chv_ elements between shown and
    /// hidden and swaps the chevron glyph. copyText uses the Clipboard API only in a secure context
    /// and otherwise copies through a temporary textarea and execCommand; both paths end in
    /// showToast, which sets the toast text and fades it out after 2200 ms. copyAll's message
    /// reports the count it is given, not the length of the id list.
    /// </summary>
    private const string Script =
        "function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}\n" +
        "function copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}\n" +
        "function copyId(id){copyText(id,'ID '+id+' copied');}\n" +
        "function copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}\n" +
        "function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

    /// <summary>
    /// All user-facing text (titles, section names, cells) passes through here before being
    /// appended, because the builder writes raw markup.
    /// </summary>
    private static string Escape(string s)
    {
        return ValueFormatter.EncodeHtml(s);
    }

    /// <summary>
    /// The numeric format pattern comes from StringDecoder; invariant culture keeps separators the
    /// same whatever the machine's locale.
    /// </summary>
    private static string Format(double value)
    {
        return value.ToString(StringDecoder.GetString535(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Used for every count on the page, including card values, flow counts and the shown / total
    /// label.
    /// </summary>
    private static string Format(int value)
    {
        return value.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the value untouched unless it holds a comma, a double quote or a line feed; only
    /// then is it wrapped in the StringDecoder delimiter with the inner occurrences replaced. The
    /// value must not be null, since Contains is called on it directly.
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
        {
            return value;
        }

        return StringDecoder.GetString197() + value.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197();
    }

    /// <summary>
    /// Writes one count card. Value and label are appended as given, so callers escape the label
    /// first, as LevelChangePage does with section names. cssClass sits between the opening
    /// fragments and decides the badge colour.
    /// </summary>
    private static void AppendCard(string value, string label, string cssClass, StringBuilder builder)
    {
        builder.Append(StringDecoder.GetString199()).Append(cssClass).Append(StringDecoder.GetString106()).Append(value).Append(StringDecoder.GetString93());
        builder.Append(StringDecoder.GetString200()).Append(label).Append(StringDecoder.GetString184());
    }

    /// <summary>
    /// Writes one name and value pair and, like AppendCard, does no escaping of its own.
    /// LevelChangePage uses it for each level pair and its element count.
    /// </summary>
    private static void AppendRow(string name, string value, StringBuilder builder)
    {
        builder.Append(StringDecoder.GetString315()).Append(name).Append(StringDecoder.GetString129()).Append(value).Append(StringDecoder.GetString316());
    }

    /// <summary>
    /// The level change report page: the change and its verdict (kind good, warn or bad), a card
    /// per section with its count, the level pairs with how many elements took each, then one
    /// table per section, rows grouped in the order their sections first appear (kind ok, warn or
    /// bad). A table shows at most MaxRows rows; its button still copies every id.
    /// </summary>
    public static string LevelChangePage(string modelTitle, string change, string verdict, string verdictKind, string logoBase64,
        IEnumerable<(string Levels, int Count)> flows,
        IEnumerable<(string Section, string Kind, long Id, string Category, string Name, string Levels, string Size, string Notes)> rows)
    {
        // Grouping on the (Section, Kind) pair means one section name reported under two kinds
        // yields two cards and two tables. GroupBy keeps the order in which each key first occurs,
        // so cards and tables follow the incoming row order. ToList stops the grouping from
        // running again for each of the two loops below.
        var sections = rows.GroupBy(row => (row.Section, row.Kind)).ToList();
        // A null or empty logo leaves this empty, and the length checks below then skip both the
        // watermark and the header image; otherwise the base64 text is wrapped as a PNG data URI.
        string logo = string.IsNullOrEmpty(logoBase64) ? string.Empty : "data:image/png;base64," + logoBase64;
        var b = new StringBuilder();
        // The change text titles the browser tab, and the stylesheet is inlined.
        b.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(Escape(change)).Append("</title><style>").Append(Stylesheet).Append("</style></head><body>");
        if (logo.Length > 0) b.Append("<div class=\"wm\" style=\"background-image:url(").Append(logo).Append(")\"></div>");
        b.Append("<div class=\"page\"><header><div class=\"logo\">");
        if (logo.Length > 0) b.Append("<img src=\"").Append(logo).Append("\" alt=\"\">");
        b.Append("<div><div class=\"logo-text\">AlriLin</div><div class=\"logo-sub\">").Append(Escape(modelTitle)).Append("</div></div></div>");
        // The stamp is the local time at generation, in a fixed yyyy-MM-dd HH:mm form.
        b.Append("<div class=\"header-right\"><span class=\"badge-type\">Level change</span><span class=\"header-date\">")
            .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</span></div></header>");
        b.Append("<section class=\"hero\"><div><h1>").Append(Escape(change)).Append("</h1><p>").Append(Escape(modelTitle)).Append("</p>");
        // verdictKind is written into the class attribute as is, so it has to be one of the
        // verdict modifier classes for the border colour to apply.
        b.Append("<div class=\"verdict ").Append(verdictKind).Append("\">").Append(Escape(verdict)).Append("</div></div><div class=\"kpi-row\">");
        // One card per group, in group order. The kind becomes the c- badge class, so for example
        // kind warn gives c-warn.
        foreach (var section in sections) AppendCard(Format(section.Count()), Escape(section.Key.Section), "c-" + section.Key.Kind, b);
        b.Append("</div></section><main class=\"content\"><div class=\"section-title\">Levels</div><div class=\"flow\">");
        // flows is enumerated once, in the order given; nothing here sorts or totals it.
        foreach (var flow in flows) AppendRow(Escape(flow.Levels), Format(flow.Count), b);
        b.Append("</div><div class=\"dsections\">");
        // n numbers the sections s0, s1 and so on. The same id goes into toggle's argument and
        // into the body_ and chv_ element ids, which is how the script finds a section's parts.
        int n = 0;
        foreach (var section in sections)
        {
            string id = "s" + n++;
            // Each body starts visible with a down chevron. Clicking the header hides the body and
            // swaps the glyph.
            b.Append("<div class=\"section\"><div class=\"section-header\" onclick=\"toggle('").Append(id).Append("')\"><span class=\"section-title-text\">")
                .Append(Escape(section.Key.Section)).Append("</span><span><span class=\"section-count c-").Append(section.Key.Kind).Append("\">").Append(Format(section.Count()))
                .Append("</span> <span class=\"chevron\" id=\"chv_").Append(id).Append("\">&#9660;</span></span></div><div id=\"body_").Append(id)
                .Append("\"><table class=\"dt\"><thead><tr><th>ID</th><th>Category</th><th>Name</th><th>Levels</th><th>Size</th><th>Notes</th></tr></thead><tbody>");
            // Only the first MaxRows rows of a group are written, in their original order.
            foreach (var row in section.Take(MaxRows))
            {
                // Ids are numbers formatted with invariant culture, so they are written without
                // escaping, both as cell text and inside the copyId call.
                string rowId = row.Id.ToString(CultureInfo.InvariantCulture);
                b.Append("<tr><td class=\"td-id\" onclick=\"copyId('").Append(rowId).Append("')\">").Append(rowId).Append("</td><td class=\"td-extra\">").Append(Escape(row.Category))
                    .Append("</td><td class=\"td-name\">").Append(Escape(row.Name)).Append("</td><td class=\"lvl\">").Append(Escape(row.Levels))
                    .Append("</td><td class=\"td-extra\">").Append(Escape(row.Size)).Append("</td><td class=\"td-extra\">").Append(Escape(row.Notes)).Append("</td></tr>");
            }
            // The list is built from every row in the group, not only the displayed ones; rows
            // with ids 101, 102 and 103 give 101,102,103.
            string ids = string.Join(",", section.Select(row => row.Id.ToString(CultureInfo.InvariantCulture)));
            // copyAll receives the full list and the full count, while the label pairs the
            // displayed count with the total, for example 300 / 450.
            b.Append("</tbody></table><div class=\"section-actions\"><button class=\"copy-all-btn\" onclick=\"copyAll('").Append(ids).Append("',").Append(Format(section.Count()))
                .Append(")\">Copy all IDs</button><span class=\"section-actions-label\">").Append(Format(Math.Min(section.Count(), MaxRows))).Append(" / ")
                .Append(Format(section.Count())).Append("</span></div></div></div>");
        }
        // The toast element carries the id that showToast looks up, and the script closes the
        // page.
        b.Append("</div></main><footer>AlriLin</footer></div><div class=\"toast\" id=\"toast\"></div><script>").Append(Script).Append("</script></body></html>");
        return b.ToString();
    }

    /// <summary>
    /// Exposes its read-only _value field through Value.
    /// </summary>
    private sealed class LinkTarget
    {
        private readonly string _value;

        public string Value => _value;
    }
}
