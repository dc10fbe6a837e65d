using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class DuplicateFinder
{
	/// <summary>
	/// Finds the duplicate groups: the host's elements and those of every loaded link, bucketed by
	/// key (category, or category, family and type) and by grid cell, then compared within the
	/// tolerance. Each group holds one element and every other one within the tolerance of it.
	/// </summary>
	public static List<HostTypes.ExportRoot> FindDuplicates(Document document, ScanOptions options)
	{
		List<ElementRecord> records = new List<ElementRecord>();
		CollectElements(document, document, options, StringTable.fzc(), Transform.Identity, records);
		// A link hidden in the active view is left out of an active-view scan unless hidden
		// elements are asked for.
		View view = (options.UseActiveView && options.SelectedIds == null) ? document.ActiveView : null;
		foreach (RevitLinkInstance link in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
		{
			Document linkDocument = link.GetLinkDocument();
			if (linkDocument != null && (view == null || options.IncludeHiddenLinks || !link.IsHidden(view)))
			{
				CollectElements(linkDocument, document, options, linkDocument.Title, link.GetTotalTransform(), records);
			}
		}

		// Tolerance is in millimetres and points in feet; one cell is one tolerance wide, so a
		// match lies in the same or a neighbouring cell.
		double tolerance = options.Tolerance / MillimetersPerFoot;
		KeyOptions keyOptions = new KeyOptions { Grouping = options.Grouping };
		List<HostTypes.ExportRoot> groups = new List<HostTypes.ExportRoot>();
		foreach (IGrouping<string, ElementRecord> bucket in records.GroupBy((ElementRecord r) => BuildKey(r, ref keyOptions)))
		{
			Dictionary<(long X, long Y, long Z), List<ElementRecord>> cells = new Dictionary<(long X, long Y, long Z), List<ElementRecord>>();
			foreach (ElementRecord record in bucket)
			{
				(long X, long Y, long Z) cell = ToGridCell(record.Point, tolerance);
				if (!cells.TryGetValue(cell, out List<ElementRecord> list))
				{
					cells[cell] = list = new List<ElementRecord>();
				}
				list.Add(record);
			}
			HashSet<ElementRecord> grouped = new HashSet<ElementRecord>();
			foreach (ElementRecord seed in bucket)
			{
				if (!grouped.Add(seed))
				{
					continue;
				}
				List<ElementRecord> members = new List<ElementRecord> { seed };
				(long X, long Y, long Z) seedCell = ToGridCell(seed.Point, tolerance);
				for (long dx = -1; dx <= 1; dx++)
				for (long dy = -1; dy <= 1; dy++)
				for (long dz = -1; dz <= 1; dz++)
				{
					if (cells.TryGetValue((seedCell.X + dx, seedCell.Y + dy, seedCell.Z + dz), out List<ElementRecord> near))
					{
						members.AddRange(near.Where((ElementRecord r) => !grouped.Contains(r) && r.Point.DistanceTo(seed.Point) <= tolerance));
					}
				}
				if (members.Count > 1)
				{
					grouped.UnionWith(members);
					groups.Add(BuildGroup(members, options));
				}
			}
		}
		return groups;
	}

	/// <summary>
	/// Deletes every item that is neither kept nor held back by a reason, in one transaction whose
	/// warnings are suppressed. An element the host refuses to delete gets the refusal as its reason.
	/// Returns how many were deleted.
	/// </summary>
	public static int DeleteDuplicates(Document document, List<HostTypes.ExportRoot> groups)
	{
		int deleted = 0;
		using Transaction transaction = new Transaction(document, DuplicateElementsFilter.DuplicateElementsTitle);
		transaction.SetFailureHandlingOptions(transaction.GetFailureHandlingOptions().SetFailuresPreprocessor(new WarningSuppressor()));
		transaction.Start();
		foreach (HostTypes.ExportItem item in groups.SelectMany((HostTypes.ExportRoot g) => g.Items).Where((HostTypes.ExportItem i) => !i.Keep && string.IsNullOrEmpty(i.Reason)))
		{
			try
			{
				document.Delete(new ElementId(item.Id));
				deleted++;
			}
			catch (Exception ex)
			{
				item.Reason = ex.Message;
			}
		}
		transaction.Commit();
		return deleted;
	}

	/// <summary>The keep/delete report of the groups found, as one HTML page.</summary>
	public static string BuildReport(Document document, ScanOptions options, List<HostTypes.ExportRoot> groups, bool deleted, string logoBase64)
	{
		return Reporting.HtmlReportWriter2.BuildDuplicateReport(DuplicateElementsFilter.DuplicateElementsTitle, document.Title, DescribeOptions(options), logoBase64, groups, deleted);
	}
}
