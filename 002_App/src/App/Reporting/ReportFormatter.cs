/*
 * Holds the fixed stylesheet and script for an HTML report page, plus static helpers that turn
 * numbers, status and category values, and free text into display strings for HTML, CSV and drawn
 * coordinates. Format strings, suffixes, placeholders and mapped labels all come from
 * StringDecoder calls, so the visible wording is set there rather than here. ToPixel and ToYPixel
 * share one LayoutMetrics value that supplies the scale factors and vertical origin.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Reporting;
using Resources;

namespace App.Reporting;

public static class ReportFormatter
{
    /// <summary>
    /// Page CSS. Colours live in custom properties on :root. The .toast rule starts at opacity 0
    /// with a 0.3s transition, which showToast in Script relies on. Below 900px wide, the hero grid
    /// collapses to a single column.
    /// </summary>
    private const string Stylesheet = ":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--border:#1e2d4a;--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;--text:#e2eaf4;--muted:#5a7090;--gl:rgba(0,212,170,0.04);--fh:\"Rajdhani\",\"Segoe UI\",sans-serif;--fm:\"JetBrains Mono\",\"Consolas\",\"Courier New\",monospace}\r\n*{box-sizing:border-box;margin:0;padding:0}\r\nbody{background:var(--bg);color:var(--text);font-family:var(--fh);min-height:100vh;background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}\r\n.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.055}\r\n.page{position:relative;z-index:1}\r\nheader{position:sticky;top:0;z-index:100;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);border-bottom:1px solid var(--border);padding:0 32px;height:64px;display:flex;align-items:center;justify-content:space-between}\r\n.logo{display:flex;align-items:center;gap:12px}.logo img{width:36px;height:36px}\r\n.logo-text{font-size:20px;font-weight:700;letter-spacing:3px;color:var(--accent)}.logo-sub{font-size:10px;color:var(--muted);letter-spacing:2px}\r\n.header-right{display:flex;align-items:center;gap:20px}\r\n.badge-type{padding:4px 14px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:2px;background:rgba(0,212,170,0.12);border:1px solid rgba(0,212,170,0.35);color:var(--accent);text-transform:uppercase}\r\n.header-date{font-family:var(--fm);font-size:11px;color:var(--muted)}\r\n.hero{padding:36px 32px 28px;border-bottom:1px solid var(--border);max-width:1400px;margin:0 auto;display:grid;grid-template-columns:1fr auto;gap:40px;align-items:center}\r\n.hero h1{font-size:30px;font-weight:700;letter-spacing:1px}\r\n.hero p{font-family:var(--fm);font-size:12px;color:var(--muted);margin-top:8px;letter-spacing:1px;text-transform:uppercase}\r\n.total{margin-top:18px;display:flex;align-items:baseline;gap:14px}\r\n.total b{font-family:var(--fm);font-size:44px;font-weight:600;color:var(--danger);line-height:1}\r\n.total.clean b{color:var(--pass)}\r\n.total span{font-size:14px;color:var(--muted)}\r\n.verdict{margin-top:14px;padding:12px 18px;border-radius:8px;border:1px solid var(--border);border-left:3px solid var(--accent);background:var(--surface);font-size:14px;max-width:820px;line-height:1.6}\r\n.verdict.warn{border-left-color:var(--warn)}.verdict.good{border-left-color:var(--pass)}.verdict.bad{border-left-color:var(--danger)}\r\n.kpi-row{display:flex;gap:12px;flex-wrap:wrap;justify-content:flex-end;max-width:520px}\r\n.kpi{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 16px;min-width:118px}\r\n.kpi-val{font-family:var(--fm);font-size:24px;font-weight:600;line-height:1}\r\n.kpi-label{font-size:11px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}\r\n.content{max-width:1400px;margin:0 auto;padding:32px}\r\n.facts{display:flex;flex-wrap:wrap;gap:10px;margin-bottom:28px}\r\n.fact{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:11px 16px;font-size:13px;color:var(--muted)}\r\n.fact b{display:block;color:var(--text);font-family:var(--fm);font-size:14px;font-weight:600;margin-top:3px}\r\n.note{background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);border-radius:8px;padding:14px 18px;font-size:13px;color:var(--muted);line-height:1.6;margin-bottom:28px}\r\n.note b{color:var(--text)}\r\n.note.bad{border-left-color:var(--danger)}\r\n.note ul{margin:8px 0 0 18px}.note li{margin:4px 0}\r\n.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;overflow:hidden;margin-bottom:28px}\r\n.card h3{font-size:12px;font-weight:700;letter-spacing:2px;text-transform:uppercase;color:var(--muted);padding:14px 18px;border-bottom:1px solid var(--border)}\r\n.scroll{overflow-x:auto}\r\n.dt{width:100%;border-collapse:collapse;font-family:var(--fm);font-size:12px}\r\n.dt thead th{text-align:left;padding:10px 14px;background:var(--surface2);color:var(--muted);font-size:10px;letter-spacing:2px;text-transform:uppercase;border-bottom:1px solid var(--border);white-space:nowrap}\r\n.dt thead th.td-num{text-align:right}\r\n.dt tbody tr{border-bottom:1px solid rgba(255,255,255,0.04)}.dt tbody tr:last-child{border-bottom:none}.dt tbody tr:hover{background:rgba(255,255,255,0.02)}\r\n.dt td{padding:8px 14px;vertical-align:top}\r\n.td-name{color:var(--text);font-weight:600}\r\n.td-extra{color:var(--muted)}\r\n.td-num{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}\r\n.pill{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 8px;border-radius:3px;white-space:nowrap}\r\n.yes{background:rgba(34,197,94,0.14);color:var(--pass);border:1px solid rgba(34,197,94,0.3)}\r\n.no{background:rgba(255,77,109,0.14);color:var(--danger);border:1px solid rgba(255,77,109,0.3)}\r\n.mid{background:rgba(249,115,22,0.14);color:var(--warn);border:1px solid rgba(249,115,22,0.32)}\r\n.unk{background:rgba(90,112,144,0.14);color:var(--muted);border:1px solid rgba(90,112,144,0.35)}\r\n.tag{display:inline-block;font-size:10px;font-weight:700;letter-spacing:1px;text-transform:uppercase;padding:2px 7px;border-radius:3px;background:rgba(14,165,233,0.15);color:var(--accent2);border:1px solid rgba(14,165,233,0.3)}\r\n.id{display:inline-block;padding:2px 8px;border-radius:3px;font-size:11px;cursor:pointer;background:rgba(0,212,170,0.12);color:var(--accent);border:1px solid rgba(0,212,170,0.3)}\r\n.id:hover{filter:brightness(1.35)}\r\n.room{border-bottom:1px solid var(--border);padding:16px 18px}\r\n.room:last-child{border-bottom:none}\r\n.room-head{display:flex;align-items:center;gap:12px;flex-wrap:wrap}\r\n.room-head b{font-size:15px}\r\n.room-head .where{font-family:var(--fm);font-size:11px;color:var(--muted)}\r\n.room-verdict{font-size:13px;color:var(--muted);margin-top:8px;line-height:1.6;max-width:900px}\r\n.room-grid{display:grid;grid-template-columns:1fr;gap:16px;margin-top:14px;align-items:start}\r\n.minis{display:flex;flex-wrap:wrap;gap:8px}\r\n.mini{background:var(--surface2);border:1px solid var(--border);border-radius:6px;padding:8px 12px;font-size:11px;color:var(--muted);min-width:132px}\r\n.mini b{display:block;color:var(--text);font-family:var(--fm);font-size:13px;margin-top:2px}\r\n.mini i{display:block;font-style:normal;font-size:10px;color:var(--muted);margin-top:4px;line-height:1.4}\r\n.sect{grid-column:1/-1}\r\n.sect svg{width:100%;height:auto;background:var(--surface2);border:1px solid var(--border);border-radius:6px}\r\n.sect text.lv{font-family:var(--fm);font-size:10px;fill:#8aa}\r\n.sect .hand{font-family:\"Caveat\",\"Segoe Script\",\"Bradley Hand\",cursive;font-size:17px}\r\n.sect text.htag{font-weight:700;font-size:17px;text-transform:none}\r\n.sect text.hsub{font-size:14px;opacity:.95;text-transform:none}\r\n.sect .ok{fill:#7dd3fc}.sect .warn{fill:#fdba74}.sect .bad{fill:#ff8fa3}\r\n.sect .lead{fill:none;stroke:#7a8aa8;stroke-width:1;stroke-dasharray:3 2}\r\n.sect .dim{stroke:#00d4aa;stroke-width:1;marker-start:none}\r\n.sect .dimtx{fill:#00d4aa;font-size:15px}\r\n.sectfoot{font-family:var(--fm);font-size:10px;color:var(--muted);padding:8px 2px 0;letter-spacing:.5px}\r\n.shot{grid-column:1/-1}\r\n.shot img{width:100%;height:auto;display:block;border:1px solid var(--border);border-radius:6px;background:#0b0f18}\r\n.shotfoot{font-family:var(--fm);font-size:10px;color:var(--muted);padding:6px 2px 0;letter-spacing:.5px}\r\n.shotnote{grid-column:1/-1;font-family:var(--fm);font-size:11px;color:var(--warn)}\r\nfooter{text-align:center;padding:24px;border-top:1px solid var(--border);font-size:11px;color:var(--muted);letter-spacing:2px;font-family:var(--fm);max-width:1400px;margin:0 auto}\r\n.toast{position:fixed;bottom:24px;right:24px;background:var(--pass);color:#000;padding:10px 20px;border-radius:6px;font-family:var(--fm);font-size:12px;font-weight:700;opacity:0;transition:opacity 0.3s;z-index:999}\r\n@media(max-width:900px){.hero{grid-template-columns:1fr}.kpi-row{justify-content:flex-start}header{padding:0 16px}.content,.hero{padding-left:16px;padding-right:16px}.room-grid{grid-template-columns:1fr}}";

    /// <summary>
    /// copyId writes the id text through navigator.clipboard only in a secure context. If that API
    /// is absent or its promise rejects, fb copies through a temporary textarea and execCommand,
    /// swallowing any error, and still shows the toast. showToast needs an element with id toast on
    /// the page and fades it out again after 2200 ms.
    /// </summary>
    private const string Script = "function copyId(id){var t=String(id);if(navigator.clipboard&&window.isSecureContext){navigator.clipboard.writeText(t).then(function(){showToast('ID '+t+' copied');},fb);}else fb();function fb(){var a=document.createElement('textarea');a.value=t;document.body.appendChild(a);a.select();try{document.execCommand('copy');}catch(e){}document.body.removeChild(a);showToast('ID '+t+' copied');}}\r\nfunction showToast(m){var t=document.getElementById('toast');t.innerText=m;t.style.opacity='1';setTimeout(function(){t.style.opacity='0';},2200);}";

    private const int LineWidth = 12;

    private static string Html(string value)
    {
        // Encoding is entirely that of ValueFormatter.EncodeHtml.
        return ValueFormatter.EncodeHtml(value);
    }

    private static string FormatCount(int value)
    {
        // InvariantCulture keeps the output of the StringDecoder format string from varying with
        // the current thread culture.
        return value.ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Values whose magnitude reaches 1000, negatives included, are divided by 1000 and formatted
    /// with one format and suffix; smaller values are rounded to a whole number and get another.
    /// For example, -2500 takes the first branch as -2.5. By contrast, 999.6 takes the second
    /// branch and prints as 1000, because the check runs before rounding. NaN returns a fixed
    /// placeholder and never reaches either branch.
    /// </summary>
    public static string FormatNumber(double value)
    {
        if (double.IsNaN(value))
        {
            return StringDecoder.mkf();
        }

        if (Math.Abs(value) >= 1000d)
        {
            return (value / 1000d).ToString(StringDecoder.mke(), CultureInfo.InvariantCulture) + StringDecoder.lun();
        }

        // Math.Round uses midpoint-to-even rounding here, so 2.5 becomes 2 and 3.5 becomes 4.
        return Math.Round(value).ToString(StringDecoder.GetString23(), CultureInfo.InvariantCulture) + StringDecoder.kkb();
    }

    /// <summary>
    /// Unlike FormatNumber, this compares the signed value, so only values of 1e6 and above are
    /// scaled. For example, 3.2e6 is formatted as 3.2 with its suffix, whereas -3.2e6 falls to the
    /// rounded whole-number branch.
    /// </summary>
    private static string FormatCompact(double value)
    {
        if (double.IsNaN(value))
        {
            return StringDecoder.mkf();
        }

        if (value >= 1e6)
        {
            return (value / 1e6).ToString(StringDecoder.mhu(), CultureInfo.InvariantCulture) + StringDecoder.mkh();
        }

        return Math.Round(value).ToString(StringDecoder.GetString64(), CultureInfo.InvariantCulture) + StringDecoder.mkg();
    }

    /// <summary>
    /// Maps two recognised status strings to their own labels and anything else to a third. The ==
    /// test is ordinal and case-sensitive, so a value that differs only in case gets the fallback
    /// label.
    /// </summary>
    private static string MapStatus(string value)
    {
        if (value == StringDecoder.mkd())
        {
            return StringDecoder.mki();
        }

        if (value == StringDecoder.knf())
        {
            return StringDecoder.mkj();
        }

        return StringDecoder.mkk();
    }

    /// <summary>
    /// Tests five category strings in order with exact ordinal equality. The first match returns
    /// its label, and an unmatched value gets the final fallback label, so a new category needs its
    /// own branch before the last return.
    /// </summary>
    private static string MapCategory(string value)
    {
        if (value == StringDecoder.mhj())
        {
            return StringDecoder.mkl();
        }

        if (value == StringDecoder.mhq())
        {
            return StringDecoder.mkm();
        }

        if (value == StringDecoder.mie())
        {
            return StringDecoder.mkn();
        }

        if (value == StringDecoder.mhy())
        {
            return StringDecoder.mko();
        }

        if (value == StringDecoder.mij())
        {
            return StringDecoder.mkp();
        }

        return StringDecoder.mkq();
    }

    private static string DescribeCheck(string value)
    {
        // When Find returns null, or the found label's description is null, the original value is
        // shown unchanged.
        return CategoryLabels.Find(value)?.GetDescription() ?? value;
    }

    /// <summary>
    /// NaN yields the StringDecoder placeholder. Any other value is rounded to two places with
    /// midpoint-to-even rounding and printed with a dot separator, so 0.125 becomes "0.12" and
    /// 3.14159 becomes "3.14".
    /// </summary>
    private static string FormatDecimal(double value)
    {
        if (double.IsNaN(value))
        {
            return StringDecoder.GetString18();
        }

        return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null becomes the StringDecoder placeholder first. Only text containing a comma, a double
    /// quote or a line feed is changed: each occurrence of the GetString197 string is replaced by
    /// GetString198, and the result is wrapped in GetString197 on both sides. Any other text is
    /// returned as is.
    /// </summary>
    private static string EscapeCsv(string? value)
    {
        value ??= StringDecoder.GetString18();
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
        {
            return value;
        }

        return StringDecoder.GetString197() + value.Replace(StringDecoder.GetString197(), StringDecoder.GetString198()) + StringDecoder.GetString197();
    }

    /// <summary>
    /// Horizontal position is a fixed 152-pixel offset plus pos times Scale, so pos 10 with Scale 2
    /// lands at 172. The struct is passed by ref, so it is read in place rather than copied.
    /// </summary>
    private static double ToPixel(double pos, ref LayoutMetrics r)
    {
        return 152d + (pos * r.Scale);
    }

    /// <summary>
    /// The vertical axis is inverted: Top maps to the fixed 26-pixel offset, and each unit below it
    /// moves Step pixels down. With Top 10, Step 5 and pos 4, the result is 26 + 6 * 5 = 56.
    /// Positions above Top give results under 26.
    /// </summary>
    private static double ToYPixel(double pos, ref LayoutMetrics r)
    {
        return 26d + ((r.Top - pos) * r.Step);
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime choose the field order and packing of these three scale
    /// values.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct LayoutMetrics
    {
        /// <summary>
        /// Pixels per unit along the horizontal axis, read by ToPixel.
        /// </summary>
        public double Scale;
        /// <summary>
        /// Position drawn at the top offset by ToYPixel; larger positions land above it.
        /// </summary>
        public double Top;
        /// <summary>
        /// Pixels per unit of distance below Top.
        /// </summary>
        public double Step;
    }
}
