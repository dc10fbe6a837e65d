#nullable enable

using Application = Autodesk.Revit.ApplicationServices.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DuplicateScan
{
	internal static partial class ElementExporter
	{
		/// <summary>
		/// Revit stores lengths in internal feet; one foot is exactly 304.8 mm.
		/// </summary>
		private const double
		MillimetresPerFoot = 304.8;

		/// <summary>
		/// Lists loaded links as (link instance id, linked document title), sorted by title
		/// ignoring case. Unloaded links return no document and are left out, and a link that
		/// throws is skipped, so the list can be empty.
		/// </summary>
		public static List<(long id, string title)> GetLinkedDocuments(Document doc)
		{
			List<(long, string)> list = new List<(long, string)>();
			foreach (RevitLinkInstance item in new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
			{
				try
				{
					Document linkDocument = item.GetLinkDocument();
					if (linkDocument != null)
					{
						list.Add((item.Id.Value, linkDocument.Title));
					}
				}
				catch
				{
				}
			}
			return list.OrderBy<(long id, string title), string>(((long id, string title) x) => x.title, StringComparer.OrdinalIgnoreCase).ToList();
		}

		/// <summary>
		/// The host model's own rows come first. Only when they are empty and the mode is not
		/// AllLinks does this fall back to the link chosen in the options. A missing link or
		/// unloaded document returns the empty result still marked as from a link. Exceptions
		/// become an error message on the result rather than being thrown.
		/// </summary>
		public static HostTypes.ProcessResult BuildExportReport(Document doc, ExportOptions options, string reportName, [System.Runtime.InteropServices.Optional] Action<string, double>? progress)
		{
			HostTypes.ProcessResult result = BuildHostReport(doc, options, reportName);
			if (result.GetRows().Length > 0 || options.GetMode() == HostTypes.ExportMode.AllLinks)
			{
				return result;
			}
			result.SetFromLink(true);
			try
			{
				RevitLinkInstance? link = doc.GetElement(options.GetTargetId()) as RevitLinkInstance;
				if (link == null)
				{
					return result;
				}
				Document linkDocument = link.GetLinkDocument();
				if (linkDocument == null)
				{
					return result;
				}
				Transform totalTransform = link.GetTotalTransform();
				// Modes not listed here leave the result empty.
				switch (options.GetMode())
				{
				case HostTypes.ExportMode.VisibleGrids:
					ExportLinkedGrids(doc, linkDocument, totalTransform, options, result, progress);
					break;
				case HostTypes.ExportMode.VisibleLevels:
					ExportLinkedLevels(doc, linkDocument, totalTransform, options, result, progress);
					break;
				case HostTypes.ExportMode.All:
					ExportAll(doc, options, result, progress);
					break;
				}
			}
			catch (Exception ex)
			{
				result.SetError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Turns grids and levels into rows in millimetres, after applying the given transform so
		/// linked coordinates land in host space. Example: a grid end at 10 ft becomes 3048 mm.
		/// Elements that throw are skipped silently.
		/// </summary>
		private static List<HostTypes.ExportRow> CollectGridsAndLevels(Document doc, Transform transform, Dictionary<long, int> hosted)
		{
			List<HostTypes.ExportRow> list = new List<HostTypes.ExportRow>();
			foreach (Grid grid in new FilteredElementCollector(doc).OfClass(typeof(Grid)).WhereElementIsNotElementType()
				.Cast<Grid>())
			{
				try
				{
					Curve curve = grid.Curve;
					XYZ start = transform.OfPoint(curve.GetEndPoint(0));
					XYZ end = transform.OfPoint(curve.GetEndPoint(1));
					HostTypes.ExportRow row = new HostTypes.ExportRow();
					row.SetKind(HostTypes.RowKind.Grid);
					row.SetName(grid.Name);
					row.SetId(grid.Id.Value);
					row.SetPinned(grid.Pinned);
					// Arcs are only flagged; just the two end points are recorded, not the curve's
					// midpoint or radius.
					row.SetIsArc(curve is Arc);
					row.SetStartX(start.X * MillimetresPerFoot);
					row.SetStartY(start.Y * MillimetresPerFoot);
					row.SetEndX(end.X * MillimetresPerFoot);
					row.SetEndY(end.Y * MillimetresPerFoot);
					list.Add(row);
				}
				catch
				{
				}
			}
			foreach (Level level in new FilteredElementCollector(doc).OfClass(typeof(Level)).WhereElementIsNotElementType()
				.Cast<Level>())
			{
				try
				{
					// Only Z is needed, so a point at the origin carries the elevation through the
					// transform. This picks up the link's vertical offset.
					double z = transform.OfPoint(new XYZ(0.0, 0.0, level.Elevation)).Z;
					HostTypes.ExportRow row = new HostTypes.ExportRow();
					row.SetKind(HostTypes.RowKind.Level);
					row.SetName(level.Name);
					row.SetId(level.Id.Value);
					row.SetPinned(level.Pinned);
					row.SetElevation(z * MillimetresPerFoot);
					// A null map or a level with nothing on it both give zero.
					row.SetHostedCount((hosted != null && hosted.TryGetValue(level.Id.Value, out var value)) ? value : 0);
					list.Add(row);
				}
				catch
				{
				}
			}
			return list;
		}

		/// <summary>
		/// Counts non-type elements per level id. LevelId is used first; the two built-in
		/// parameters below are fallbacks for elements whose LevelId is invalid. Levels themselves
		/// are not counted.
		/// </summary>
		private static Dictionary<long, int> CountHostedByLevel(Document doc)
		{
			Dictionary<long, int> counts = new Dictionary<long, int>();
			foreach (Element item in new FilteredElementCollector(doc).WhereElementIsNotElementType())
			{
				try
				{
					if (item is Level)
					{
						continue;
					}
					ElementId levelId = item.LevelId;
					if (levelId != null && !(levelId == ElementId.InvalidElementId))
					{
						CountLevel(levelId, counts);
						continue;
					}
					Parameter param = item.get_Parameter((BuiltInParameter)(-1001352)) ?? item.get_Parameter((BuiltInParameter)(-1002062));
					if (param != null && param.StorageType == StorageType.ElementId)
					{
						CountLevel(param.AsElementId(), counts);
					}
				}
				catch
				{
				}
			}
			return counts;
		}

		/// <summary>
		/// Returns the horizontal vector from the point to its projection on the infinite line
		/// through start and end; Z is always 0. Example: start (0,0), end (10,0), point (3,4)
		/// gives (0,-4). A degenerate line (squared length below 1e-18) falls back to the vector to
		/// start.
		/// </summary>
		private static XYZ PerpendicularOffset(XYZ start, XYZ end, XYZ point)
		{
			double dx = end.X - start.X;
			double dy = end.Y - start.Y;
			double lengthSquared = dx * dx + dy * dy;
			if (lengthSquared < 1E-18)
			{
				return new XYZ(start.X - point.X, start.Y - point.Y, 0.0);
			}
			double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / lengthSquared;
			return new XYZ(start.X + t * dx - point.X, start.Y + t * dy - point.Y, 0.0);
		}

		/// <summary>
		/// Direction in degrees folded into [0, 180), so opposite directions compare equal.
		/// Example: from (0,0) to (-1,-1) gives -135, folded to 45.
		/// </summary>
		private static double LineAngle(XYZ start, XYZ end)
		{
			double degrees = Math.Atan2(end.Y - start.Y, end.X - start.X) * 180.0 / Math.PI;
			while (degrees < 0.0)
			{
				degrees += 180.0;
			}
			while (degrees >= 180.0)
			{
				degrees -= 180.0;
			}
			return degrees;
		}

		/// <summary>
		/// Uses the same level test as CountHostedByLevel. Elements whose Z can't be found are
		/// dropped. OffsetValue is 0 when no writable offset parameter exists.
		/// </summary>
		private static List<ElementEntry> CollectHostedElements(Document doc, ElementId levelId)
		{
			List<ElementEntry> list = new List<ElementEntry>();
			foreach (Element item in new FilteredElementCollector(doc).WhereElementIsNotElementType())
			{
				try
				{
					if (item is Level)
					{
						continue;
					}
					ElementId itemLevelId = item.LevelId;
					bool onLevel = itemLevelId != null && !(itemLevelId == ElementId.InvalidElementId) && itemLevelId == levelId;
					if (!onLevel)
					{
						Parameter levelParam = item.get_Parameter((BuiltInParameter)(-1001352)) ?? item.get_Parameter((BuiltInParameter)(-1002062));
						onLevel = levelParam != null && levelParam.StorageType == StorageType.ElementId && levelParam.AsElementId() == levelId;
					}
					if (!onLevel)
					{
						continue;
					}
					double? zValue = GetElementZ(doc, item.Id);
					if (zValue.HasValue)
					{
						Parameter? param = GetOffsetParameter(item);
						list.Add(new ElementEntry
						{
							ElementId = item.Id,
							OffsetParameter = param,
							OffsetValue = (param?.AsDouble() ?? 0.0),
							Z = zValue.Value
						});
					}
				}
				catch
				{
				}
			}
			return list;
		}

		private static Parameter? GetOffsetParameter(Element element)
		{
			// Picks candidate offset parameters by element class, checking Wall, Floor, Ceiling
			// and RoofBase in order, with a two-parameter fallback for everything else.
			BuiltInParameter[] candidates = (!(element is Wall)) ? ((!(element is Floor)) ? ((!(element is Ceiling)) ? ((!(element is RoofBase)) ? new BuiltInParameter[2]
			{
				(BuiltInParameter)(-1001360),
				(BuiltInParameter)(-1001364)
			} : new BuiltInParameter[1] { (BuiltInParameter)(-1001701) }) : new BuiltInParameter[1] { (BuiltInParameter)(-1002300) }) : new BuiltInParameter[1] { (BuiltInParameter)(-1001951) }) : new BuiltInParameter[1] { (BuiltInParameter)(-1001108) };
			for (int i = 0; i < candidates.Length; i++)
			{
				BuiltInParameter builtInParameter = candidates[i];
				try
				{
					Parameter param = element.get_Parameter(builtInParameter);
					// Only a writable double parameter qualifies; the first match in candidate
					// order wins.
					if (param != null && !param.IsReadOnly && param.StorageType == StorageType.Double)
					{
						return param;
					}
				}
				catch
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Invalid or null ids are ignored; an id seen for the first time starts at 1.
		/// </summary>
		private static void CountLevel(ElementId levelId, Dictionary<long, int> counts)
		{
			if (levelId == null || levelId == ElementId.InvalidElementId)
			{
				return;
			}
			counts[levelId.Value] = counts.TryGetValue(levelId.Value, out var value) ? (value + 1) : 1;
		}

		/// <summary>Grids and levels closer than this (mm, degrees) count as in line.</summary>
		private const double LengthTolerance = 0.01, AngleTolerance = 0.01;

		/// <summary>
		/// The host's own row for the target when it is one of the host's grids or levels; any other
		/// target (a link) gives no rows, so the caller turns to the link.
		/// </summary>
		private static HostTypes.ProcessResult BuildHostReport(Document doc, ExportOptions options, string reportName)
		{
			HostTypes.ProcessResult result = new HostTypes.ProcessResult(reportName);
			Element target = doc.GetElement(options.GetTargetId());
			if (target is Grid || target is Level)
			{
				foreach (HostTypes.ExportRow row in CollectGridsAndLevels(doc, Transform.Identity, CountHostedByLevel(doc)))
				{
					if (row.Id == target.Id.Value && !options.GetExcludedIds().Contains(row.Id))
					{
						result.AddRow(row);
					}
				}
			}
			return result;
		}

		/// <summary>Both kinds of the link in options: grids over the first half of the progress, levels over the second.</summary>
		private static void ExportAll(Document doc, ExportOptions options, HostTypes.ProcessResult result, Action<string, double>? progress)
		{
			RevitLinkInstance link = (RevitLinkInstance)doc.GetElement(options.GetTargetId());
			Document linkDocument = link.GetLinkDocument();
			Transform transform = link.GetTotalTransform();
			ExportLinkedGrids(doc, linkDocument, transform, options, result, progress == null ? null : (s, f) => progress(s, f / 2.0));
			ExportLinkedLevels(doc, linkDocument, transform, options, result, progress == null ? null : (s, f) => progress(s, 0.5 + f / 2.0));
		}

		/// <summary>
		/// Matches the link's grids with the host's by name. A parallel pair apart by more than the
		/// tolerance gives the host grid's row with the shift onto the linked line; arcs and pairs
		/// that are not parallel are blocked when they differ. Grids found on one side only are
		/// rows too, the link's marked as linked.
		/// </summary>
		private static void ExportLinkedGrids(Document doc, Document linkDocument, Transform transform, ExportOptions options, HostTypes.ProcessResult result, Action<string, double>? progress)
		{
			List<HostTypes.ExportRow> linked = CollectGridsAndLevels(linkDocument, transform, null!).Where(r => r.Kind == HostTypes.RowKind.Grid).ToList();
			List<HostTypes.ExportRow> host = CollectGridsAndLevels(doc, Transform.Identity, null!).Where(r => r.Kind == HostTypes.RowKind.Grid).ToList();
			for (int i = 0; i < linked.Count; i++)
			{
				HostTypes.ExportRow link = linked[i];
				progress?.Invoke(link.Name, (double)i / linked.Count);
				HostTypes.ExportRow? match = host.FirstOrDefault(h => h.LinkId == 0 && SameName(h, link));
				if (match == null)
				{
					link.SetLinked(true);
					result.AddRow(link);
					continue;
				}
				match.SetLinkId(link.Id);
				XYZ hostStart = new XYZ(match.StartX, match.StartY, 0.0), hostEnd = new XYZ(match.EndX, match.EndY, 0.0);
				XYZ linkStart = new XYZ(link.StartX, link.StartY, 0.0), linkEnd = new XYZ(link.EndX, link.EndY, 0.0);
				double turn = Math.Abs(LineAngle(hostStart, hostEnd) - LineAngle(linkStart, linkEnd));
				if (match.IsArc || link.IsArc || Math.Min(turn, 180.0 - turn) > AngleTolerance)
				{
					// No single move matches these; they are reported when their ends differ.
					if (hostStart.DistanceTo(linkStart) > LengthTolerance || hostEnd.DistanceTo(linkEnd) > LengthTolerance)
					{
						match.SetBlocked(true);
						result.AddRow(match);
					}
					continue;
				}
				XYZ shift = PerpendicularOffset(linkStart, linkEnd, hostStart);
				if (shift.GetLength() > LengthTolerance)
				{
					match.SetShift(shift.X, shift.Y, 0.0);
					match.SetDetail(FormatLength(shift.GetLength() * options.GetFactor()));
					result.AddRow(match);
				}
			}
			foreach (HostTypes.ExportRow row in host.Where(h => h.LinkId == 0))
			{
				result.AddRow(row);
			}
		}

		/// <summary>
		/// Matches the link's levels with the host's by name. A pair whose elevations differ by more
		/// than the tolerance gives the host level's row with the height to move, followed by a row
		/// for each element hosted on it (its count is 1 when an offset can keep it in place).
		/// Levels found on one side only are rows too, the link's marked as linked.
		/// </summary>
		private static void ExportLinkedLevels(Document doc, Document linkDocument, Transform transform, ExportOptions options, HostTypes.ProcessResult result, Action<string, double>? progress)
		{
			List<HostTypes.ExportRow> linked = CollectGridsAndLevels(linkDocument, transform, null!).Where(r => r.Kind == HostTypes.RowKind.Level).ToList();
			List<HostTypes.ExportRow> host = CollectGridsAndLevels(doc, Transform.Identity, CountHostedByLevel(doc)).Where(r => r.Kind == HostTypes.RowKind.Level).ToList();
			for (int i = 0; i < linked.Count; i++)
			{
				HostTypes.ExportRow link = linked[i];
				progress?.Invoke(link.Name, (double)i / linked.Count);
				HostTypes.ExportRow? match = host.FirstOrDefault(h => h.LinkId == 0 && SameName(h, link));
				if (match == null)
				{
					link.SetLinked(true);
					result.AddRow(link);
					continue;
				}
				match.SetLinkId(link.Id);
				double rise = link.Elevation - match.Elevation;
				if (Math.Abs(rise) <= LengthTolerance)
				{
					continue;
				}
				match.SetShift(0.0, 0.0, rise);
				match.SetDetail(FormatLength(rise * options.GetFactor()));
				result.AddRow(match);
				foreach (ElementEntry entry in CollectHostedElements(doc, new ElementId(match.Id)))
				{
					HostTypes.ExportRow row = new HostTypes.ExportRow();
					row.SetKind(HostTypes.RowKind.Element);
					row.SetId(entry.ElementId.Value);
					row.SetName(doc.GetElement(entry.ElementId).Name);
					row.SetElevation(entry.Z * MillimetresPerFoot);
					row.SetHostedCount(entry.OffsetParameter != null ? 1 : 0);
					row.SetDetail(match.Name);
					result.AddRow(row);
				}
			}
			foreach (HostTypes.ExportRow row in host.Where(h => h.LinkId == 0))
			{
				result.AddRow(row);
			}
		}

		/// <summary>
		/// The height of an element: its location point, the start of its location curve, else the
		/// bottom of its box; null when it has none of these.
		/// </summary>
		private static double? GetElementZ(Document doc, ElementId id)
		{
			Element element = doc.GetElement(id);
			if (element?.Location is LocationPoint point)
			{
				return point.Point.Z;
			}
			if (element?.Location is LocationCurve curve)
			{
				return curve.Curve.GetEndPoint(0).Z;
			}
			return element?.get_BoundingBox(null)?.Min.Z;
		}

		/// <summary>
		/// Brings the host in line with the rows of a link report, inside the caller's transaction:
		/// each selected grid is moved by its shift and each selected level raised or lowered to the
		/// linked elevation, as the settings include grids and levels. An element on a moved level
		/// that keepInPlace accepts gets its offset lowered by the same height, so it stays where it
		/// was. Rows on one side only and blocked rows are left as they are. Returns the rows done.
		/// </summary>
		internal static int ApplySync(Document doc, HostTypes.ProcessResult result, SyncSettings settings, Func<HostTypes.IElementRecord, bool> keepInPlace, Action<string, double> progress)
		{
			HostTypes.ExportRow[] rows = result.GetRows();
			int done = 0;
			for (int i = 0; i < rows.Length; i++)
			{
				HostTypes.ExportRow row = rows[i];
				progress(row.Name, (double)i / rows.Length);
				if (row.LinkId == 0 || row.IsBlocked || !settings.SelectedIds.Contains(row.Id))
				{
					continue;
				}
				if (row.Kind == HostTypes.RowKind.Grid && settings.IncludeGrids)
				{
					ElementTransformUtils.MoveElement(doc, new ElementId(row.Id), new XYZ(row.ShiftX / MillimetresPerFoot, row.ShiftY / MillimetresPerFoot, 0.0));
				}
				else if (row.Kind == HostTypes.RowKind.Level && settings.IncludeLevels)
				{
					Level level = (Level)doc.GetElement(new ElementId(row.Id));
					double rise = row.ShiftZ / MillimetresPerFoot;
					List<ElementEntry> hosted = CollectHostedElements(doc, level.Id);
					level.Elevation += rise;
					foreach (ElementEntry entry in hosted)
					{
						HostTypes.ExportRow? element = rows.FirstOrDefault(r => r.Kind == HostTypes.RowKind.Element && r.Id == entry.ElementId.Value);
						if (element != null && entry.OffsetParameter != null && keepInPlace(element))
						{
							entry.OffsetParameter.Set(entry.OffsetValue - rise);
							element.SetDone(true);
							done++;
						}
					}
				}
				else
				{
					continue;
				}
				row.SetDone(true);
				done++;
			}
			progress(string.Empty, 1.0);
			return done;
		}

		private static bool SameName(HostTypes.ExportRow a, HostTypes.ExportRow b) =>
			string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);

		/// <summary>A length in mm to a tenth, the same on every machine.</summary>
		private static string FormatLength(double mm) =>
			Math.Round(mm, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// Mutable options. By default targetId is invalid, factor is 1 and the exclusion set is
		/// empty. The getters hand back the live set, not a copy.
		/// </summary>
		public sealed class ExportOptions
		{
			public HostTypes.ExportMode GetMode()
			{
				return mode;
			}

			public void SetMode(HostTypes.ExportMode value)
			{
				mode = value;
			}
			public ElementId GetTargetId()
			{
				return targetId;
			}
			public void SetTargetId(ElementId value)
			{
				targetId = value;
			}
			public double GetFactor()
			{
				return factor;
			}
			public void SetFactor(double value)
			{
				factor = value;
			}
			public HashSet<long> GetExcludedIds()
			{
				return excludedIds;
			}
			public void SetExcludedIds(HashSet<long> value)
			{
				excludedIds = value;
			}

			private HostTypes.ExportMode
			mode;
			private ElementId
			targetId = ElementId.InvalidElementId;
			private double
			factor = 1.0;
			private HashSet<long>
			excludedIds = new HashSet<long>();
		}

		private sealed class ElementEntry
		{
			public ElementId ElementId = ElementId.InvalidElementId;

			public Parameter? OffsetParameter;

			public double OffsetValue;

			public double Z;
		}
	}
}
