/*
 * Converts Revit sheet and view geometry from internal feet into millimetre values on the sheet:
 * the title block size, a viewport's box, crop-box extents and per-element placements.
 * MapElementToSheet turns an element into a line, point or box placement by passing its location
 * or its bounding-box corners (from GetBoxCorners) through a caller-supplied view-to-sheet
 * transform. The methods share no state beyond the constants. Each method catches all exceptions
 * and then returns zeros or null, or leaves its output object untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class SheetGeometry
{
	/// <summary>
	/// One foot is 304.8 mm, so a 2 ft coordinate becomes 609.6 mm.
	/// </summary>
	private const double MmPerFoot = 304.8;

	private const int ViewElementLimit = 600;

	public const int SheetElementLimit = 9000;

	/// <summary>
	/// If an element's sheet extent is below this in both width and height, it becomes a point: 80
	/// x 100 mm maps to a point, 80 x 130 mm to a box.
	/// </summary>
	private const double SmallElementThresholdMm = 120.0;

	/// <summary>
	/// Takes the first title block on the sheet that has a positive width and height, so a 2.7559
	/// ft width becomes about 840 mm. It returns (0, 0) when there is no such title block or when
	/// an exception is thrown, so callers should treat zero as unknown.
	/// </summary>
	public static (double widthMm, double heightMm) GetTitleBlockSizeMm(Document doc, ViewSheet sheet)
	{
		try
		{
			using IEnumerator<FamilyInstance> enumerator = new FilteredElementCollector(doc, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsNotElementType().Cast<FamilyInstance>()
				.GetEnumerator();
			while (enumerator.MoveNext())
			{
				FamilyInstance current = enumerator.Current;
				double widthFt = current.get_Parameter(BuiltInParameter.SHEET_WIDTH)?.AsDouble() ?? 0.0;
				double heightFt = current.get_Parameter(BuiltInParameter.SHEET_HEIGHT)?.AsDouble() ?? 0.0;
				// A missing parameter reads as 0 through the null-coalescing fallback, so that
				// title block is skipped and the next one is tried.
				if (widthFt > 0.0 && heightFt > 0.0)
				{
					return (widthMm: widthFt * MmPerFoot, heightMm: heightFt * MmPerFoot);
				}
			}
		}
		catch
		{
		}
		return (widthMm: 0.0, heightMm: 0.0);
	}

	/// <summary>
	/// Writes left, bottom, width and height in millimetres for the first viewport that shows
	/// viewId, then stops. If no viewport matches or an exception is thrown, outBounds keeps
	/// whatever values it already had.
	/// </summary>
	public static void FillViewportBounds(Document doc, ViewSheet sheet, ElementId viewId, RevitSchema.ViewportBounds outBounds)
	{
		try
		{
			using IEnumerator<ElementId> enumerator = sheet.GetAllViewports().GetEnumerator();
			while (enumerator.MoveNext())
			{
				ElementId current = enumerator.Current;
				Viewport viewport = doc.GetElement(current) as Viewport;
				if (viewport != null && viewport.ViewId == viewId)
				{
					Outline boxOutline = viewport.GetBoxOutline();
					outBounds.SetLeft(boxOutline.MinimumPoint.X * MmPerFoot);
					outBounds.SetBottom(boxOutline.MinimumPoint.Y * MmPerFoot);
					outBounds.SetWidth((boxOutline.MaximumPoint.X - boxOutline.MinimumPoint.X) * MmPerFoot);
					outBounds.SetHeight((boxOutline.MaximumPoint.Y - boxOutline.MinimumPoint.Y) * MmPerFoot);
					break;
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Min and Max are taken as stored, without applying cropBox.Transform. An inactive crop and a
	/// failure both return all zeros.
	/// </summary>
	private static (double minX, double minY, double maxX, double maxY) GetCropBoxMm(View view)
	{
		try
		{
			if (!view.CropBoxActive)
			{
				return (minX: 0.0, minY: 0.0, maxX: 0.0, maxY: 0.0);
			}
			BoundingBoxXYZ cropBox = view.CropBox;
			return (minX: cropBox.Min.X * MmPerFoot, minY: cropBox.Min.Y * MmPerFoot, maxX: cropBox.Max.X * MmPerFoot, maxY: cropBox.Max.Y * MmPerFoot);
		}
		catch
		{
			return (minX: 0.0, minY: 0.0, maxX: 0.0, maxY: 0.0);
		}
	}

	/// <summary>
	/// Passing the view id makes the collector return only elements visible in that view.
	/// </summary>
	private static IEnumerable<Element> GetViewElements(Document doc, ElementId viewId)
	{
		return new FilteredElementCollector(doc, viewId).WhereElementIsNotElementType().ToElements();
	}

	/// <summary>
	/// The element's geometry is in model coordinates, and toSheet must map model feet to sheet
	/// feet. The result is null if the element has no line location, no bounding box in the view
	/// and no point location, or if any step throws.
	/// </summary>
	private static RevitSchema.SheetElementPlacement? MapElementToSheet(Element el, View view, Transform toSheet)
	{
		try
		{
			long elementId = el.Id.Value;
			// Only straight lines take this path; arcs and other curves fall through to the
			// bounding-box handling.
			if (el.Location is LocationCurve locationCurve && locationCurve.Curve is Line line)
			{
				XYZ start = toSheet.OfPoint(line.GetEndPoint(0));
				XYZ end = toSheet.OfPoint(line.GetEndPoint(1));
				RevitSchema.SheetElementPlacement linePlacement = new RevitSchema.SheetElementPlacement();
				linePlacement.SetElementId(elementId);
				linePlacement.SetKind(RevitSchema.PlacementKind.Line);
				linePlacement.SetX1(start.X * MmPerFoot);
				linePlacement.SetY1(start.Y * MmPerFoot);
				linePlacement.SetX2(end.X * MmPerFoot);
				linePlacement.SetY2(end.Y * MmPerFoot);
				linePlacement.SetSize(GetElementSizeMm(el));
				return linePlacement;
			}
			BoundingBoxXYZ boundingBoxXYZ = el.get_BoundingBox(view);
			if (boundingBoxXYZ == null)
			{
				// This point placement is built with no SetSize call.
				if (!(el.Location is LocationPoint locationPoint))
				{
					return null;
				}
				XYZ point = toSheet.OfPoint(locationPoint.Point);
				RevitSchema.SheetElementPlacement pointPlacement = new RevitSchema.SheetElementPlacement();
				pointPlacement.SetElementId(elementId);
				pointPlacement.SetKind(RevitSchema.PlacementKind.Point);
				pointPlacement.SetX1(point.X * MmPerFoot);
				pointPlacement.SetY1(point.Y * MmPerFoot);
				pointPlacement.SetX2(point.X * MmPerFoot);
				pointPlacement.SetY2(point.Y * MmPerFoot);
				return pointPlacement;
			}
			// These extreme starting values let the first projected corner set both the minimum
			// and the maximum.
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			using (IEnumerator<XYZ> enumerator = GetBoxCorners(boundingBoxXYZ).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					XYZ current = enumerator.Current;
					XYZ corner = toSheet.OfPoint(current);
					minX = Math.Min(minX, corner.X);
					maxX = Math.Max(maxX, corner.X);
					minY = Math.Min(minY, corner.Y);
					maxY = Math.Max(maxY, corner.Y);
				}
			}
			double widthMm = (maxX - minX) * MmPerFoot;
			double heightMm = (maxY - minY) * MmPerFoot;
			// A small element collapses to its centre, and its size is the longer side: 50 x 90 mm
			// gives a size of 90.
			if (widthMm < SmallElementThresholdMm && heightMm < SmallElementThresholdMm)
			{
				RevitSchema.SheetElementPlacement pointPlacement = new RevitSchema.SheetElementPlacement();
				pointPlacement.SetElementId(elementId);
				pointPlacement.SetKind(RevitSchema.PlacementKind.Point);
				pointPlacement.SetX1((minX + maxX) / 2.0 * MmPerFoot);
				pointPlacement.SetY1((minY + maxY) / 2.0 * MmPerFoot);
				pointPlacement.SetX2((minX + maxX) / 2.0 * MmPerFoot);
				pointPlacement.SetY2((minY + maxY) / 2.0 * MmPerFoot);
				pointPlacement.SetSize(Math.Max(widthMm, heightMm));
				return pointPlacement;
			}
			RevitSchema.SheetElementPlacement boxPlacement = new RevitSchema.SheetElementPlacement();
			boxPlacement.SetElementId(elementId);
			boxPlacement.SetKind(RevitSchema.PlacementKind.Box);
			boxPlacement.SetX1(minX * MmPerFoot);
			boxPlacement.SetY1(minY * MmPerFoot);
			boxPlacement.SetX2(maxX * MmPerFoot);
			boxPlacement.SetY2(maxY * MmPerFoot);
			return boxPlacement;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Min and Max lie in the box's own frame, so all eight corners go through bb.Transform before
	/// projection; a rotated box then still yields the correct sheet extent.
	/// </summary>
	private static IEnumerable<XYZ> GetBoxCorners(BoundingBoxXYZ bb)
	{
		yield return bb.Transform.OfPoint(new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Min.X, bb.Min.Y, bb.Max.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Min.X, bb.Max.Y, bb.Max.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Max.X, bb.Min.Y, bb.Max.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z));
		yield return bb.Transform.OfPoint(new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z));
	}
}
