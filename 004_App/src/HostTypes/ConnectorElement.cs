using Autodesk.Revit.DB;

namespace HostTypes;

/// <summary>
/// An open connector of an element: which element and connector it is, what the element is, the
/// connector's profile (sizes in feet, as ConnectorGeometry.GetProfile gives them), where it stands,
/// and whether the rescue has connected it.
/// </summary>
internal sealed class ConnectorElement
{
    public long ElementId { get; set; }

    public int ConnectorId { get; set; }

    public string CategoryName { get; set; }

    public string TypeName { get; set; }

    public ProfileShape Shape { get; set; }

    public double WidthOrRadius { get; set; }

    public double Height { get; set; }

    public XYZ Origin { get; set; }

    public bool Connected { get; set; }
}
