using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class SheetGeometry
{
	private const double MmPerFoot = 304.8;

	private const int ViewElementLimit = 600;

	public const int SheetElementLimit = 9000;

	private const double SmallElementThresholdMm = 120.0;

	/// <summary>
	/// Returns the size of the first title block on the sheet that has both width and height above
	/// zero. Returns (0, 0) when none qualifies or the lookup throws, so callers must treat zero as
	/// unknown.
	/// </summary>
	public static (double widthMm, double heightMm) GetFirstInstanceSizeMm(Document doc, ViewSheet sheet)
	{
		try
		{
			using IEnumerator<FamilyInstance> enumerator = new FilteredElementCollector(doc, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsNotElementType().Cast<FamilyInstance>()
				.GetEnumerator();
			while (enumerator.MoveNext())
			{
				FamilyInstance current = enumerator.Current;
				double num = current.get_Parameter(BuiltInParameter.SHEET_WIDTH)?.AsDouble() ?? 0.0;
				double num2 = current.get_Parameter(BuiltInParameter.SHEET_HEIGHT)?.AsDouble() ?? 0.0;
				if (num > 0.0 && num2 > 0.0)
				{
					// Revit stores lengths in feet; 1 ft = 304.8 mm, so a 2.75 ft width becomes
					// 838.2 mm.
					return (widthMm: num * MmPerFoot, heightMm: num2 * MmPerFoot);
				}
			}
		}
		catch
		{
		}
		return (widthMm: 0.0, heightMm: 0.0);
	}

	/// <summary>
	/// Writes the first viewport showing viewId; outBounds is left unchanged if none matches or an
	/// exception occurs.
	/// </summary>
	public static void FillViewportBounds(Document doc, ViewSheet sheet, ElementId viewId, RevitSchema.ViewportBounds outBounds)
	{
		try
		{
			using IEnumerator<ElementId> enumerator = sheet.GetAllViewports().GetEnumerator();
			while (enumerator.MoveNext())
			{
				ElementId current = enumerator.Current;
				Viewport val = doc.GetElement(current) as Viewport;
				if (val != null && val.ViewId == viewId)
				{
					Outline boxOutline = val.GetBoxOutline();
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

	private static (double minX, double minY, double maxX, double maxY) GetCropBoxMm(View view)
	{
		try
		{
			// An inactive crop box returns all zeros, the same value as a failure.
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

	private static IEnumerable<Element> GetViewElements(Document doc, ElementId viewId)
	{
		return new FilteredElementCollector(doc, viewId).WhereElementIsNotElementType().ToElements();
	}

	/// <summary>
	/// Classifies by shape: a straight location curve becomes a Line from its two end points;
	/// otherwise the view bounding box decides, and with no box only a location point gives a
	/// Point. Any exception yields null, so the element is skipped.
	/// </summary>
	private static RevitSchema.SheetElementPlacement? MapElementToSheet(Element el, View view, Transform toSheet)
	{
		try
		{
			long value = el.Id.Value;
			if (el.Location is LocationCurve locationCurve && locationCurve.Curve is Line line)
			{
				XYZ xYZ = toSheet.OfPoint(line.GetEndPoint(0));
				XYZ xYZ2 = toSheet.OfPoint(line.GetEndPoint(1));
				RevitSchema.SheetElementPlacement item = new RevitSchema.SheetElementPlacement();
				item.SetElementId(value);
				item.SetKind(RevitSchema.PlacementKind.Line);
				item.SetX1(xYZ.X * MmPerFoot);
				item.SetY1(xYZ.Y * MmPerFoot);
				item.SetX2(xYZ2.X * MmPerFoot);
				item.SetY2(xYZ2.Y * MmPerFoot);
				item.SetSize(GetElementSizeMm(el));
				return item;
			}
			BoundingBoxXYZ boundingBoxXYZ = el.get_BoundingBox(view);
			if (boundingBoxXYZ == null)
			{
				if (!(el.Location is LocationPoint locationPoint))
				{
					return null;
				}
				XYZ xYZ2 = toSheet.OfPoint(locationPoint.Point);
				RevitSchema.SheetElementPlacement item2 = new RevitSchema.SheetElementPlacement();
				item2.SetElementId(value);
				item2.SetKind(RevitSchema.PlacementKind.Point);
				item2.SetX1(xYZ2.X * MmPerFoot);
				item2.SetY1(xYZ2.Y * MmPerFoot);
				item2.SetX2(xYZ2.X * MmPerFoot);
				item2.SetY2(xYZ2.Y * MmPerFoot);
				return item2;
			}
			// Seeded with opposite extremes so the first corner sets all four bounds.
			double num = double.MaxValue;
			double num2 = double.MaxValue;
			double num3 = double.MinValue;
			double num4 = double.MinValue;
			// All eight corners are mapped because the box's own Transform and toSheet may rotate
			// it; mapping only Min and Max could give a wrong or inverted extent.
			using (IEnumerator<XYZ> enumerator = GetBoxCorners(boundingBoxXYZ).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					XYZ current = enumerator.Current;
					XYZ xYZ2 = toSheet.OfPoint(current);
					num = Math.Min(num, xYZ2.X);
					num3 = Math.Max(num3, xYZ2.X);
					num2 = Math.Min(num2, xYZ2.Y);
					num4 = Math.Max(num4, xYZ2.Y);
				}
			}
			double num5 = (num3 - num) * MmPerFoot;
			double num6 = (num4 - num2) * MmPerFoot;
			// Both sides must be under 120 mm to count as a Point; a 100 x 300 mm extent stays a
			// Box.
			if (num5 < SmallElementThresholdMm && num6 < SmallElementThresholdMm)
			{
				RevitSchema.SheetElementPlacement item3 = new RevitSchema.SheetElementPlacement();
				item3.SetElementId(value);
				item3.SetKind(RevitSchema.PlacementKind.Point);
				// The centre is the midpoint of the sheet extent; for X from 1 to 1.5 ft this is
				// 1.25 ft, or 381 mm.
				item3.SetX1((num + num3) / 2.0 * MmPerFoot);
				item3.SetY1((num2 + num4) / 2.0 * MmPerFoot);
				item3.SetX2((num + num3) / 2.0 * MmPerFoot);
				item3.SetY2((num2 + num4) / 2.0 * MmPerFoot);
				// Size keeps the larger side, so a 40 x 90 mm extent gives a Point of size 90.
				item3.SetSize(Math.Max(num5, num6));
				return item3;
			}
			RevitSchema.SheetElementPlacement item4 = new RevitSchema.SheetElementPlacement();
			item4.SetElementId(value);
			item4.SetKind(RevitSchema.PlacementKind.Box);
			item4.SetX1(num * MmPerFoot);
			item4.SetY1(num2 * MmPerFoot);
			item4.SetX2(num3 * MmPerFoot);
			item4.SetY2(num4 * MmPerFoot);
			return item4;
		}
		catch
		{
			return null;
		}
	}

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
