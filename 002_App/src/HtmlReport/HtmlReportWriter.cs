/*
 * The building blocks of an HTML report live here: an escaping helper, number formatters fixed to
 * the invariant culture, an embedded stylesheet and script, and small appenders that write markup
 * fragments into StringBuilders. Each appender interpolates its arguments between fixed markup
 * pieces from Resources.StringDecoder and appends the result to the builder held by one of three
 * private buffer structs passed by ref. The stylesheet supplies the class names the fragments rely
 * on. The script expects the page to contain elements with ids of the form body_X and chv_X for
 * each collapsible section, plus one element with id toast.
 */
using System.Globalization;

namespace HtmlReport
{
    public static class HtmlReportWriter
    {
        const int MaxItems = 500;

        /// <summary>
        /// The appenders below insert their arguments unchanged, so any text that needs HTML
        /// encoding must pass through Escape before it is handed to them.
        /// </summary>
        static string Escape(string text) => Reporting.ValueFormatter.EncodeHtml(text);
        /// <summary>
        /// The invariant culture keeps the output the same on every machine. For example, a German
        /// locale would otherwise change group or decimal separators.
        /// </summary>
        static string Format(int value) => value.ToString(Resources.StringDecoder.GetString64(), CultureInfo.InvariantCulture);
        /// <summary>
        /// Format(double) and FormatFixed use the same format string with the same culture, so for
        /// any given value they return identical text.
        /// </summary>
        static string Format(double value) => value.ToString(Resources.StringDecoder.GetString535(), CultureInfo.InvariantCulture);
        static string FormatFixed(double value) => value.ToString(Resources.StringDecoder.GetString535(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Theme colours and fonts are defined once as custom properties in :root, and every rule
        /// reads them through var(). Status styling comes in sets: verdict good, warn or bad; count
        /// badges c-bad, c-warn, c-ok or c-info; and reason badges w-host, w-conn, w-room or
        /// w-geom. Generated markup must use exactly these names to be styled. The toast starts at
        /// opacity 0 with a 0.3 s transition, which showToast depends on. Below 800px the hero grid
        /// collapses to one column. When printing, the copy buttons and action bars are hidden.
        /// </summary>
        const string Stylesheet = ":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\n*{box-sizing:border-box;margin:0;padding:0}\nbody{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\n.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\n.page{position:relative;z-index:1}\nheader{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\n.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\n.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\n.header-right{display:flex;align-items:center;gap:20px}\n.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\n.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\n.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\n.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\n.hero h1 .arrow{color:var(--accent);margin:0 10px}\n.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\n.verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:15px;max-width:720px}\n.verdict.good{border-left-color:var(--pass)}.verdict.warn{border-left-color:var(--warn)}.verdict.bad{border-left-color:var(--danger)}\n.verdict b{font-weight:700}\n.verdict .sub{display:block;margin-top:5px;font-size:13px;color:var(--muted)}\n.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:520px}\n.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\n.kpi-val{font-family:var(--fm);font-size:26px;font-weight:600;line-height:1}\n.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\n.content{max-width:1400px;margin:0 auto;padding:32px}\n.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}\n.section-title::after{content:'';flex:1;height:1px;background:var(--border)}\n.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\n.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\n.flow{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}\n.flow-card{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;display:flex;align-items:center;gap:12px}\n.flow-card .lv{font-size:14px;font-weight:600}\n.flow-card .ar{color:var(--accent);font-family:var(--fm)}\n.flow-card .n{font-family:var(--fm);font-size:13px;color:var(--accent);background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.25);border-radius:3px;padding:2px 9px}\n.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}\n.note b{color:var(--text)}\n.dsections{display:flex;flex-direction:column;gap:16px;margin-bottom:40px}\n.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden}\n.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}\n.section-header:hover{background:rgba(255,255,255,0.02)}\n.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}\n.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}\n.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap}\n.c-bad{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\n.c-warn{background:rgba(249,115,22,0.15);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n.c-ok{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n.c-info{background:rgba(90,112,144,0.12);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}\n.chevron{font-size:12px;color:var(--muted)}\n.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\n.dt thead th{text-align:left;padding:10px 16px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\n.dt thead th.td-num{text-align:right}\n.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\n.dt td{padding:9px 16px;vertical-align:top}\n.td-name{color:var(--text);font-weight:600}\n.td-id{color:var(--accent);cursor:pointer;white-space:nowrap}.td-id:hover{text-decoration:underline}\n.td-extra{color:var(--muted)}\n.td-num{text-align:right;white-space:nowrap}\n.td-num.move{color:var(--danger)}\n.lvl{white-space:nowrap}.lvl .ar{color:var(--accent)}\n.why{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 8px;border-radius:3px;white-space:nowrap}\n.w-host{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\n.w-conn{background:rgba(0,212,170,0.15);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}\n.w-room{background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\n.w-geom{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}\n.why-txt{color:var(--muted);margin-left:8px}\n.id-copy-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:3px;padding:2px 8px;font-size:10px;cursor:pointer;font-family:var(--fm);margin-left:6px}\n.id-copy-btn:hover,.copy-all-btn:hover{background:rgba(0,212,170,0.2)}\n.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}\n.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}\n.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}\n.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\nfooter{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\n@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}\n@media print{.id-copy-btn,.copy-all-btn,.section-actions{display:none}}";

        /// <summary>
        /// toggle(id) reads only the inline display style, so a section hidden by CSS alone counts
        /// as open on the first click. If body_id or chv_id is missing, toggle throws. copyText
        /// uses the async clipboard only in a secure context, and falls back to a temporary
        /// textarea with execCommand when that API is absent or writeText rejects. Because errors
        /// from execCommand are swallowed, the toast shows even when the copy fails. copyAll
        /// expects the ids already joined into one string plus their count n. showToast hides the
        /// message after 2200 ms.
        /// </summary>
        const string Script = "function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}\nfunction copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}\nfunction copyId(id){copyText(id,'ID '+id+' copied');}\nfunction copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}\nfunction showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

        /// <summary>
        /// The arguments are written in this order: kind between the first two markup pieces, then
        /// label, then detail. The two chained Append calls produce the same text as one
        /// concatenated string. The arguments are not escaped here, and a buffer whose text is null
        /// throws NullReferenceException.
        /// </summary>
        static void AppendReason(string label, string detail, string kind, ref SectionBuffer buffer) => buffer.text.Append($"{Resources.StringDecoder.GetString199()}{kind}{Resources.StringDecoder.GetString106()}{label}{Resources.StringDecoder.GetString93()}").Append($"{Resources.StringDecoder.GetString200()}{detail}{Resources.StringDecoder.GetString184()}");

        /// <summary>
        /// This overload writes exactly the same markup as the SectionBuffer version, but into a
        /// TableBuffer. If the markup changes, both overloads must be changed together or the two
        /// kinds of output will drift apart.
        /// </summary>
        static void AppendReason(string label, string detail, string kind, ref TableBuffer buffer) => buffer.text.Append($"{Resources.StringDecoder.GetString199()}{kind}{Resources.StringDecoder.GetString106()}{label}{Resources.StringDecoder.GetString93()}").Append($"{Resources.StringDecoder.GetString200()}{detail}{Resources.StringDecoder.GetString184()}");

        /// <summary>
        /// Here "from" is written first and "to" second, between three markup pieces in a single
        /// Append. Neither value is escaped.
        /// </summary>
        static void AppendLevels(string from, string to, ref ItemBuffer buffer) => buffer.text.Append($"{Resources.StringDecoder.GetString315()}{from}{Resources.StringDecoder.GetString129()}{to}{Resources.StringDecoder.GetString316()}");

        /// <summary>
        /// Each buffer struct only wraps a StringBuilder reference. Because there are three
        /// distinct types, overload resolution chooses which appender version runs. Any copy of a
        /// buffer still shares the same builder. A default-initialized buffer has text set to null,
        /// so the builder must be assigned before any appender is called.
        /// </summary>
        private struct SectionBuffer
        {
            public System.Text.StringBuilder text;
        }

        private struct TableBuffer
        {
            public System.Text.StringBuilder text;
        }

        private struct ItemBuffer
        {
            public System.Text.StringBuilder text;
        }
    }
}
