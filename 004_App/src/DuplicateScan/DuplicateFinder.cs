/*
 * Collects model elements from a host document, and optionally from other documents, into records.
 * Each record holds a representative point in host coordinates plus category, family, type and
 * level names. IsCandidate and the static category sets decide which elements qualify, both for
 * scanning and for the category list. BuildGroup turns a set of matched records into an export
 * group with millimetre coordinates and marks the first record as kept. ToGridCell and BuildKey
 * supply a spatial bucket and a grouping key that let records be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class DuplicateFinder
{
	/// <summary>
	/// Settings for one scan. CollectElements reads the scope and category filters, DescribeOptions
	/// summarises them, and GetReason reads HandleGroups.
	/// </summary>
	public sealed class ScanOptions
	{
		public double Tolerance { get; set; } = 5.0;


		public HostTypes.GroupingMode Grouping { get; set; }


		public List<string> CategoryNames { get; set; } = new List<string>();


		public bool IncludeHiddenLinks { get; set; }

		public bool UseActiveView { get; set; }

		/// <summary>
		/// A non-empty set narrows collection in the host document to these ids and takes
		/// precedence over UseActiveView.
		/// </summary>
		public ICollection<ElementId> SelectedIds { get; set; }

		public bool HandleGroups { get; set; } = true;


		public bool StrictTypeMatch { get; set; }
	}

	/// <summary>
	/// Point is already transformed into host coordinates. GroupKey names the source document, and
	/// BuildGroup and GetReason compare it against one fixed key to tell host records from others.
	/// </summary>
	private sealed record ElementRecord(Element Element, XYZ Point, string CategoryName, string FamilyName, string TypeName, string LevelName, string GroupKey);

	/// <summary>Deletes warnings so Commit succeeds.</summary>
	private sealed class WarningSuppressor : IFailuresPreprocessor
	{
		/// <summary>
		/// Warning-level messages are deleted before continuing so that Commit does not stop on
		/// them; error-level failures are left untouched.
		/// </summary>
		public FailureProcessingResult PreprocessFailures(FailuresAccessor accessor)
		{
			foreach (FailureMessageAccessor failureMessage in accessor.GetFailureMessages())
			{
				if (failureMessage.GetSeverity() == FailureSeverity.Warning)
				{
					accessor.DeleteWarning(failureMessage);
				}
			}
			return FailureProcessingResult.Continue;
		}
	}

	/// <summary>
	/// Revit internal lengths are in feet; for example, X = 2.0 ft is exported as 609.6 mm.
	/// </summary>
	private const double MillimetersPerFoot = 304.8;

	/// <summary>
	/// IsCandidate checks negative (built-in) category ids against the two id sets, and checks all
	/// other categories by trimmed name against ExcludedCategoryNames.
	/// </summary>
	private static readonly HashSet<long> ExcludedCategoryIds = new HashSet<long>();

	private static readonly HashSet<long> IncludedCategoryIds = new HashSet<long>();

	private static readonly HashSet<string> ExcludedCategoryNames = new HashSet<string>(StringComparer.Ordinal);

	private static string DescribeOptions(ScanOptions options)
	{
		string categories = ((options.CategoryNames.Count != 0) ? string.Join(StringTable.GetString114(), options.CategoryNames) : StringTable.ggv());
		// A selection takes precedence over the active view, which takes precedence over the whole
		// model. Unlike CollectElements, an empty non-null selection still reads as a selection
		// here.
		string scope = ((options.SelectedIds != null) ? StringTable.kbs() : (options.UseActiveView ? StringTable.kbr() : StringTable.glb()));
		return categories + StringTable.hry() + scope + (options.IncludeHiddenLinks ? StringTable.kbt() : StringTable.GetString113());
	}

	private static void CollectElements(Document document, Document hostDocument, ScanOptions options, string groupKey, Transform transform, List<ElementRecord> records)
	{
		// Selection and active-view scopes apply only when scanning the host document, so other
		// documents are always collected whole. Active-view scope also falls back to the whole
		// document when the host has no active view.
		FilteredElementCollector collector = ((options.SelectedIds != null && options.SelectedIds.Count > 0 && document == hostDocument) ? new FilteredElementCollector(document, options.SelectedIds.ToList()) : ((!options.UseActiveView || document != hostDocument || hostDocument.ActiveView == null) ? new FilteredElementCollector(document) : new FilteredElementCollector(document, hostDocument.ActiveView.Id)));
		// Null means no category filter; names compare case-insensitively.
		HashSet<string> wantedCategories = ((options.CategoryNames.Count == 0) ? null : new HashSet<string>(options.CategoryNames, StringComparer.OrdinalIgnoreCase));
		using IEnumerator<Element> enumerator = collector.WhereElementIsNotElementType().GetEnumerator();
		while (enumerator.MoveNext())
		{
			Element current = enumerator.Current;
			if (!IsCandidate(current))
			{
				continue;
			}
			string name = current.Category.Name;
			if (wantedCategories == null || wantedCategories.Contains(name))
			{
				XYZ point = GetPoint(current);
				// Elements with no usable location and no bounding box are dropped.
				if (point != null)
				{
					// Mapping points from other documents into host coordinates lets them be
					// compared with host points.
					if (!transform.IsIdentity)
					{
						point = transform.OfPoint(point);
					}
					records.Add(new ElementRecord(current, point, name, GetFamilyName(document, current), GetTypeName(document, current), GetLevelName(document, current), groupKey));
				}
			}
		}
	}

	private static bool IsCandidate(Element element)
	{
		if (element is ViewSheet)
		{
			return false;
		}
		if (element is RevitLinkInstance)
		{
			return false;
		}
		if (element is View)
		{
			return false;
		}
		if (element.ViewSpecific)
		{
			return false;
		}
		Category category = element.Category;
		if (category == null)
		{
			return false;
		}
		long categoryId = category.Id.Value;
		// For a built-in category, an id in the include set returns true at once and skips the
		// model-type and bound-parameter checks. An id in neither set falls through to those
		// checks.
		if (categoryId < 0)
		{
			if (ExcludedCategoryIds.Contains(categoryId))
			{
				return false;
			}
			if (IncludedCategoryIds.Contains(categoryId))
			{
				return true;
			}
		}
		else if (ExcludedCategoryNames.Contains((category.Name ?? StringTable.GetString113()).Trim()))
		{
			return false;
		}
		if (category.CategoryType != CategoryType.Model)
		{
			return false;
		}
		// If AllowsBoundParameters throws, the element is kept rather than dropped.
		try
		{
			return category.AllowsBoundParameters;
		}
		catch
		{
			return true;
		}
	}

	private static XYZ GetPoint(Element element)
	{
		try
		{
			if (element is Grid grid)
			{
				Curve curve = grid.Curve;
				// Normalized parameter 0.5 is the grid line's midpoint.
				return (curve != null) ? curve.Evaluate(0.5, normalized: true) : GetBoundingBoxCenter(element);
			}
			if (element is Level level)
			{
				// Levels become points on the Z axis, so they compare only by elevation.
				return new XYZ(0.0, 0.0, level.Elevation);
			}
			Location location = element.Location;
			if (location is LocationPoint locationPoint)
			{
				return locationPoint.Point;
			}
			// Curve-based elements use the curve midpoint. A missing location, or any exception
			// above, falls through to the bounding-box centre.
			if (location is LocationCurve { Curve: not null } locationCurve)
			{
				return locationCurve.Curve.Evaluate(0.5, normalized: true);
			}
		}
		catch
		{
		}
		return GetBoundingBoxCenter(element);
	}

	private static XYZ GetBoundingBoxCenter(Element element)
	{
		try
		{
			BoundingBoxXYZ boundingBoxXYZ = element.get_BoundingBox(null);
			if (boundingBoxXYZ?.Min != null && boundingBoxXYZ.Max != null)
			{
				// For example, Min (0,0,0) and Max (2,4,6) give a centre of (1,2,3).
				return (boundingBoxXYZ.Min + boundingBoxXYZ.Max) * 0.5;
			}
		}
		catch
		{
		}
		return null;
	}

	private static HostTypes.ExportRoot BuildGroup(List<ElementRecord> records, ScanOptions options)
	{
		// Because false sorts before true, host records come first, then they are ordered by
		// ascending element id. The first record is the kept item and supplies the group's
		// descriptive fields, so records must not be empty.
		List<ElementRecord> ordered = records.OrderBy((ElementRecord x) => x.GroupKey != StringTable.fzc()).ThenBy((ElementRecord x) => x.Element.Id.Value).ToList();
		ElementRecord first = ordered[0];
		HostTypes.ExportRoot group = new HostTypes.ExportRoot
		{
			CategoryName = first.CategoryName,
			FamilyName = first.FamilyName,
			TypeName = first.TypeName,
			LevelName = first.LevelName,
			X = first.Point.X * MillimetersPerFoot,
			Y = first.Point.Y * MillimetersPerFoot,
			Z = first.Point.Z * MillimetersPerFoot
		};
		for (int i = 0; i < ordered.Count; i++)
		{
			ElementRecord record = ordered[i];
			group.Items.Add(new HostTypes.ExportItem
			{
				Id = record.Element.Id.Value,
				Source = record.GroupKey,
				Keep = i == 0,
				Reason = ((i == 0) ? StringTable.GetString113() : GetReason(record, options))
			});
		}
		return group;
	}

	private static string GetReason(ElementRecord record, ScanOptions options)
	{
		// Records from another source get one reason. Host records that are in a model group get
		// another when HandleGroups is set. All other records get the fallback string.
		if (record.GroupKey != StringTable.fzc())
		{
			return StringTable.kbu();
		}
		try
		{
			if (options.HandleGroups && record.Element.GroupId != ElementId.InvalidElementId)
			{
				return StringTable.kbv();
			}
		}
		catch
		{
		}
		return StringTable.GetString113();
	}

	private static string SafeName(Element element)
	{
		try
		{
			return element?.Name ?? StringTable.GetString113();
		}
		catch
		{
			return StringTable.GetString113();
		}
	}

	private static string GetFamilyName(Document document, Element element)
	{
		try
		{
			// A missing type, a missing parameter or an empty family name all yield the same
			// fallback string.
			return document.GetElement(element.GetTypeId())?.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)?.AsString() is { Length: >0 } text ? text : StringTable.GetString205();
		}
		catch
		{
			return StringTable.GetString205();
		}
	}

	private static string GetTypeName(Document document, Element element)
	{
		try
		{
			Element typeElement = document.GetElement(element.GetTypeId());
			string text = typeElement?.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.AsString();
			if (!string.IsNullOrEmpty(text))
			{
				return text;
			}
			string typeName = SafeName(typeElement);
			// Fallback order is the type's name parameter, then the type element's name, then the
			// element's own name.
			return typeName?.Length > 0 ? typeName : SafeName(element);
		}
		catch
		{
			return StringTable.GetString113();
		}
	}

	private static string GetLevelName(Document document, Element element)
	{
		try
		{
			if (element.LevelId != ElementId.InvalidElementId && document.GetElement(element.LevelId) is Level level)
			{
				return level.Name;
			}
		}
		catch
		{
		}
		return StringTable.GetString113();
	}

	public static List<string> GetCategoryNames(Document document)
	{
		SortedSet<string> names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
		using (IEnumerator<Element> enumerator = new FilteredElementCollector(document).WhereElementIsNotElementType().GetEnumerator())
		{
            Element current;
            while (enumerator.MoveNext())
			{
				current = enumerator.Current;
				if (IsCandidate(current))
				{
					names.Add(current.Category.Name);
				}
			}
		}
		return names.ToList();
	}

	internal static (long X, long Y, long Z) ToGridCell(XYZ point, double cellSize)
	{
		// Floor rather than truncation keeps negative coordinates in their own cells: with
		// cellSize 10, X = -0.5 maps to -1 while X = 0.5 maps to 0.
		return ((long)Math.Floor(point.X / cellSize), (long)Math.Floor(point.Y / cellSize), (long)Math.Floor(point.Z / cellSize));
	}

	private static string BuildKey(ElementRecord record, ref KeyOptions options)
	{
		// Every mode other than ByType groups by category alone.
		if (options.Grouping != HostTypes.GroupingMode.ByType)
		{
			return record.CategoryName;
		}
		return record.CategoryName + StringTable.hkp() + record.FamilyName + StringTable.hkp() + record.TypeName;
	}
}
