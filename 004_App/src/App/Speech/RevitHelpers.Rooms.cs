using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using App.Strings;

namespace App.Speech
{
    /// <summary>
    /// The room finder (ToolId room-finder): the room each element of the chosen categories stands
    /// in, from the rooms of the host and of its loaded links, written back into the elements when
    /// asked, and the report of the run.
    /// </summary>
    internal static partial class RevitHelpers
    {
        /// <summary>
        /// Finds the room of each element of the chosen categories and, when asked, writes the
        /// room's name and number into the element's parameters of those names in one transaction.
        /// Elements without a location point or box stand in no room. The run is kept as the last
        /// report for WriteRoomReport; the summary pairs are returned.
        /// </summary>
        internal static List<(string, string)> FindElementRooms(Document doc, ModelSurveyDialog.SurveyOptions options)
        {
            var report = new ReportContext { projectName = doc.Title };
            var groups = GetRoomGroups(doc).Select(g => (infos: g.rooms.Select(r => new RoomInfo(r, g.document)).ToList(),
                toLocal: g.transform == null || g.transform.IsIdentity ? null : g.transform.Inverse)).ToList();
            report.roomCount = groups.Sum(g => g.infos.Count);

            var found = new List<(Element, RoomQuery, List<RoomInfo>)>();
            foreach (var category in options.Categories)
            {
                foreach (var element in new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().WhereElementIsViewIndependent())
                {
                    var query = new RoomQuery { elementId = element.Id.Value };
                    List<RoomInfo> groupRooms = null;
                    var point = GetElementCenter(element);
                    if (point == null)
                    {
                        query.warnings.Add((element.Id.Value.ToString(CultureInfo.InvariantCulture), category.Name, "no location point or box"));
                    }
                    else
                    {
                        // A direct hit wins over one at the room's height, which wins over the
                        // nearest room; among equals the host comes first, then the links in order.
                        (RoomInfo room, RoomMatchKind kind, double distance) best = (null, RoomMatchKind.Direct, 0d);
                        foreach (var g in groups)
                        {
                            var match = FindRoom(g.infos, g.toLocal == null ? point : g.toLocal.OfPoint(point), options.ExpandHeight, options.MaxDistance);
                            if (match.Item1 != null && (best.room == null || match.Item2 < best.kind || (match.Item2 == best.kind && match.Item3 < best.distance)))
                            {
                                best = match;
                                groupRooms = g.infos;
                            }
                        }
                        if (best.room != null)
                        {
                            query.matchKind = best.kind;
                            query.distance = best.distance;
                            query.roomName = best.room.roomName ?? StringTable.GetString113();
                            query.roomNumber = best.room.roomNumber ?? StringTable.GetString113();
                        }
                    }
                    string roomKey = groupRooms == null ? StringTable.GetString113() : (query.roomNumber + StringTable.GetString254() + query.roomName).Trim();
                    report.queries.Add(query);
                    report.rows.Add(CreateScheduleRow(doc, element, category, roomKey));
                    if (groupRooms != null) found.Add((element, query, groupRooms));
                }
            }

            int written = 0;
            string failure = null;
            if (options.WriteValues)
            {
                try
                {
                    written = WriteRoomValues(doc, found, options.Overwrite);
                }
                catch (Exception ex)
                {
                    report.hasErrors = true;
                    failure = ex.Message;
                }
            }
            int inRoom = found.Count;
            report.warningCount = report.queries.Sum(q => q.warnings.Count);
            report.summaryPairs.Add(("Elements", report.queries.Count.ToString(CultureInfo.InvariantCulture)));
            report.summaryPairs.Add(("In a room", inRoom.ToString(CultureInfo.InvariantCulture)));
            report.summaryPairs.Add(("In no room", (report.queries.Count - inRoom).ToString(CultureInfo.InvariantCulture)));
            report.summaryPairs.Add(("Rooms searched", report.roomCount.ToString(CultureInfo.InvariantCulture)));
            report.summaryPairs.Add(("Values written", report.hasErrors ? "none, rolled back: " + failure : written.ToString(CultureInfo.InvariantCulture)));
            report.summaryPairs.Add(("Warnings", report.warningCount.ToString(CultureInfo.InvariantCulture)));
            lastReport = report;
            return report.summaryPairs.ToList();
        }

