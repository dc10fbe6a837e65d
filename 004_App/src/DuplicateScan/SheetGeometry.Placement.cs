using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RevitSchema;

namespace DuplicateScan;

internal static partial class SheetGeometry
{
	/// <summary>
	/// Fills in where the scanned sheet's views and elements land on it: the sheet size from its
	/// title block, each view's viewport box, and the view's elements of the chosen categories mapped
	/// onto the sheet, at most ViewElementLimit per view and SheetElementLimit per sheet. Returns the
	/// number of elements placed.
	/// </summary>
	public static int PlaceSheet(Document doc, ViewSheet sheet, SheetAnnotations scanned)
	{
		(scanned.WidthMm, scanned.HeightMm) = GetTitleBlockSizeMm(doc, sheet);
		int placed = 0;
		foreach (SheetAnnotations.View item in scanned.Views)
		{
			var viewId = new ElementId(item.Id);
			if (doc.GetElement(viewId) is not View view)
			{
				continue;
			}
			FillViewportBounds(doc, sheet, viewId, item.Bounds);
			Transform toSheet = GetViewToSheet(doc, view, item.Bounds);
			var wanted = new HashSet<long>(item.Elements.Select(e => e.Id));
			foreach (Element el in GetViewElements(doc, viewId).Where(e => wanted.Contains(e.Id.Value)))
			{
				if (item.Placements.Count >= ViewElementLimit || placed >= SheetElementLimit)
				{
					break;
				}
				SheetElementPlacement placement = MapElementToSheet(el, view, toSheet);
				if (placement != null)
				{
					item.Placements.Add(placement);
					placed++;
				}
			}
		}
		return placed;
	}

	/// <summary>
	/// Model to sheet (feet): the view's centre goes to the centre of its viewport box, scaled down
	/// by the view scale. The centre is the crop box's when it is active, else the middle of the
	/// boxes of the model elements the view shows (as a viewport fits an uncropped view).
	/// </summary>
	private static Transform GetViewToSheet(Document doc, View view, ViewportBounds bounds)
	{
		var crop = GetCropBoxMm(view);
		double cx = (crop.minX + crop.maxX) / 2.0 / MmPerFoot;
		double cy = (crop.minY + crop.maxY) / 2.0 / MmPerFoot;
		if (crop == (0.0, 0.0, 0.0, 0.0))
		{
			var boxes = GetViewElements(doc, view.Id).Where(e => !e.ViewSpecific && e.Category?.CategoryType == CategoryType.Model)
				.Select(e => e.get_BoundingBox(view)).Where(b => b != null).ToList();
			if (boxes.Count > 0)
			{
				cx = (boxes.Min(b => b.Min.X) + boxes.Max(b => b.Max.X)) / 2.0;
				cy = (boxes.Min(b => b.Min.Y) + boxes.Max(b => b.Max.Y)) / 2.0;
			}
		}
		double scale = 1.0 / Math.Max(1, view.Scale);
		Transform transform = Transform.Identity;
		transform.BasisX = XYZ.BasisX * scale;
		transform.BasisY = XYZ.BasisY * scale;
		transform.BasisZ = XYZ.BasisZ * scale;
		transform.Origin = new XYZ((bounds.GetLeft() + bounds.GetWidth() / 2.0) / MmPerFoot - cx * scale, (bounds.GetBottom() + bounds.GetHeight() / 2.0) / MmPerFoot - cy * scale, 0.0);
		return transform;
	}

	/// <summary>The larger plan side of the element's box, in millimetres; 0 when it has no box.</summary>
	private static double GetElementSizeMm(Element el)
	{
		BoundingBoxXYZ box = el.get_BoundingBox(null);
		return box == null ? 0.0 : Math.Max(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y) * MmPerFoot;
	}
}
