/*
 * Supplies the fixed parts of a single-file HTML report: a dark-theme stylesheet, a script for
 * switching between model pages, collapsing sections and copying element IDs to the clipboard, a
 * score-to-colour-and-label lookup, and an HTML-encoding shortcut. The stylesheet and script are
 * tied together by class names: the script hides and shows .mpage blocks and sets the 'on' class
 * that .switch button.on styles. The gauge CSS animates stroke-dashoffset from 408 toward a
 * --target custom property, and progress bars grow to a --w width, so markup that uses them must
 * set those variables.
 */
using Reporting;

using Resources;

namespace App.Reporting {
    public static partial class ReportAssets {
        /// <summary>
        /// Byte limit of 300 tied to logo embedding; it is private, so only code within this
        /// partial class can read it.
        /// </summary>
        private const int EmbedLogoMaxBytes = 300;

        // Dark theme stylesheet for the self-contained HTML report.
        private const string css = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace}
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
.switch{max-width:1400px;margin:0 auto;padding:16px 32px 0;display:flex;gap:10px;flex-wrap:wrap}
.switch button{background:var(--surface);border:1px solid var(--border);color:var(--muted);font-family:var(--fh);font-size:14px;font-weight:700;letter-spacing:1px;padding:8px 16px;border-radius:6px;cursor:pointer;display:flex;gap:10px;align-items:center}
.switch button b{font-family:var(--fm);font-size:12px}
.switch button.on{border-color:rgba(0,212,170,0.6);color:var(--text);background:var(--surface2)}
.hero{padding:40px 32px 32px;display:grid;grid-template-columns:auto 1fr;gap:40px;align-items:center;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto}
.model-info h1{font-size:32px;font-weight:700;letter-spacing:1px;color:var(--text)}
.model-info p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}
.model-info .refs{font-size:11px;line-height:1.7;margin-top:10px}
.score-section{display:flex;align-items:center;gap:40px;flex-wrap:wrap}
.gauge-wrap{position:relative;width:160px;height:160px;flex-shrink:0}.gauge-wrap svg{transform:rotate(-90deg)}
.gauge-bg{fill:none;stroke:var(--surface2);stroke-width:10}
.gauge-fill{fill:none;stroke-width:10;stroke-linecap:round;stroke-dasharray:408;stroke-dashoffset:408;animation:gA 1.4s cubic-bezier(.4,0,.2,1) forwards 0.3s;filter:drop-shadow(0 0 8px currentColor)}
@keyframes gA{to{stroke-dashoffset:var(--target)}}
.gauge-center{position:absolute;inset:0;display:flex;flex-direction:column;align-items:center;justify-content:center}
.gauge-pct{font-family:var(--fm);font-size:30px;font-weight:600;line-height:1}.gauge-label{font-size:10px;color:var(--muted);letter-spacing:2px;text-transform:uppercase;margin-top:4px}
.kpi-row{display:flex;gap:14px;flex-wrap:wrap}.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:14px 18px;min-width:120px}
.kpi-val{font-family:var(--fm);font-size:28px;font-weight:600;line-height:1}.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.content{max-width:1400px;margin:0 auto;padding:32px}
.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin-bottom:18px;display:flex;align-items:center;gap:10px}
.section-title::after{content:'';flex:1;height:1px;background:var(--border)}
.cat-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(300px,1fr));gap:16px;margin-bottom:40px}
.cat-card{background:var(--surface);border:1px solid var(--border);border-radius:10px;padding:20px;position:relative;overflow:hidden;transition:border-color .2s}
.cat-card::before{content:'';position:absolute;top:0;left:0;right:0;height:3px}
.cat-card.c-pass::before{background:linear-gradient(90deg,var(--pass),transparent)}
.cat-card.c-fail::before{background:linear-gradient(90deg,var(--danger),transparent)}
.cat-card.c-warn::before{background:linear-gradient(90deg,var(--warn),transparent)}
.cat-card:hover{border-color:rgba(0,212,170,0.3)}
.cat-head{display:flex;align-items:center;justify-content:space-between;margin-bottom:16px}.cat-name{font-size:14px;font-weight:700;letter-spacing:1px}
.status-pill{font-size:10px;font-weight:700;letter-spacing:1.5px;padding:3px 10px;border-radius:3px}
.status-pill.pass{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.status-pill.fail{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.status-pill.warn{background:rgba(249,115,22,0.15);color:var(--warn);border:1px solid rgba(249,115,22,0.3)}
.status-pill.skip{background:rgba(90,112,144,0.12);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}
.cat-card.c-skip{opacity:0.62}
.cat-card.c-skip::before{background:linear-gradient(90deg,var(--muted),transparent)}
.metric-row{display:flex;align-items:center;justify-content:space-between;gap:10px;padding:6px 0;border-bottom:1px solid rgba(255,255,255,0.04);font-size:13px}.metric-row:last-child{border-bottom:none}
.metric-key{color:var(--muted);flex:1}
.metric-row.skipped .metric-key{color:#3d4f6b}
.metric-val{font-family:var(--fm);font-size:12px;font-weight:600;display:flex;align-items:center;gap:6px;text-align:right}
.metric-val.ok{color:var(--pass)}.metric-val.bad{color:var(--danger)}.metric-val.warn{color:var(--warn)}.metric-val.neutral{color:var(--accent2)}.metric-val.skip{color:var(--muted)}
.dot{width:6px;height:6px;border-radius:50%;display:inline-block;flex-shrink:0}
.dot.ok{background:var(--pass);box-shadow:0 0 6px var(--pass)}.dot.bad{background:var(--danger);box-shadow:0 0 6px var(--danger)}.dot.warn{background:var(--warn);box-shadow:0 0 6px var(--warn)}.dot.neutral{background:var(--accent2)}.dot.skip{background:var(--muted)}
.prog-wrap{display:flex;align-items:center;gap:10px;padding:6px 0;border-bottom:1px solid rgba(255,255,255,0.04)}
.prog-label{font-size:12px;color:var(--muted);width:100px;flex-shrink:0}
.prog-bar{flex:1;height:5px;background:rgba(255,255,255,0.06);border-radius:3px;overflow:hidden}
.prog-fill{height:100%;border-radius:3px;width:0;animation:pA 1s ease forwards 0.5s}
@keyframes pA{to{width:var(--w)}}
.prog-fill.ok{background:linear-gradient(90deg,var(--pass),#4ade80)}.prog-fill.bad{background:linear-gradient(90deg,var(--danger),#ff8fa3)}
.prog-val{font-family:var(--fm);font-size:11px;color:var(--muted);white-space:nowrap}
.issues-grid{display:flex;flex-direction:column;gap:8px;margin-bottom:32px}
.issue-item{background:var(--surface);border:1px solid rgba(255,77,109,0.2);border-left:3px solid var(--danger);border-radius:6px;padding:12px 16px;display:flex;align-items:flex-start;gap:12px}
.issue-tag{font-size:9px;font-weight:700;letter-spacing:1.5px;padding:2px 8px;border-radius:3px;background:rgba(255,77,109,0.15);color:var(--danger);flex-shrink:0;margin-top:1px;white-space:nowrap}
.issue-text{font-size:12px;color:var(--text);line-height:1.5;font-family:var(--fm);word-break:break-word}
.issue-text a{color:var(--accent);text-decoration:none;margin-left:8px;white-space:nowrap}
.pass-item{background:var(--surface);border:1px solid rgba(34,197,94,0.1);border-left:3px solid var(--pass);border-radius:6px;padding:9px 16px;display:flex;align-items:flex-start;gap:12px}
.pass-check{color:var(--pass);font-size:13px;flex-shrink:0;margin-top:1px}
.pass-text{font-size:12px;color:var(--muted);line-height:1.5;font-family:var(--fm)}
.metrics-table{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px;margin-bottom:40px}
.metrics-table th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:2px solid var(--border)}
.metrics-table td{padding:8px 14px;border-bottom:1px solid rgba(255,255,255,0.04)}
.metrics-table tr:hover td{background:rgba(255,255,255,0.02)}
.metrics-table td.num{color:var(--accent);text-align:right}.metrics-table td.ok{color:var(--pass)}.metrics-table td.fail{color:var(--danger)}
.metrics-table tr.skipped td{color:#3d4f6b}.metrics-table td.skip{color:var(--muted)}.metrics-table td.why{color:var(--muted);text-align:right;font-size:11px}
.dsections{display:flex;flex-direction:column;gap:24px;margin-bottom:40px}
.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden}
.section-header{display:flex;align-items:center;justify-content:space-between;padding:16px 20px;cursor:pointer;user-select:none;border-bottom:1px solid var(--border)}
.section-header:hover{background:rgba(255,255,255,0.02)}
.section-title-text{font-size:14px;font-weight:700;letter-spacing:1px;color:var(--text)}
.section-count{font-family:var(--fm);font-size:11px;font-weight:700;padding:3px 10px;border-radius:3px;background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.chevron{font-size:12px;color:var(--muted)}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 16px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border)}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:10px 16px;vertical-align:top}
.td-name{color:var(--text);font-weight:600}.td-id{color:var(--accent);cursor:pointer;white-space:nowrap}.td-id:hover{text-decoration:underline}.td-extra{color:var(--muted)}
.id-copy-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:3px;padding:2px 8px;font-size:10px;cursor:pointer;font-family:var(--fm);margin-left:6px}
.id-copy-btn:hover,.copy-all-btn:hover{background:rgba(0,212,170,0.2)}
.copy-all-btn{background:rgba(0,212,170,0.1);border:1px solid rgba(0,212,170,0.2);color:var(--accent);border-radius:4px;padding:6px 14px;font-size:11px;cursor:pointer;font-family:var(--fm);letter-spacing:1px}
.section-actions{padding:12px 16px;border-top:1px solid var(--border);display:flex;align-items:center;gap:12px;background:rgba(0,0,0,0.2);flex-wrap:wrap}
.section-actions-label{font-size:11px;color:var(--muted);font-family:var(--fm)}
.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:700px){.hero{grid-template-columns:1fr}.cat-grid{grid-template-columns:1fr}header{padding:0 16px}.content,.hero,.switch{padding-left:16px;padding-right:16px}}
@media print{.switch,.id-copy-btn,.copy-all-btn,.section-actions{display:none}.mpage{display:block!important;page-break-before:always}}";

        /// <summary>
        /// The page script depends on markup order and id names. showModel(i) shows only the i-th
        /// .mpage and marks the i-th .switch button 'on', so pages and buttons must appear in
        /// matching order. toggle(id) needs elements body_&lt;id&gt; and chv_&lt;id&gt; and throws
        /// if either is absent. copyText uses the async clipboard only in a secure context;
        /// otherwise, or if that call is rejected, it copies through a temporary textarea.
        /// showToast needs an element with id toast and fades it after 2200 ms. The print rule
        /// forces every .mpage visible, overriding the inline display:none that showModel sets.
        /// </summary>
        private const string scr = @"function showModel(i){document.querySelectorAll('.mpage').forEach(function(p,j){p.style.display=j===i?'':'none';});document.querySelectorAll('.switch button').forEach(function(b,j){b.className=j===i?'on':'';});window.scrollTo(0,0);}
