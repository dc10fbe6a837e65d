using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;
using App.Strings;
using DuplicateScan;
using Embedded;
using Reporting2;

namespace AlriLin.Revit.LevelChange
{
    public partial class LevelChangeCommand
    {
        /// <summary>
        /// The ribbon button's job: the dialog picks the levels and options; the copier reassigns the
        /// elements in one transaction, checks that nothing moved and rolls back where it must. With
        /// "confirm first" a preview comes first and the change only after a yes. The report goes to
        /// the file the save dialog names; elements that moved are handed back to the host.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument?.Document;
            if (document == null)
            {
                message = StringTable.NoActiveDocumentMessage();
                return Result.Failed;
            }
            List<LevelInfo> levels = new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>()
                .OrderBy(level => level.Elevation).Select(LevelCache.Instance.ToInfo).ToList();
            LevelChangeOptions choice = SafeLevelChange.Show(null, levels);
            if (choice == null) return Result.Cancelled;

            LevelCopyHelpers.CopyOptions options = LevelCopyHelpers.ToCopyOptions(document, choice);
            CopyReport report = Run(document, options);
            if (choice.ChangeModel && choice.ConfirmFirst && report.GetResult() == CopyResult.Previewed)
            {
                if (MessageBox.Show(Summary(report) + Environment.NewLine + "Apply the change?", SafeLevelChange.DialogTitle, MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return Result.Cancelled;
                options.SetFailurePolicy(FailurePolicy.Commit);
                report = Run(document, options);
            }

            string change = choice.Mode == LevelChangeMode.Pair
                ? options.GetSourceLevel().Name + StringTable.GetArrowSeparator() + options.GetTargetLevel().Name
                : "All levels";
            string path = SavePath(null, Safe(document.Title + " " + change) + ".html", "HTML report (*.html)|*.html");
            if (path != null) File.WriteAllText(path, BuildPage(document.Title, change, report));

            CopyResult result = report.GetResult();
            if (result == CopyResult.Success || result == CopyResult.Previewed) return Result.Succeeded;
            message = report.GetErrorMessage() ?? Summary(report);
            foreach (long id in report.GetDisplacedIds())
                elements.Insert(document.GetElement(new ElementId(id)));
            return Result.Failed;
        }

        /// <summary>One run of the copier behind a progress window named after the source level.</summary>
        private static CopyReport Run(Document document, LevelCopyHelpers.CopyOptions options)
        {
            using var progress = new ProgressDialog(SafeLevelChange.DialogTitle);
            var recorder = new LevelRecorder { LevelName = options.GetSourceLevel()?.Name ?? document.Title, Progress = progress };
            // The copier reports fractions; the progress window counts in percent.
            return LevelCopyHelpers.CopyLevelElements(document, options, (status, fraction) => recorder.Record(status, fraction * 100));
        }

        /// <summary>How the run ended and how many elements took each status, e.g. "Success: Moved 3, Skipped 2".</summary>
        internal static string Summary(CopyReport report)
        {
            IEnumerable<string> counts = report.GetRows().GroupBy(row => row.GetStatus()).Select(group => group.Key + " " + group.Count());
            string text = report.GetResult() + ": " + (report.GetRows().Count == 0 ? "no elements to change" : string.Join(", ", counts));
            return report.GetErrorMessage() == null ? text : text + " " + report.GetErrorMessage();
        }

        /// <summary>The report page: the verdict, each source→target pair with its count, and a table per status.</summary>
        internal static string BuildPage(string title, string change, CopyReport report)
        {
            IReadOnlyList<ElementResult> rows = report.GetRows();
            IEnumerable<Entry> flows = rows.Where(row => row.GetStatus() != LevelCopyHelpers.SkippedStatus)
                .GroupBy(row => row.GetSourceLevel() + StringTable.GetArrowSeparator() + row.GetTargetLevel())
                .Select(group => new Entry(group.Key, group.Count()))
                .Where(LevelCache.Instance.HasKey);
            CopyResult result = report.GetResult();
            bool skipped = rows.Any(row => row.GetStatus() == LevelCopyHelpers.SkippedStatus);
            string verdict = result == CopyResult.Success ? (skipped ? "warn" : "good") : result == CopyResult.Previewed ? "warn" : "bad";
            return HtmlReportWriter.LevelChangePage(title, change, Summary(report), verdict, LogoBase64(),
                flows.Select(entry => (entry.Key(), entry.Count())),
                rows.Select(row => (row.GetStatus(), Kind(row.GetStatus()), row.GetElementId(), row.GetCategory(), row.GetName(),
                    row.GetSourceLevel() + StringTable.GetArrowSeparator() + row.GetTargetLevel(), row.GetSize(),
                    string.Join(" ", new[] { row.GetNotes(), row.GetDescription() }.Where(text => !string.IsNullOrEmpty(text))))));
        }

        private static string Kind(string status) => status switch
        {
            LevelCopyHelpers.MovedStatus => "ok",
            LevelCopyHelpers.NotMovedStatus => "bad",
            LevelCopyHelpers.SkippedStatus => "warn",
            _ => "info"
        };

        private sealed partial class LevelRecorder
        {
            public ProgressDialog Progress;
        }
    }
}
