/*
 * Supplies the shared pieces of an HTML report: an embedded dark-theme stylesheet, a small script
 * that collapses sections and copies element IDs to the clipboard, and helpers that encode values
 * and append rows and cells to a StringBuilder. Text enters markup through E, which HTML-encodes
 * strings and formats integers without regard to locale. The row and cell helpers insert their
 * arguments exactly as given, so data should pass through E before reaching them. Csv quotes
 * values for comma-separated output. Markup fragments and the number format are read from
 * StringDecoder, so the exact tags are not visible in this class.
 */
using System;
using System.Text;
using Reporting;
using Resources;

namespace AssetReport
{
    public static partial class HtmlReport2
    {
        private const int Cap = 800;

        /// <summary>
        /// The custom properties in :root define the palette and two font stacks, --fh for headings
        /// and --fm for monospace, and the rules below reuse them. The .id chips come in keep, go
        /// and block colours and show a pointer cursor as clickable items, and .section-header is
        /// clickable as well. .toast starts at opacity 0 with a 0.3s transition, which lets
        /// showToast fade it in and out by changing only opacity. Below 800px the hero drops to one
        /// column. When printing, the copy buttons and action bars are hidden.
        /// </summary>
        private const string Css = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace}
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
.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}
.total{margin-top:18px;display:flex;align-items:baseline;gap:14px}
.total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--accent);line-height:1}
.total.clean b{color:var(--pass)}
.total span{font-size:14px;color:var(--muted)}
.verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:780px;line-height:1.6}
.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}
.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}
.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.content{max-width:1400px;margin:0 auto;padding:32px}
.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:0 0 18px;display:flex;align-items:center;gap:10px}
.section-title::after{content:'';flex:1;height:1px;background:var(--border)}
.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:34px}
.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}
.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}
.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:34px}
.note b{color:var(--text)}
.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:34px}
.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}
.bar-row{padding:9px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}.bar-row:last-child{border-bottom:none}
.bar-top{display:flex;justify-content:space-between;gap:12px;font-size:13px;margin-bottom:5px}
.bar-top b{font-family:var(--fm);font-weight:600;color:var(--accent);white-space:nowrap}
.bar{height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}
.bar i{display:block;height:100%;background:linear-gradient(90deg,var(--accent),var(--accent2));border-radius:3px}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:8px 14px;vertical-align:top}
.td-name{color:var(--text);font-weight:600}
.td-extra{color:var(--muted)}
.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}
.id{display:inline-block;margin:1px 4px 1px 0;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;white-space:nowrap}
.id-keep{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.id-go{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.id-block{background:rgba(249,115,22,0.13);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}
.id:hover{filter:brightness(1.35)}
.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}
.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}
.section-header{display:flex;align-items:center;justify-content:space-between;gap:16px;padding:15px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}
.section-header:hover{background:rgba(255,255,255,0.02)}
.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}
.section-why{font-size:12px;color:var(--muted);font-weight:400;letter-spacing:0;margin-left:10px}
.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;white-space:nowrap;background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.chevron{font-size:12px;color:var(--muted)}
.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}
.copy-all-btn:hover{background:rgba(0,212,170,0.2)}
.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}
.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}
.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}
@media print{.copy-all-btn,.section-actions{display:none}}
.key{display:flex;flex-wrap:wrap;gap:16px;margin:0 0 16px;font-size:12px;color:var(--muted)}
.key-i{display:flex;align-items:center;gap:7px}
.key-i i{width:12px;height:12px;border-radius:3px;display:inline-block}
.hand{font-family:""Segoe Script"",""Bradley Hand"",""Segoe Print"",""Comic Sans MS"",cursive;font-weight:600}
.pic{padding:18px}
.sheet{display:block;width:100%;max-height:70vh;margin:0 auto 22px;border-radius:4px}
.vwbox{margin-bottom:18px}
.vwname{font-family:var(--fm);font-size:11px;color:var(--muted);letter-spacing:1px;text-transform:uppercase;margin-bottom:6px}
.vw{display:block;width:100%;max-height:68vh;background:#080c14;border:1px solid var(--border);border-radius:4px}";

        /// <summary>
        /// toggle(id) expects two elements with ids body_&lt;id&gt; and chv_&lt;id&gt;. It shows or
        /// hides the body and sets the chevron to a down or right triangle. copyText uses the async
        /// Clipboard API only in a secure context. It falls back to a temporary textarea and
        /// execCommand('copy') when that API is absent or its promise rejects. fb is a hoisted
        /// function declaration, so it can be called before its definition. The fallback swallows
        /// copy errors and still shows the toast. showToast needs an element with id toast and
        /// clears its opacity again after 2200 ms.
        /// </summary>
        private const string Js = @"function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}
function copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}
function copyId(id){copyText(id,'ID '+id+' copied');}
function copyAll(ids,n){copyText(ids,n+' IDs copied - paste into Revit: Manage > Select by ID');}
function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

        /// <summary>
        /// Routes every string placed into markup through ValueFormatter.EncodeHtml, so all values
        /// are encoded the same way.
        /// </summary>
        private static string E(string s) { return ValueFormatter.EncodeHtml(s); }
        /// <summary>
        /// Uses the invariant culture, so digits and signs do not change with the user's locale;
        /// the format pattern itself comes from StringDecoder.
        /// </summary>
        private static string E(int n) { return n.ToString(StringDecoder.GetString64(), System.Globalization.CultureInfo.InvariantCulture); }

        // CSV-safe quoting for description columns.
        private static string Csv(string s)
        {
            // Quoting applies only when the value contains a comma, a double quote or a newline.
            // In that case the whole value is wrapped in the GetString197 text, and each
            // occurrence of that text inside it is replaced by GetString198. Other values are
            // returned unchanged. A null value throws at the first Contains call, so callers must
            // pass a string.
            return (s.Contains(',') || s.Contains('"') || s.Contains('\n'))
                ? StringDecoder.GetString197() + s.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197()
                : s;
        }

        /// <summary>
        /// Joins decoded fragments around cls, then key, then value, in that order, in one chained
        /// append. Nothing is encoded here, so key and value must already be HTML-safe, normally by
        /// passing them through E.
        /// </summary>
        private static void AppendRow(StringBuilder sb, string key, string value, string cls)
        {
            sb.Append(StringDecoder.GetString199() + cls + StringDecoder.GetString106() + key + StringDecoder.GetString93())
              .Append(StringDecoder.GetString200() + value + StringDecoder.GetString184());
        }

        /// <summary>
        /// Places first and second between three decoded fragments in a single append, again
        /// without encoding, so callers encode the data first.
        /// </summary>
        private static void AppendCell(StringBuilder sb, string first, string second)
        {
            sb.Append(StringDecoder.GetString315() + first + StringDecoder.GetString129() + second + StringDecoder.GetString316());
        }
    }
}