function toggle(id){var b=document.getElementById('body_'+id),c=document.getElementById('chv_'+id);if(b.style.display==='none'){b.style.display='';c.innerHTML='&#9660;';}else{b.style.display='none';c.innerHTML='&#9658;';}}
function copyText(t,msg){function ok(){showToast(msg);}if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(ok,function(){fb();});}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);ok();}}
function copyId(id){copyText(id,'ID '+id+' copied!');}
function copyAll(ids){copyText(ids,'All IDs copied - paste into Revit: Manage > Select by ID');}
function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

        /// <summary>Score ring colour and band label for a percentage score (thresholds 95, 85, 70, 50).</summary>
        private static (string Ring, string Band) RingColors(double pct)
        {
            // Branches are tried top-down with inclusive bounds, so a score exactly on a threshold
            // gets the higher band: 95 takes this first branch and 94.99 falls to the next.
            // Nothing clamps the input, so scores above 100 also land here.
            if (pct >= 95) return (StringDecoder.GetString111(), StringDecoder.GetString1582());
            // Reuses the top band's ring colour lookup but pairs it with a different band label;
            // e.g. 90, or exactly 85, ends here.
            if (pct >= 85) return (StringDecoder.GetString111(), StringDecoder.GetString1581());
            // Covers 70 up to just under 85; e.g. 72.5 returns this pair.
            if (pct >= 70) return (StringDecoder.GetString109(), StringDecoder.GetString1580());
            // Covers 50 up to just under 70; exactly 50 still lands here rather than in the lowest
            // band.
            if (pct >= 50) return (StringDecoder.GetString112(), StringDecoder.GetString1579());
            // Catch-all for anything under 50, including negative scores and NaN, because every
            // comparison with NaN is false and so skips all the branches above.
            return (StringDecoder.GetString115(), StringDecoder.GetString1578());
        }

        /// <summary>
        /// Short alias so code in this class can write Encode(x); what gets escaped is decided
        /// entirely by ValueFormatter.EncodeHtml.
        /// </summary>
        private static string Encode(string s) => ValueFormatter.EncodeHtml(s);
    }
}
