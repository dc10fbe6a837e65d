using System.Globalization;
using System.Text;
using Reporting;
using Resources;

namespace Reporting2;

/// <summary>
/// Shared HTML and table-building helpers.
/// </summary>
public static class ReportHtmlCommon
{
    /// <summary>
    /// Stylesheet shared by the comparison and report HTML.
    /// </summary>
    private const string ReportStylesheet = """
:root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--violet:#a78bfa;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:"Rajdhani","Segoe UI",sans-serif;--fm:"JetBrains Mono","Consolas","Courier New",monospace}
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
.verdict{margin-top:16px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:860px;line-height:1.6}
.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}
.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:480px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:112px}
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
.note b{color:var(--text)}
.section{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:16px}
.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}
.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}
.dt thead th.td-num{text-align:right}
.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}
.dt td{padding:8px 14px;vertical-align:top}
.td-name{color:var(--text);font-weight:600}
.td-extra{color:var(--muted);word-break:break-all}
.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}
.o{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;white-space:nowrap}
.o-void{background:rgba(255,77,109,0.15);color:var(--danger);border:1px solid rgba(255,77,109,0.35)}
.o-dup{background:rgba(249,115,22,0.16);color:var(--warn);border:1px solid rgba(249,115,22,0.4)}
.o-chg{background:rgba(167,139,250,0.15);color:var(--violet);border:1px solid rgba(167,139,250,0.35)}
.o-chk{background:rgba(14,165,233,0.14);color:var(--accent2);border:1px solid rgba(14,165,233,0.35)}
.o-ok{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}
.o-closed{background:rgba(90,112,144,0.14);color:var(--muted);border:1px solid rgba(90,112,144,0.3)}
.why{margin-top:6px;color:var(--muted);font-family:var(--fh);font-size:12.5px;line-height:1.5}
.cf{margin-top:7px;padding-left:10px;border-left:2px solid var(--border)}
.cf div{color:var(--muted);font-size:11px;line-height:1.7}
.cf b{color:var(--text)}
.nav{display:flex;gap:10px;flex-wrap:wrap;margin:0 0 22px;position:sticky;top:64px;z-index:30;
  background:var(--bg);padding:10px 0}
.nav button{flex:1 1 220px;min-width:200px;text-align:left;background:var(--surface);
  border:1px solid var(--border);border-left:3px solid var(--border);border-radius:9px;
  padding:12px 16px;color:var(--muted);cursor:pointer;font-family:var(--fh)}
.nav button:hover{border-color:var(--accent2)}
.nav button.on{border-left-color:var(--accent);background:var(--surface2);color:var(--text)}
.nav b{display:block;font-size:14px;font-weight:700;letter-spacing:.4px}
.nav span{display:block;font-family:var(--fm);font-size:11px;color:var(--muted);margin-top:4px}
.pane{display:none}
.pane.on{display:block}
.part{margin:0 0 20px}
.part h2{font-size:24px;font-weight:700;letter-spacing:.5px}
.part .n{font-family:var(--fm);font-size:11px;color:var(--accent);letter-spacing:3px;text-transform:uppercase}
.part p{margin-top:7px;font-size:13.5px;color:var(--muted);line-height:1.6;max-width:860px}
a.acc{color:var(--accent2);text-decoration:none;border-bottom:1px dotted rgba(14,165,233,.45)}
a.acc:hover{color:var(--accent);border-bottom-color:var(--accent)}
.bar{top:140px}
.bar{display:flex;gap:9px;flex-wrap:wrap;align-items:center;margin:0 0 14px;padding:12px 14px;
  background:var(--surface);border:1px solid var(--border);border-radius:9px;position:sticky;top:64px;z-index:20}
.bar input,.bar select{font-family:var(--fm);font-size:12px;padding:7px 9px;border-radius:6px;
  border:1px solid var(--border);background:var(--surface2);color:var(--text)}
.bar input{flex:1;min-width:180px}
.bar input:focus,.bar select:focus{outline:none;border-color:var(--accent)}
.bar .count{font-family:var(--fm);font-size:11px;color:var(--muted);margin-left:auto;white-space:nowrap}
.bar button{font-family:var(--fh);font-size:12px;font-weight:600;padding:7px 12px;border-radius:6px;
  border:1px solid var(--border);background:var(--surface2);color:var(--muted);cursor:pointer}
.bar button:hover{border-color:var(--accent);color:var(--accent)}
tr.hide{display:none}
footer{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}
@media(max-width:800px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}}
""";

    private static int sequence;

    /// <summary>Escape text for HTML.</summary>
    private static string E(string s) => ValueFormatter.EncodeHtml(s);

