/*
 * Turns one imported review sheet into a dashboard page. Review rows are grouped into drawings by
 * normalised reference, and each drawing takes the status and initiator of its last row. Summarise
 * counts drawings per status for the KPI cards. Initiators and Approvers build per-person figures
 * that are written as JSON variables ahead of the page script. Weeks produces the weekly bars,
 * which are drawn on the server. Drawings is recomputed separately by Summarise and by Initiators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Resources;

namespace Reporting2
{
    public static partial class DashboardTemplate
    {
        /// <summary>The review statuses a drawing is counted under: approved, rejected, revise, open, void.</summary>
        private static readonly string[] Statuses =
        [
            StringDecoder.GetString2418(), StringDecoder.GetString2419(), StringDecoder.GetString2420(),
            StringDecoder.GetString2421(), StringDecoder.GetString2422()
        ];

        /// <summary>
        /// The position of a status text in Statuses, matched after normalising case, spacing and
        /// apostrophes; -1 (other) for any other text.
        /// </summary>
        internal static int StatusIndex(string status) => Array.FindIndex(Statuses, s => TextNormalizer.AreEquivalent(s, status));

        /// <summary>
        /// The whole-sheet figures. A drawing counts under the status of its last row; a drawing
        /// with more than one round counts as resubmitted. Review hours come from the timed rows.
        /// </summary>
        internal static SheetReport Summarise(WorkbookImport.SheetResult sheet, string source)
        {
            // Groups keep first-seen order, and within a group rows stay in sheet order, so
            // d.Last() is the latest row for that drawing.
            var drawings = Drawings(sheet.Items);
            // StatusIndex returns 0 to 4 or -1, so each drawing lands in exactly one of the six
            // counts and together they add up to TotalDrawings.
            int Count(int status) => drawings.Count(d => StatusIndex(d.Last().Status) == status);
            // Reviews count rows while drawings count groups: rows for A, A and B give 3 reviews,
            // 2 drawings and 1 resubmitted.
            return new SheetReport
            {
                Source = source,
                Sheet = sheet.SheetName,
                Generated = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                TotalDrawings = drawings.Count,
                TotalReviews = sheet.Items.Count,
                Approved = Count(0),
                Rejected = Count(1),
                Revise = Count(2),
                Open = Count(3),
                Voided = Count(4),
                Other = Count(-1),
                Resubmitted = drawings.Count(d => d.Count > 1),
                CompletedReviews = sheet.Items.Count(i => i.ReviewHours != null),
                TeamMedianHours = Classifier.Median(sheet.Items.Where(i => i.ReviewHours != null).Select(i => i.ReviewHours.Value).ToList()),
                ReviewsNoApprover = sheet.Items.Count(i => i.Reviewer.Length == 0)
            };
        }

        /// <summary>Rows grouped by drawing (normalised reference), in first-seen order.</summary>
        private static List<List<DrawingEntry>> Drawings(IEnumerable<DrawingEntry> items) =>
            items.GroupBy(i => TextNormalizer.Normalize(i.Reference)).Select(g => g.ToList()).ToList();

        /// <summary>Per initiator (named on a drawing's last row): the drawings' statuses, rounds and rates.</summary>
        private static List<ApproverSummary> Initiators(WorkbookImport.SheetResult sheet) =>
            Drawings(sheet.Items).Where(d => d.Last().Name.Length > 0).GroupBy(d => TextNormalizer.Normalize(d.Last().Name)).Select(g =>
            {
                // An initiator owns a drawing only through its last row, so an earlier row naming
                // someone else does not count for that person. The shown name comes from the first
                // drawing's last row.
                var mine = g.ToList();
                int Count(int status) => mine.Count(d => StatusIndex(d.Last().Status) == status);
                var summary = new ApproverSummary
                {
                    Name = mine[0].Last().Name,
                    Total = mine.Count,
                    Approved = Count(0),
                    Rejected = Count(1),
                    Revise = Count(2),
                    Open = Count(3),
                    Voided = Count(4),
                    Other = Count(-1),
                    Resubmitted = mine.Count(d => d.Count > 1),
                    ResubmittedThenApproved = mine.Count(d => d.Count > 1 && StatusIndex(d.Last().Status) == 0),
                    TotalRounds = mine.Sum(d => d.Count)
                };
                // A group is never empty, so Total is at least 1 and nothing divides by zero. For
                // example, 3 approved and 2 resubmitted of 8 give 37.5 and 25.0, and 13 rounds
                // over 7 drawings give an average of 1.86.
                summary.ApprovalRate = Math.Round(100.0 * summary.Approved / summary.Total, 1);
                summary.ResubmitRate = Math.Round(100.0 * summary.Resubmitted / summary.Total, 1);
                summary.AvgRounds = Math.Round((double)summary.TotalRounds / summary.Total, 2);
                return summary;
            }).ToList();

        /// <summary>Per approver with at least one timed review: the review hours, sorted, and their median, mean and range.</summary>
        private static List<ReviewerStats> Approvers(WorkbookImport.SheetResult sheet) =>
            sheet.Items.Where(i => i.Reviewer.Length > 0 && i.ReviewHours != null).GroupBy(i => TextNormalizer.Normalize(i.Reviewer)).Select(g =>
            {
                // Only rows with a reviewer and hours reach here, so the list is never empty.
                // Sorting ascending makes the first and last entries the minimum and maximum.
                var hours = g.Select(i => i.ReviewHours.Value).OrderBy(h => h).ToList();
                // Rows are grouped by normalised reviewer; the displayed name is the first row's
                // original text.
                var stats = new ReviewerStats { Name = g.First().Reviewer, Reviews = hours.Count, Median = Classifier.Median(hours), Average = hours.Average(), Minimum = hours[0], Maximum = hours[hours.Count - 1] };
                stats.SetSamples(hours);
                return stats;
            }).ToList();

        /// <summary>Rows submitted per week, keyed by the week's Monday, oldest first.</summary>
        private static List<WeeklyCount> Weeks(WorkbookImport.SheetResult sheet) =>
            sheet.Items.Where(i => i.SubmittedAt > 0)
                .GroupBy(i => new DateTime(i.SubmittedAt).Date.AddDays(-(((int)new DateTime(i.SubmittedAt).DayOfWeek + 6) % 7)))
                .OrderBy(g => g.Key)
                .Select(g => new WeeklyCount { Week = g.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Count = g.Count() })
                .ToList();

        /// <summary>The dashboard page for one imported review sheet.</summary>
        public static string Render(WorkbookImport.SheetResult sheet, string source)
        {
            // Computed once here and reused for the KPI cards, the sheet name, the timestamp and
            // TEAM_MEDIAN.
            var report = Summarise(sheet, source);
            // KpiCard takes the buffer by ref and appends to this same builder, so the cards land
            // between the hero markup and the content that follows.
            var buffer = new RenderBuffer { Builder = new StringBuilder() };
            var sb = buffer.Builder;
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(Html(source)).Append("</title><style>").Append(CSS).Append("</style></head><body><div class=\"page\">")
                .Append("<div class=\"hero\"><h1>").Append(Html(source)).Append("</h1><div class=\"one\">").Append(Html(report.Sheet)).Append(" · ").Append(report.Generated).Append("</div><div class=\"kpi-row\">");
            // Each card gets a value, a label, a CSS colour variable and an optional sub-line,
            // which is null on the cards that have none.
            KpiCard(Num(report.TotalDrawings), "Drawings", "var(--accent)", Num(report.TotalReviews) + " reviews", ref buffer);
            KpiCard(Num(report.Approved), "Approved", "var(--pass)", Num(report.PercentOfDrawings(report.Approved)) + "%", ref buffer);
            KpiCard(Num(report.RejectedAndRevised), "Rejected / revise", "var(--danger)", Num(report.PercentOfDrawings(report.RejectedAndRevised)) + "%", ref buffer);
            KpiCard(Num(report.Open), "Open", "var(--warn)", null, ref buffer);
            KpiCard(Num(report.Resubmitted), "Resubmitted", "var(--accent2)", null, ref buffer);
            KpiCard(Classifier.FormatHours(report.TeamMedianHours), "Median review", "var(--text)", Num(report.CompletedReviews) + " timed", ref buffer);
            KpiCard(Num(report.ReviewsNoApprover), "No approver", "var(--muted)", null, ref buffer);
            // The initiator and approver cards are empty containers with ids; the script written
            // at the end fills them from the embedded data.
            sb.Append("</div></div><div class=\"content\">")
                .Append("<div class=\"section-title\">Initiators</div><div class=\"card\"><div class=\"exp-head\"><label>Initiator</label><select class=\"picker\" id=\"initSel\"></select></div><div class=\"mini-row\" id=\"initKpis\"></div><div id=\"initBars\"></div></div>")
                .Append("<div class=\"section-title\">Approvers</div><div class=\"card\"><div class=\"exp-head\"><label>Approver</label><select class=\"picker\" id=\"apprSel\"></select></div><div class=\"mini-row\" id=\"apprKpis\"></div><div id=\"apprHist\"></div></div>")
                .Append("<div class=\"section-title\">Submitted per week</div><div class=\"card\">");
            // Weeks leaves out rows without a submitted date (ticks 0). It keys each row to its
            // Monday by stepping back (DayOfWeek + 6) % 7 days: Sunday goes back 6 and Wednesday
            // goes back 2.
            var weeks = Weeks(sheet);
            // The peak is at least 1 so the width division is safe; an empty list gives 0 from
            // DefaultIfEmpty and is lifted to 1. Counts 4, 10 and 5 give widths of 40%, 100% and
            // 50%.
            var peak = Math.Max(1, weeks.Select(w => w.Count).DefaultIfEmpty().Max());
            // Weeks run oldest first, so past the limit the newest weeks are dropped, while the
            // peak still counts every week.
            foreach (var week in weeks.Take(BAR_ROW_LIMIT))
            {
                sb.Append("<div class=\"bar-row\"><div class=\"bar-top\"><span>").Append(Html(week.Week)).Append("</span><b>").Append(Num(week.Count)).Append("</b></div><div class=\"bar\"><i style=\"width:")
                    .Append(Fixed2(100.0 * week.Count / peak)).Append("%;background:var(--accent)\"></i></div></div>");
            }

            // INITIATORS, APPROVERS and TEAM_MEDIAN are declared before JS in the same script
            // block, so the variables already exist when that code runs; the newline keeps the
            // data separate from the script.
            return sb.Append("</div></div></div><script>var INITIATORS=").Append(Json(Initiators(sheet))).Append(";var APPROVERS=").Append(Json(Approvers(sheet)))
                .Append(";var TEAM_MEDIAN=").Append(Fixed2(report.TeamMedianHours)).Append(";\n").Append(JS).Append("</script></body></html>").ToString();
        }
    }
}
