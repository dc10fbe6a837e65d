using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Speech;

namespace AlriLin.Revit.Sections;

public partial class SectionCommand
{
    /// <summary>
    /// Picks the linear elements, asks for the section type, name and depth, then creates one section
    /// along each picked element in one transaction and tells what it made.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIDocument uidoc = commandData.Application.ActiveUIDocument;
        Document doc = uidoc.Document;
        List<ElementId> ids = Pick(uidoc, ToolId);
        if (ids.Count == 0)
        {
            TaskDialog.Show(SectionMakerDialog.SectionMakerCaption, "Pick one or more linear elements (walls, ducts, pipes...) to make sections along.");
            return Result.Cancelled;
        }

        List<ViewFamilyType> types = ViewFamilyHelpers.GetSectionViewTypes(doc);
        SectionMakerDialog.SectionSettings settings = SectionMakerDialog.Show(null, types.Select(ViewFamilyHelpers.GetElementName).ToList(), ids.Count);
        if (settings == null) return Result.Cancelled;

        double depth = settings.DepthMillimeters / ViewFamilyHelpers.MillimetersPerFoot;
        var taken = new HashSet<string>(new FilteredElementCollector(doc).OfClass(typeof(View)).Select(v => v.Name), StringComparer.OrdinalIgnoreCase);
        var created = new List<string>();
        int skipped = 0;
        using (var transaction = new Transaction(doc, SectionMakerDialog.SectionMakerCaption))
        {
            transaction.Start();
            foreach (ElementId id in ids)
            {
                Element element = doc.GetElement(id);
                BoundingBoxXYZ box = SectionBox(((LocationCurve)element.Location).Curve, element.get_BoundingBox(null), depth);
                if (box == null) { skipped++; continue; }
                ViewSection view = ViewSection.CreateSection(doc, types[settings.TypeIndex].Id, box);
                view.Name = NextName(settings.Name, taken);
                created.Add(view.Name);
            }
            transaction.Commit();
        }

        TaskDialog.Show(SectionMakerDialog.SectionMakerCaption, $"{created.Count} section(s) created: {string.Join(", ", created)}" +
            (skipped > 0 ? $"\n{skipped} element(s) skipped: they run straight up or have no height." : ""));
        return Result.Succeeded;
    }

    /// <summary>
    /// The box of a section along the curve: centred between its ends, X along the line between them
    /// in plan, Y up over the element's height (its box, else its ends), Z from the cut plane through
    /// the curve (0) back to the depth behind it. Null when the element has no length in plan or no
    /// height, as no section can run along it.
    /// </summary>
    private static BoundingBoxXYZ SectionBox(Curve curve, BoundingBoxXYZ elementBox, double depth)
    {
        XYZ start = curve.GetEndPoint(0), end = curve.GetEndPoint(1);
        var along = new XYZ(end.X - start.X, end.Y - start.Y, 0);
        double length = along.GetLength();
        double bottom = elementBox?.Min.Z ?? Math.Min(start.Z, end.Z);
        double top = elementBox?.Max.Z ?? Math.Max(start.Z, end.Z);
        if (length < 1e-9 || top - bottom < 1e-9) return null;

        XYZ origin = (start + end) / 2;
        Transform transform = Transform.Identity;
        transform.Origin = origin;
        transform.BasisX = along / length;
        transform.BasisY = XYZ.BasisZ;
        transform.BasisZ = transform.BasisX.CrossProduct(XYZ.BasisZ);
        return new BoundingBoxXYZ
        {
            Transform = transform,
            Min = new XYZ(-length / 2, bottom - origin.Z, -depth),
            Max = new XYZ(length / 2, top - origin.Z, 0),
        };
    }

    /// <summary>The name followed by the first number from 1 that no view has yet; the name is then taken.</summary>
    private static string NextName(string name, ISet<string> taken)
    {
        for (int n = 1; ; n++)
        {
            string candidate = $"{name} {n}";
            if (taken.Add(candidate)) return candidate;
        }
    }
}