    /// <summary>Invariant integer string.</summary>
    private static string I(int n) => n.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);

    /// <summary>Cell with one text block.</summary>
    private static void Td(StringBuilder sb, string cls, string primary, string secondary)
    {
        // The secondary block is written first and only when it is non-empty, wrapped in its own
        // pair of fragments. An empty secondary adds the GetString18 text instead, and secondary
        // text is never escaped.
        sb.Append(StringDecoder.GetString574())
            .Append(secondary.Length > 0 ? StringDecoder.GetString575() + secondary + StringDecoder.GetString197() : StringDecoder.GetString18());
        // The class and the escaped primary text come next, so in the output the secondary block
        // comes before the primary text, not after it.
        sb.Append(StringDecoder.GetString323()).Append(cls).Append(StringDecoder.GetString576())
            .Append(E(primary)).Append(StringDecoder.GetString184());
    }

    /// <summary>
    /// Writes one row with two values: the row fragment, an optional flag fragment, the class, then
    /// the escaped label and both escaped values with fixed separators between them.
    /// </summary>
    private static void AppendRow(StringBuilder sb, string cls, string label, string valueA, string valueB, bool flagged = false)
    {
        // When flagged is false, the GetString18 text takes the place of the flag fragment, so the
        // sequence of fragments stays the same for unflagged rows.
        sb.Append(StringDecoder.GetString2279())
            .Append(flagged ? StringDecoder.GetString2280() : StringDecoder.GetString18())
            .Append(StringDecoder.GetString2281()).Append(cls).Append(StringDecoder.GetString106());
        // The label is escaped before the GetString93 fragment, which is the same fragment that
        // CloseElement writes.
        sb.Append(StringDecoder.GetString2282()).Append(E(label)).Append(StringDecoder.GetString93());
        // valueA always comes before valueB, and GetString1605 is the last fragment the row
        // writes.
        sb.Append(StringDecoder.GetString2283()).Append(E(valueA))
            .Append(StringDecoder.GetString2284()).Append(E(valueB))
            .Append(StringDecoder.GetString1605());
    }

    /// <summary>
    /// Appends only the GetString93 fragment, without checking what was written before; it is up to
    /// the caller to place the call correctly.
    /// </summary>
    private static void CloseElement(StringBuilder sb)
    {
        sb.Append(StringDecoder.GetString93());
    }

    /// <summary>
    /// Writes a toolbar tied to id. The id is spliced in unescaped, so it must be text that can
    /// stand inside the markup as it is. Each of the three flags adds one optional fragment.
    /// </summary>
    private static void AppendToolbar(StringBuilder sb, string id, bool first, bool second, bool third)
    {
        // The two leading fragments are written whatever the flags are.
        sb.Append(StringDecoder.GetString2294()).Append(id).Append(StringDecoder.GetString106());
        // The id goes into every fragment group: four times with all flags false and seven times
        // with all flags true.
        sb.Append(StringDecoder.GetString2295()).Append(id).Append(StringDecoder.GetString2296());
        // The optional fragments come in the fixed order first, second, third, and each ends with
        // GetString2298. With every flag false, only the fixed leading and trailing fragments
        // remain.
        if (first)
        {
            sb.Append(StringDecoder.GetString2297()).Append(id).Append(StringDecoder.GetString2298());
        }

        if (second)
        {
            sb.Append(StringDecoder.GetString2299()).Append(id).Append(StringDecoder.GetString2298());
        }

        if (third)
        {
            sb.Append(StringDecoder.GetString2300()).Append(id).Append(StringDecoder.GetString2298());
        }

        // The two trailing fragments always follow the optional ones, in this order.
        sb.Append(StringDecoder.GetString2301()).Append(id).Append(StringDecoder.GetString2302());
        // The last fragment written is GetString93, the same one that CloseElement appends.
        sb.Append(StringDecoder.GetString2303()).Append(id).Append(StringDecoder.GetString1668())
            .Append(StringDecoder.GetString93());
    }

    /// <summary>
    /// Writes one label and value pair, with both parts escaped, placed between three fixed
    /// fragments and with the label first.
    /// </summary>
    private static void AppendPair(StringBuilder sb, string label, string value)
    {
        sb.Append(StringDecoder.GetString315()).Append(E(label))
            .Append(StringDecoder.GetString129()).Append(E(value))
            .Append(StringDecoder.GetString316());
    }

    /// <summary>
    /// Appends the single fragment GetString2374 and nothing else; it checks nothing about what
    /// came before.
    /// </summary>
    private static void AppendTail(StringBuilder sb)
    {
        sb.Append(StringDecoder.GetString2374());
    }
}