        /// <summary>
        /// Sets each found element's string parameters named by the room name and number keys;
        /// elements without them are left alone. A value already set is kept unless overwrite is
        /// on. A read-only or non-text parameter is a warning; a failure rolls the whole
        /// transaction back and is rethrown.
        /// </summary>
        private static int WriteRoomValues(Document doc, List<(Element, RoomQuery, List<RoomInfo>)> found, bool overwrite)
        {
            int written = 0;
            var transaction = StartQuietTransaction(doc, ModelSurveyDialog.ModelSurveyCaption);
            try
            {
                foreach (var (element, query, rooms) in found)
                {
                    foreach (var key in new[] { StringTable.RoomNameKey(), StringTable.RoomNumberKey() })
                    {
                        var parameter = element.LookupParameter(key);
                        if (parameter == null)
                        {
                            continue;
                        }
                        if (parameter.IsReadOnly || parameter.StorageType != StorageType.String)
                        {
                            query.warnings.Add((element.Id.Value.ToString(CultureInfo.InvariantCulture), key, parameter.IsReadOnly ? "read-only" : "not a text parameter"));
                            continue;
                        }
                        if (!overwrite && HasParameterValue(element, parameter.Definition))
                        {
                            continue;
                        }
                        var value = GetRoomValue(rooms, query, key);
                        if (parameter.AsString() != value && parameter.Set(value))
                        {
                            written++;
                        }
                    }
                }
                transaction.Commit();
                return written;
            }
            catch
            {
                transaction.RollBack();
                throw;
            }
        }

        /// <summary>
        /// Writes the last room finder run as an HTML page to the path and keeps the path with the
        /// run. Without a run there is nothing to write.
        /// </summary>
        internal static void WriteRoomReport(string path)
        {
            var report = lastReport ?? throw new InvalidOperationException("The room finder has not run.");
            report.outputPath = path;
            File.WriteAllText(path, RenderRoomReport(report), Encoding.UTF8);
        }

        /// <summary>The report's file name offered in the save dialog: the model's title and the caption.</summary>
        internal static string RoomReportName(Document doc) => SanitizeFileName(doc.Title + " " + ModelSurveyDialog.ModelSurveyCaption) + ".html";

        private static string RenderRoomReport(ReportContext report)
        {
            string title = EscapeMarkup(ModelSurveyDialog.ModelSurveyCaption + " - " + report.projectName);
            var builder = new StringBuilder();
            builder.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(title).Append("</title></head><body><h1>").Append(title).Append("</h1><p>")
                .Append(report.generatedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).Append("</p><table>");
            foreach (var (label, value) in report.summaryPairs)
            {
                AppendRow(builder, EscapeMarkup(label), EscapeMarkup(value));
            }
            builder.Append("</table><table><tr><th>Id</th><th>Category</th><th>Type</th><th>Level</th><th>Room</th><th>Match</th></tr>");
            for (int i = 0; i < report.rows.Count; i++)
            {
                var row = report.rows[i];
                var query = report.queries[i];
                bool inRoom = row.roomKey.Length > 0;
                string colour = !inRoom ? ColorTranslator.ToHtml(ThemeColors.DisabledColor)
                    : query.matchKind == RoomMatchKind.Nearest ? ColorTranslator.ToHtml(ThemeColors.WarningColor) : null;
                builder.Append(colour == null ? "<tr>" : "<tr style=\"color:" + colour + "\">");
                foreach (var cell in new[]
                {
                    row.elementId.ToString(CultureInfo.InvariantCulture), row.categoryName, row.typeName, row.levelName,
                    inRoom ? row.roomKey : "(no room)",
                    !inRoom ? StringTable.GetString113()
                        : query.matchKind == RoomMatchKind.Nearest ? DescribeMatch(query.matchKind) + " " + query.distance.ToString("0.##", CultureInfo.InvariantCulture) + " ft"
                        : DescribeMatch(query.matchKind),
                })
                {
                    builder.Append("<td>").Append(EscapeMarkup(cell)).Append("</td>");
                }
                builder.Append("</tr>");
            }
            builder.Append("</table>");
            if (report.warningCount > 0)
            {
                builder.Append("<table>");
                foreach (var (id, subject, problem) in report.queries.SelectMany(q => q.warnings))
                {
                    AppendRow(builder, EscapeMarkup((id + " " + subject).Trim()), EscapeMarkup(problem), ColorTranslator.ToHtml(ThemeColors.WarningColor));
                }
                builder.Append("</table>");
            }
            return builder.Append("</body></html>").ToString();
        }
    }
}
