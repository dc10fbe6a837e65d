/*
 * Turns report values into HTML text, taking every fixed fragment and format pattern from
 * StringDecoder. The formatting helpers map doubles, flags and arrays to strings with the
 * invariant culture. Each numeric helper checks NaN first and returns a placeholder for it instead
 * of formatting. The append helpers receive a StringBuilder through small ref structs and write a
 * preamble, cells, labels and delimited rows into it in call order. The class also embeds the
 * page's stylesheet and a script that copies an ID and shows a fading toast.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Reporting;
using Resources;

namespace HtmlReport
{
    public static class HtmlRenderer {

        private static string Encode(string s)
        {
            return ValueFormatter.EncodeHtml(s);
        }
        
        /// <summary>
        /// Formats with the pattern from StringDecoder.GetString64 and the invariant culture, so
        /// the output does not vary with the machine's regional settings.
        /// </summary>
        private static string FormatInteger(int value)
        {
            return value.ToString(StringDecoder.GetString64(), global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Values with magnitude 1000 or more are divided by 1000 and get the lun() suffix; smaller
        /// ones keep their value and get kkb(). For example, 2500 becomes 2.5 formatted with the
        /// mke() pattern plus lun(). Because Math.Abs is tested, -1500 takes the same path as -1.5.
        /// A value of 999.9 stays unscaled and uses the mhu() pattern.
        /// </summary>
        public static string FormatNumber(double value)
        {
            if ((!double.IsNaN(value)))
            {
                if ((global::System.Math.Abs(value) >= 1000d))
                {
                    return ((value / 1000d)
                                .ToString(StringDecoder.mke(), global::System.Globalization.CultureInfo.InvariantCulture) 
                            + StringDecoder.lun());
                }
                return ((value.ToString(StringDecoder.mhu(), global::System.Globalization.CultureInfo.InvariantCulture) + StringDecoder.kkb()));
            }
            // NaN never reaches either format call and maps straight to the mkf() text.
            return StringDecoder.mkf();
        }

        /// <summary>
        /// Formats with the ofr() pattern and appends lmv(). NaN instead returns GetString51, the
        /// same fallback FormatTriple uses for a null array.
        /// </summary>
        private static string FormatWithSuffix(double value)
        {
            if ((!double.IsNaN(value)))
            {
                return ((value.ToString(StringDecoder.ofr(), global::System.Globalization.CultureInfo.InvariantCulture) + StringDecoder.lmv()));
            }
            return StringDecoder.GetString51();
        }

        /// <summary>
        /// A shorter array than three elements throws IndexOutOfRangeException, and elements past
        /// index 2 are ignored. The ofs() composite format receives the first three values under
        /// the invariant culture.
        /// </summary>
        private static string FormatTriple(double[] values)
        {
            if ((values != null))
            {
                return string.Format(
                    global::System.Globalization.CultureInfo.InvariantCulture,
                        StringDecoder.ofs(), values[0], values[1], values[2]);
            }
            return StringDecoder.GetString51();
        }

        /// <summary>
        /// There are three outcomes. When known is false the result is mmi() whatever value holds;
        /// otherwise false maps to oft() and true maps to ofu(). An unknown state therefore stays
        /// distinct from a definite false.
        /// </summary>
        private static string FormatFlag(bool value, bool known)
        {
            if ((known == true))
            {
                if(value == false)
                {
                    return StringDecoder.oft();
                }
                return StringDecoder.ofu();
            }
            return StringDecoder.mmi();
        }

        /// <summary>
        /// RowRef, CellRef and LabelRef each wrap one StringBuilder and are passed by ref. Every
        /// append lands in the builder the caller stored in the struct. A default struct holds
        /// null, so appending through it throws NullReferenceException.
        /// </summary>
        private struct RowRef
        {
            public global::System.Text.StringBuilder RowBuilder;
        }

        private struct CellRef
        {
            public global::System.Text.StringBuilder CellBuilder;
        }

        private struct LabelRef
        {
            public global::System.Text.StringBuilder LabelBuilder;
        }

        private sealed class EmptyHolder {

        }

        /// <summary>
        /// Appends eleven StringDecoder fragments in a fixed order. Reordering or inserting calls
        /// changes the start of the output.
        /// </summary>
        private static void AppendPreamble(global::System.Text.StringBuilder builder)
        {
            builder
                .Append(StringDecoder.ogz())
                .Append(StringDecoder.oha())
                .Append(StringDecoder.ohb())
                .Append(StringDecoder.ohc())
                .Append(StringDecoder.ohd())
                .Append(StringDecoder.ohe())
                .Append(StringDecoder.ohf())
                .Append(StringDecoder.ohg())
                .Append(StringDecoder.ohh())
                .Append(StringDecoder.ohi())
                .Append(StringDecoder.ohj());
        }

        /// <summary>
        /// Writes two fragments. The first places cssClass and label between GetString199,
        /// GetString106 and GetString93; the second places value between GetString200 and
        /// GetString184. All three arguments go in as passed, with no call to Encode, unlike
        /// AppendLabel.
        /// </summary>
        private static void AppendCell(string label, string value, string cssClass, ref CellRef cell)
        {
            cell
                .CellBuilder
                .Append($"{StringDecoder.GetString199()}{cssClass}{StringDecoder.GetString106()}{label}{StringDecoder.GetString93()}")
                .Append($"{StringDecoder.GetString200()}{value}{StringDecoder.GetString184()}");
        }

        /// <summary>
        /// Both name and value pass through Encode, which delegates to ValueFormatter.EncodeHtml,
        /// before being placed between GetString315, GetString129 and GetString316.
        /// </summary>
        private static void AppendLabel(string name, string value, ref LabelRef label)
        {
            label.LabelBuilder.Append($"{StringDecoder.GetString315()}{Encode(name)}{StringDecoder.GetString129()}{Encode(value)}{StringDecoder.GetString316()}");
        }

        /// <summary>
        /// Each cell is wrapped in the GetString197 text W, after any W inside it is replaced by
        /// GetString198. Null cells become GetString18 first. Cells are joined with GetString194
        /// (S), and kvp() ends the row. For example, {a, null} gives W a W S W GetString18 W, then
        /// kvp(). A null array makes Select throw ArgumentNullException.
        /// </summary>
        private static void AppendRow(string[] cells, ref RowRef row)
        {
            row
                .RowBuilder
                .Append(string.Join(StringDecoder.GetString194(), cells.Select(static c =>  StringDecoder.GetString197() + (c ?? StringDecoder.GetString18()).Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197())))
                .Append(StringDecoder.kvp());
        }
        /// <summary>
        /// Colors and fonts are defined once as custom properties in :root and reused through
        /// var(). The pill classes yes, no and unk, the total.clean class and the verdict warn,
        /// good and bad classes select status colors, and td-num right-aligns numbers. The toast
        /// starts at opacity 0 with a 0.3s transition so the script can fade it. Below 800px width
        /// the hero grid collapses to one column.
        /// </summary>
        private const string StyleSheet = @":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace}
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
.total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--danger);line-height:1}
.total.clean b{color:var(--pass)}
.total span{font-size:14px;color:var(--muted)}
.verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:820px;line-height:1.6}
.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:500px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}
.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}
.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.content{max-width:1400px;margin:0 auto;padding:32px}
.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:28px}
.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}
.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}
.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:28px}
.note b{color:var(--text)}
.note.bad{border-left-color:var(--danger)}
.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:28px}
.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}
.scroll{overflow-x:auto}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:8px 14px;vertical-align:top}
.dt tr.ref{background:rgba(0,212,170,0.05)}
.td-name{color:var(--text);font-weight:600}
.td-extra{color:var(--muted)}
.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}
.pill{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 8px;border-radius:3px;white-space:nowrap}
.yes{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.no{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}
.unk{background:rgba(90,112,144,0.14);color:var(--muted);border:1px solid rgba(90,112,144,0.35)}
.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}
.id{display:inline-block;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;background:rgba(0,212,170,0.12);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}
.id:hover{filter:brightness(1.35)}
.log{font-family:var(--fm);font-size:12px;color:var(--text);padding:10px 18px;border-bottom:1px solid rgba(255,255,255,0.04)}
.log:last-child{border-bottom:none}
.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}";
        /// <summary>
        /// copyId uses navigator.clipboard only in a secure context. Otherwise it falls back to a
        /// temporary textarea and execCommand('copy'), and fb also serves as writeText's rejection
        /// handler; it works before its text because function declarations are hoisted. execCommand
        /// errors are caught and ignored, and the toast shows either way. showToast needs an
        /// element with id toast and sets its opacity to 1, then back to 0 after 2200 ms.
        /// </summary>
        private const string Script = @"function copyId(id){var t=String(id);if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(function(){showToast('ID '+t+' copied');},fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);showToast('ID '+t+' copied');}}
function showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";
        /// <summary>
        /// Uses the same mke() pattern as FormatNumber's scaled branch, so FormatNumber(2500)
        /// equals FormatPlain(2.5) followed by lun(). NaN gives GetString18 instead of a formatted
        /// number.
        /// </summary>
        internal static string FormatPlain(double value)
        {
            if ((!double.IsNaN(value)))
            {
                return value.ToString(StringDecoder.mke(), global::System.Globalization.CultureInfo.InvariantCulture);
            }
            return StringDecoder.GetString18();
        }

        /// <summary>
        /// value is only tested for NaN, which yields lpy() whatever passed says. Any other value
        /// gives ojg() when passed is true and ojf() when it is false.
        /// </summary>
        internal static string FormatStatus(bool passed, double value)
        {
            if ((!double.IsNaN(value)))
            {
                if (passed == false)
                {
                    return StringDecoder.ojf();
                }
                return StringDecoder.ojg();
            }
            return StringDecoder.lpy();
        }
    }
}
