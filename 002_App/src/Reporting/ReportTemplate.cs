/*
 * Holds the fixed styling and script for a generated HTML report. It also has helpers that format
 * numbers in the invariant culture, escape text through ValueFormatter, and append column and
 * section markup to a StringBuilder held in a small state struct. The markup around each value
 * comes from StringDecoder, so the helpers only fix the order in which those fragments, keys,
 * values and labels are joined. The script expects elements with ids body_ or chv_ followed by a
 * section id, and one element with id toast.
 */
namespace Reporting;

public static class ReportTemplate
{
    const int RowLimit = 500;

    /// <summary>
    /// A dark theme driven by custom properties on :root, so changing one colour or font stack
    /// there changes every rule that uses it through var(). Colour classes come in families: c-bad,
    /// c-warn, c-ok and c-info for counts, and w-host, w-conn, w-room and w-geom for reason tags.
    /// The toast starts at opacity 0 with a 0.3 s transition, which the script relies on to fade
    /// it. Below 800 px the hero grid collapses to one column, and printing hides the copy buttons
    /// and action bars.
    /// </summary>
    const string Css = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace}
*{box-sizing:border-box;margin:0;padding:0}
body{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}
.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}
.page{position:relative;z-index:1}
header{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}
.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}
.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}
.header-right{display:flex;align-items:center;gap:20px}
.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}
.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}
.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}
.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}
.hero h1 .arrow{color:var(--accent);margin:0 10px}
.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}
.verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:15px;max-width:720px}
.verdict.good{border-left-color:var(--pass)}.verdict.warn{border-left-color:var(--warn)}.verdict.bad{border-left-color:var(--danger)}
.verdict b{font-weight:700}
.verdict .sub{display:block;margin-top:5px;font-size:13px;color:var(--muted)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:520px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}
.kpi-val{font-family:var(--fm);font-size:26px;font-weight:600;line-height:1}
.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.content{max-width:1400px;margin:0 auto;padding:32px}
.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}
.section-title::after{content:'';flex:1;height:1px;background:var(--border)}
.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}
.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}
.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}
.flow{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}
.flow-card{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;display:flex;align-items:center;gap:12px}
.flow-card .lv{font-size:14px;font-weight:600}
.flow-card .ar{color:var(--accent);font-family:var(--fm)}
.flow-card .n{font-family:var(--fm);font-size:13px;color:var(--accent);background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.25);border-radius:3px;padding:2px 9px}
.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}
.note b{color:var(--text)}
.dsections{display:flex;flex-direction:column;gap:16px;margin-bottom:40px}
.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden}
.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}
.section-header:hover{background:rgba(255,255,255,0.02)}
.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}
.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}
.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap}
.c-bad{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.c-warn{background:rgba(249,115,22,0.15);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}
.c-ok{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.c-info{background:rgba(90,112,144,0.12);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}
.chevron{font-size:12px;color:var(--muted)}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 16px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:9px 16px;vertical-align:top}
.td-name{color:var(--text);font-weight:600}
.td-id{color:var(--accent);cursor:pointer;white-space:nowrap}.td-id:hover{text-decoration:underline}
.td-extra{color:var(--muted)}
.td-num{text-align:right;white-space:nowrap}
.td-num.move{color:var(--danger)}
.lvl{white-space:nowrap}.lvl .ar{color:var(--accent)}
.why{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 8px;border-radius:3px;white-space:nowrap}
.w-host{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.w-conn{background:rgba(0,212,170,0.15);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}
.w-room{background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}
.w-geom{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}
.why-txt{color:var(--muted);margin-left:8px}
.id-copy-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:3px;padding:2px 8px;font-size:10px;cursor:pointer;font-family:var(--fm);margin-left:6px}
.id-copy-btn:hover,.copy-all-btn:hover{background:rgba(0,212,170,0.2)}
.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}
.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}
.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}
.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}
@media print{.id-copy-btn,.copy-all-btn,.section-actions{display:none}}";

    /// <summary>
    /// toggle shows or hides the element body_ plus id and swaps the chevron chv_ plus id between a
    /// down and a right-pointing triangle. An empty inline display counts as shown, so the first
    /// click hides. copyText uses the Clipboard API only in a secure context and otherwise copies
    /// from a temporary textarea with execCommand; the fallback also runs when the Clipboard
    /// promise rejects. The toast appears even if the fallback copy throws, because that error is
    /// swallowed, and it fades after 2200 ms. copyAll takes the ids as one ready-made string and n
    /// as their count.
    /// </summary>
    const string Script = @"function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}
function copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}
function copyId(id){copyText(id,'ID '+id+' copied');}
function copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}
function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

    /// <summary>
    /// Escaping is delegated entirely to ValueFormatter.EncodeHtml.
    /// </summary>
    static string Esc(string text) => ValueFormatter.EncodeHtml(text);

    /// <summary>
    /// The integer format string comes from StringDecoder. InvariantCulture keeps separators the
    /// same whatever the machine locale.
    /// </summary>
    static string Num(int value) => value.ToString(global::Resources.StringDecoder.GetString64(), System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Uses the regular double format from StringDecoder, culture-invariant like the integer
    /// overload.
    /// </summary>
    static string Num(double value) => value.ToString(global::Resources.StringDecoder.GetDoubleFormat(), System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Uses a second double format from StringDecoder, also culture-invariant, for values that
    /// NumFine callers want written differently from Num.
    /// </summary>
    static string NumFine(double value) => value.ToString(global::Resources.StringDecoder.GetAltDoubleFormat(), System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Appends a StringDecoder fragment, the key, a fragment, the value and a fragment, then a
    /// fragment, the label and a closing fragment. Nothing here escapes key, value or label, so any
    /// escaping has to happen before the call.
    /// </summary>
    static void AppendColumn(string value, string label, string key, ref ColumnWriterState state)
    {
        _ = state.Builder.Append($"{(global::Resources.StringDecoder.GetString199())}{key}{(global::Resources.StringDecoder.GetString106())}{value}{(global::Resources.StringDecoder.GetString93())}").Append($"{(global::Resources.StringDecoder.GetString200())}{label}{(global::Resources.StringDecoder.GetString184())}");
    }

    /// <summary>
    /// Writes one block as fragment, title, fragment, text and closing fragment, all from
    /// StringDecoder except title and text. Neither title nor text is escaped here.
    /// </summary>
    static void AppendSection(string title, string text, ref SectionWriterState state)
    {
        _ = state.Builder.Append($"{(global::Resources.StringDecoder.GetString315())}{title}{(global::Resources.StringDecoder.GetString129())}{text}{(global::Resources.StringDecoder.GetString316())}");
    }

    /// <summary>
    /// Carries the StringBuilder that AppendColumn writes to. It is passed by ref, and because the
    /// builder is a reference, every append lands in the same text.
    /// </summary>
    struct ColumnWriterState
    {
        /// <summary>
        /// Must be set before use. A default struct has a null Builder, and the append helpers
        /// would throw on it.
        /// </summary>
        public System.Text.StringBuilder Builder;
    }

    /// <summary>
    /// Same shape as ColumnWriterState but a separate type, so AppendSection accepts only this
    /// state and AppendColumn only the other.
    /// </summary>
    struct SectionWriterState
    {
        public System.Text.StringBuilder Builder;
    }
}
