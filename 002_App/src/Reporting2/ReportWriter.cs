/*
 * Provides the building blocks for a self-contained HTML report. Embedded CSS and JavaScript
 * strings style the report and drive it in the browser. Small helpers HTML-encode text, format
 * numbers in the invariant culture, escape CSV fields, count tags and append section and row
 * markup. The appending helpers take single-field structs by ref, and each struct wraps a shared
 * StringBuilder or dictionary. The report therefore accumulates in whichever builder or dictionary
 * the caller placed in the struct, and the calls must follow markup order because each one only
 * appends.
 */
using Resources;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Reporting;
using HtmlReport;

namespace Reporting2;

public static class ReportWriter
{
    // CSS and JS

    private const int RowLimit = 600;
    /// <summary>
    /// Class names here must match the markup the writers emit. The .toast element starts at
    /// opacity 0 and fades through its transition when the script changes its opacity. The
    /// .id-keep, .id-go and .id-block classes colour ID chips green, red and orange. Under print
    /// media the copy buttons and section action bars are hidden.
    /// </summary>
    private const string Css = ":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n*{box-sizing:border-box;margin:0;padding:0}\nbody{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\n.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n.page{position:relative;z-index:1}\nheader{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n.header-right{display:flex;align-items:center;gap:20px}\n.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n.total{margin-top:18px;display:flex;align-items:baseline;gap:14px}\n.total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--accent);line-height:1}\n.total.clean b{color:var(--pass)}\n.total span{font-size:14px;color:var(--muted)}\n.verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:780px;line-height:1.6}\n.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}\n.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}\n.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}\n.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n.content{max-width:1400px;margin:0 auto;padding:32px}\n.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}\n.section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\n.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\n.failed{color:#ef4444;font-weight:600;cursor:help;border-bottom:1px dotted #ef4444}\n.note.bad{border-left-color:#ef4444}\n.note.bad code{font-family:var(--fm);font-size:11.5px;color:var(--text);word-break:break-word}\n.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}\n.note b{color:var(--text)}\n.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:34px}\n.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}\n.bar-row{padding:9px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}.bar-row:last-child{border-bottom:none}\n.bar-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px}\n.bar-top b{font-family:var(--fm);font-weight:600;color:var(--accent);white-space:nowrap}\n.bar{height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}\n.bar i{display:block;height:100%;background:linear-gradient(90deg,var(--accent),var(--accent2));border-radius:3px}\n.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\n.dt thead th.td-num{text-align:right}\n.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n.dt td{padding:8px 14px;vertical-align:top}\n.td-name{color:var(--text);font-weight:600}\n.td-extra{color:var(--muted)}\n.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}\n.id{display:inline-block;margin:1px 4px 1px 0;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;white-space:nowrap}\n.id-keep{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n.id-go{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.id-block{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n.id:hover{filter:brightness(1.35)}\n.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}\n.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n.section-header:hover{background:rgba(255,255,255,0.02)}\n.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap;background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.chevron{font-size:12px;color:var(--muted)}\n.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}\n.copy-all-btn:hover{background:rgba(0,212,170,0.2)}\n.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}\n.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}\n.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\nfooter{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}\n@media print{.copy-all-btn,.section-actions{display:none}}";
    /// <summary>
    /// toggle expects a pair of elements with the ids body_{id} and chv_{id}. It treats a display
    /// value of 'none' as collapsed and swaps the chevron between down and right arrows. copyText
    /// uses the async clipboard only in a secure context, and it falls back to a hidden textarea
    /// plus execCommand when the clipboard is missing or its promise rejects. The fallback shows
    /// the toast even when the copy throws. showToast needs an element with the id 'toast' and
    /// hides it again after 2200 ms.
    /// </summary>
    private const string Script = "function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}\nfunction copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}\nfunction copyId(id){copyText(id,'ID '+id+' copied');}\nfunction copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}\nfunction showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

    // Card building primitives

    private static string Encode(string s) {
        // All user-visible text goes through this encoder, because the append helpers below insert
        // their arguments verbatim.
        return ValueFormatter.EncodeHtml(s);
    }

    private static string Format(int value) {
        // The invariant culture keeps digit grouping and separators identical whatever the machine
        // locale is. The pattern itself comes from StringDecoder.
        return value.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);
    }

    private static string Format(double value) {
        // Doubles use a separate decoded pattern, again with the invariant culture, so decimal
        // separators stay stable across locales.
        return value.ToString(StringDecoder.GetString535(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// field must be non-null because Contains is called on it directly. Only a comma, a double
    /// quote or a line feed triggers quoting, and any other field is returned unchanged.
    /// </summary>
    private static string EscapeCsv(string field) {
        // CSV field escaping per RFC 4180.
        bool needsQuotes = field.Contains(',') || field.Contains('"') || field.Contains('\n');
        if (!needsQuotes) {
            return field;
        }
        // The field is wrapped in the GetString197 delimiter, and every occurrence of that
        // delimiter inside it is replaced with GetString198. As a result, embedded text cannot
        // terminate the field early.
        return StringDecoder.GetString197() + field.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197();
    }

    /// <summary>
    /// Appends a section's opening markup to the shared builder; sectionId, name and blurb are
    /// inserted unescaped, so callers must pass text that is already HTML-encoded.
    /// </summary>
    private static void AppendSection(string name, string blurb, string sectionId, ref SectionWriter writer) {
        // The header fragment, carrying the id and name, is appended before the blurb fragment.
        // The struct only holds a reference to a StringBuilder, so the appends land in the
        // caller's builder and the calls must be made in document order.
        writer.Output.Append($"{StringDecoder.GetString199()}{sectionId}{StringDecoder.GetString106()}{name}{StringDecoder.GetString93()}").Append($"{StringDecoder.GetString200()}{blurb}{StringDecoder.GetString184()}");
    }

    /// <summary>
    /// An empty tag is skipped, and a null tag would throw on Length. Counts must already hold a
    /// dictionary.
    /// </summary>
    private static void AddTag(string tag, ref TagCounter counter) {
        if (tag.Length == 0) {
            return;
        }
        // The first occurrence stores 1 and each repeat adds one. For example, the same tag added
        // three times ends with a count of 3.
        counter.Counts[tag] = counter.Counts.TryGetValue(tag, out var count) ? count + 1 : 1;
    }

    /// <summary>
    /// name and value are concatenated raw between decoded fragments, so callers must encode them
    /// first. Builder must be non-null.
    /// </summary>
    private static void AppendRow(string name, string value, ref RowWriter writer) {
        writer.Builder
            .Append($"{StringDecoder.GetString315()}{name}{StringDecoder.GetString129()}{value}{StringDecoder.GetString316()}");
    }

    /// <summary>
    /// A default instance has a null Counts, so the field must be assigned before AddTag is used.
    /// </summary>
    private struct TagCounter
    {
        public Dictionary<string, int> Counts;
    }

    /// <summary>
    /// Passed by ref so that every row helper writes into the single builder the caller assigned. A
    /// default instance has a null Builder and would throw on the first append.
    /// </summary>
    private struct RowWriter
    {
        public StringBuilder Builder;
    }

    /// <summary>
    /// Same pattern as RowWriter, but for section markup. Output must be set before AppendSection
    /// is called.
    /// </summary>
    private struct SectionWriter
    {
        public StringBuilder Output;
    }
}
