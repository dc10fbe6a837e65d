using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DuplicateScan;

namespace App.Tests;

// Rules the duplicate and duct commands rest on, run on a stand-in document.
public class DuplicateScanTests
{
    private static Element Add(Document doc, Element e, Category category, XYZ point)
    {
        e.Category = category;
        e.Location = new LocationPoint(point);
        return doc.Add(e);
    }

    [Fact]
    public void CategoryNames_KeepOnlyModelElementsThatTakeParameters()
    {
        var doc = new Document("model");
        var conduits = new Category(BuiltInCategory.OST_Conduit, "Conduits") { AllowsBoundParameters = true };
        var lines = new Category(BuiltInCategory.OST_Lines, "Lines") { AllowsBoundParameters = false };
        var tags = new Category(BuiltInCategory.OST_TextNotes, "Text Notes", CategoryType.Annotation) { AllowsBoundParameters = true };
        var view = (View)doc.Add(new View { Name = "Plan" });
        Add(doc, new Element(), conduits, XYZ.Zero);
        Add(doc, new Element(), lines, XYZ.Zero);
        Add(doc, new Element(), tags, XYZ.Zero);
        var owned = Add(doc, new Element(), conduits, XYZ.Zero);
        owned.OwnerViewId = view.Id;
        Add(doc, new ElementType(), conduits, XYZ.Zero);

        Assert.Equal(new[] { "Conduits" }, DuplicateFinder.GetCategoryNames(doc));
    }

    [Fact]
    public void GridCell_FloorsNegativeCoordinatesIntoTheirOwnCell()
    {
        Assert.Equal((-1L, 0L, 2L), DuplicateFinder.ToGridCell(new XYZ(-0.5, 0.5, 2.0), 1.0));
    }

    [Fact]
    public void DuctSurfaceArea_LeavesOutTheOpenEnds()
    {
        // A 10 ft duct, 1 ft x 1 ft, with a rectangular connector at each end: 4 sides of 10 ft².
        var doc = new Document("ducts");
        var duct = new Duct();
        duct.Geometry.Add(new Solid(new XYZ(0, 0, 0), new XYZ(10, 1, 1)));
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(0, 0.5, 0.5), -XYZ.BasisX, 1, 1);
        duct.ConnectorManager.Add(ConnectorProfileType.Rectangular, new XYZ(10, 0.5, 0.5), XYZ.BasisX, 1, 1);
        doc.Add(duct);

        var calc = typeof(DuplicateFinder).Assembly.GetType("DuplicateScan.DuctAreaCalculator");
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
        object connectors = calc.GetMethod("GetConnectors", flags).Invoke(null, new object[] { duct });
        double area = (double)calc.GetMethod("GetSurfaceArea", flags).Invoke(null, new[] { duct, new Options(), connectors });

        Assert.Equal(40 * 0.09290304, area, 9);
    }
}
