/*
 * Holds the stylesheet and script embedded in a generated HTML report page, plus helpers that
 * append markup fragments to a StringBuilder. The helpers receive the builder through small writer
 * structs passed by ref, so every fragment lands in the caller's single builder in call order.
 * Class names written by the helpers, such as "fact", must match the selectors in the stylesheet.
 * Numbers are formatted with the invariant culture, so output does not change with the machine's
 * locale.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Reporting;
using Resources;

namespace Reporting2
{
    public static class ReportTemplates
    {
        /// <summary>
        /// A verbatim string, so the font-name quotes are doubled. Colours come from the custom
        /// properties in :root, and every rule refers to them by var(). The .o-ok, .o-warn, .o-bad,
        /// .o-info and .o-mute classes style the small status pills. #toast stays invisible until
        /// the script adds the "on" class. The .wm watermark is fixed behind the page with
        /// pointer-events off. Below 800px wide the hero grid drops to one column.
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
.hero h1{font-size:28px;font-weight:700;letter-spacing:0.5px;line-height:1.3}
.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}
.verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:820px;line-height:1.6}
.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:480px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:108px}
.kpi-val{font-family:var(--fm);font-size:26px;font-weight:600;line-height:1}
.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.content{max-width:1400px;margin:0 auto;padding:32px}
.section-title{font-size:12px;font-weight:700;letter-spacing:3px;text-transform:uppercase;color:var(--muted);margin:26px 0 18px;display:flex;align-items:center;gap:10px}
.section-title:first-child{margin-top:0}
.section-title::after{content:'';flex:1;height:1px;background:var(--border)}
.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:22px}
.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted);min-width:150px}
.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:13px;font-weight:600;margin-top:3px;word-break:break-all}
.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:22px}
.note.warn{border-left-color:var(--warn)}
.note b{color:var(--text)}
.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:8px 14px;vertical-align:top}
.td-name{color:var(--text);font-weight:600;white-space:nowrap}
.td-extra{color:var(--muted)}
.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}
.o{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;white-space:nowrap}
.o-ok{background:rgba(34,197,94,0.15);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.o-warn{background:rgba(249,115,22,0.15);color:var(--warn);border:1px solid rgba(249,115,22,0.35)}
.o-bad{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.o-info{background:rgba(14,165,233,0.13);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}
.o-mute{background:rgba(90,112,144,0.13);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}
.tag{display:inline-block;font-size:10px;letter-spacing:1px;text-transform:uppercase;color:var(--warn);border:1px solid rgba(249,115,22,0.35);border-radius:3px;padding:1px 6px;margin-left:6px}
.ids{display:flex;gap:8px;align-items:center;padding:10px 14px;background:var(--surface2);border-top:1px solid var(--border)}
.btn{background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);font-family:var(--fh);font-size:11px;font-weight:700;letter-spacing:1.5px;text-transform:uppercase;padding:6px 14px;border-radius:4px;cursor:pointer}
.btn:hover{background:rgba(0,212,170,0.2)}
#toast{position:fixed;left:50%;bottom:28px;transform:translateX(-50%) translateY(20px);background:var(--surface2);border:1px solid var(--accent);color:var(--accent);padding:10px 20px;border-radius:6px;font-size:13px;letter-spacing:1px;opacity:0;transition:.25s;z-index:300}
#toast.on{opacity:1;transform:translateX(-50%) translateY(0)}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}";

        /// <summary>
        /// copyAll puts the id text on the clipboard and shows a toast with the count n only after
        /// the write succeeds. There is no rejection handler, so a failed write shows nothing.
        /// toast needs an element with id "toast" on the page and removes the "on" class again
        /// after 2200 ms.
        /// </summary>
        private const string Script = @"function copyAll(ids,n){navigator.clipboard.writeText(ids).then(function(){toast(n+' id(s) copied - paste into Revit’s Select by ID')})}
function toast(m){var t=document.getElementById('toast');t.textContent=m;t.classList.add('on');setTimeout(function(){t.classList.remove('on')},2200)}";

        /// <summary>
        /// All HTML escaping goes through ValueFormatter.EncodeHtml. The helpers below do not call
        /// it, so text for them must be encoded first.
        /// </summary>
        private static string Encode(string s) => ValueFormatter.EncodeHtml(s);
        /// <summary>
        /// "N0" rounds to a whole number with comma group separators, so 1234567 gives "1,234,567".
        /// </summary>
        private static string FormatNumber(int a) => a.ToString("N0", CultureInfo.InvariantCulture);
        /// <summary>
        /// The double overload also drops decimals, so 1234.6 gives "1,235".
        /// </summary>
        private static string FormatNumber(double a) => a.ToString("N0", CultureInfo.InvariantCulture);

        private static void SectionRow(string label, string colorVar, string columns, ref SectionWriter writer)
        {
            // The interpolated values go in as given: columns first, then label, then colorVar,
            // each placed between fixed fragments from StringDecoder. Reordering the arguments
            // changes the markup.
            writer.builder
                .Append($"{StringDecoder.GetString199()}{columns}{StringDecoder.GetString106()}{label}{StringDecoder.GetString93()}")
                .Append($"{StringDecoder.GetString200()}{colorVar}{StringDecoder.GetString184()}");
        }

        private static void FactBox(string label, string value, ref ListWriter writer)
        {
            // Produces markup like <div class="fact">Label<b>Value</b></div>. The stylesheet's
            // ".fact b" rule puts the value on its own line in the monospace font and lets it
            // break anywhere.
            writer.builder.Append($"<div class=\"fact\">{label}<b>{value}</b></div>");
        }

        /// <summary>
        /// Holds only the builder reference, so a copy of the struct still appends to the same
        /// StringBuilder. LayoutKind.Auto lets the runtime choose field layout. A separate type per
        /// helper keeps SectionRow and FactBox from taking each other's writer.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct SectionWriter
        {
            public StringBuilder builder;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct ListWriter
        {
            /// <summary>
            /// Same shape as SectionWriter; only its type differs.
            /// </summary>
            public StringBuilder builder;
        }
    }
}
