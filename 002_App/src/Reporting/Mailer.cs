/*
 * Declares an empty static Mailer class and ReportStylesheet, whose private constant holds a
 * light, printable stylesheet for a report page.
 */
namespace Reporting
{
    public static class Mailer
    {
    }

    public static class ReportStylesheet
    {
        /// <summary>
        /// Content is centred in a 980px .wrap column under a .top header band. .summary gets a
        /// green or amber left border through the good or warn class, and even body rows are
        /// lightly shaded. .r right-aligns numbers with tabular figures, and .id shows identifiers
        /// in a monospace grey. .btn buttons highlight on hover and are hidden when the page is
        /// printed.
        /// </summary>
        private const string Css = @"*{box-sizing:border-box}
body{margin:0;background:#fff;color:#1f2430;font:14px/1.55 ""Segoe UI"",Arial,sans-serif}
.wrap{max-width:980px;margin:0 auto;padding:0 28px}
.top{border-bottom:2px solid #11131a;padding:34px 0 16px;margin-bottom:4px}
.brand{font-size:12px;letter-spacing:.18em;text-transform:uppercase;color:#b07d2a;font-weight:700}
.brand b{color:#11131a}
h1{margin:8px 0 2px;font-size:23px;font-weight:650;color:#11131a}
.sub{color:#6b7280;font-size:13px}
.facts{margin:14px 0 2px;display:flex;flex-wrap:wrap;gap:4px 28px;font-size:13px;color:#4b5563}
.facts b{color:#11131a;font-weight:600}
.summary{margin:22px 0;padding:14px 18px;border:1px solid #e5e7eb;border-left:4px solid #11131a;border-radius:4px;font-size:15px}
.summary.good{border-left-color:#16a34a}
.summary.warn{border-left-color:#d97706}
.summary b{font-weight:650}
h2{font-size:14px;font-weight:650;color:#11131a;margin:30px 0 8px;text-transform:uppercase;letter-spacing:.04em}
table{width:100%;border-collapse:collapse;font-size:13px;margin-bottom:4px}
th{text-align:left;font-weight:600;color:#6b7280;font-size:12px;padding:7px 10px;border-bottom:1.5px solid #d1d5db;white-space:nowrap}
td{padding:7px 10px;border-bottom:1px solid #eef0f3}
tbody tr:nth-child(even){background:#fafbfc}
.r{text-align:right;font-variant-numeric:tabular-nums}
.id{font-family:Consolas,monospace;font-size:12px;color:#6b7280}
.btn{border:1px solid #d1d5db;background:#fff;color:#11131a;border-radius:5px;font:inherit;font-size:12px;padding:5px 11px;cursor:pointer;margin:10px 0}
.btn:hover{border-color:#b07d2a;color:#b07d2a}
.foot{margin:40px 0 24px;padding-top:14px;border-top:1px solid #e5e7eb;color:#9aa0ab;font-size:12px}
@media print{.btn{display:none}}";
    }
}
