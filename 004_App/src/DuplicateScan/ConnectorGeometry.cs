/*
 * Reads connector data from Revit elements for a duplicate and open-connector scan. It finds
 * connector managers on MEP curves or on family instances with an MEP model, and looks up single
 * connectors by element and connector id. It reads profile shape and size, collects reference
 * points from location and bounding box, and builds category and type labels. Lookups catch Revit
 * exceptions and fall back to null, empty lists or a fallback string, so a bad element gives no
 * result instead of an error. Lengths stay in Revit internal feet; the millimetre factor is
 * exposed for callers to convert.
 */
using System.Collections.Generic;
using App.Strings;
using Autodesk.Revit.DB;

namespace DuplicateScan
{
    internal static partial class ConnectorGeometry
    {
        /// <summary>
        /// Millimetres per foot, since Revit stores lengths in feet; for example 0.5 ft × 304.8 =
        /// 152.4 mm.
        /// </summary>
        public const double FeetToMillimeters = 304.8;
        private const double Tolerance = 0.01;
        private static readonly BuiltInCategory[] MepCategories =
        {
            BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_FlexPipeCurves, BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_FlexDuctCurves,
            BuiltInCategory.OST_Conduit, BuiltInCategory.OST_CableTray,
            BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_ConduitFitting, BuiltInCategory.OST_CableTrayFitting,
        };

        /// <summary>
        /// Ids that resolve to no element are skipped, and an empty id list gives 0.
        /// </summary>
        public static int CountOpenConnectors(Document doc, IEnumerable<ElementId> ids)
        {
            var connectors = new List<HostTypes.ConnectorElement>();
            foreach (ElementId id in ids)
            {
                Element element = doc.GetElement(id);
                if (element != null)
                    CollectConnectors(element, connectors);
            }
            return connectors.Count;
        }

        /// <summary>
        /// Scans the manager's connectors linearly. It returns null when the element is missing,
        /// has no connector manager, or has no connector with that id.
        /// </summary>
        private static Connector FindConnector(Document doc, long elementId, int connectorId)
        {
            // A missing element passes null on, which matches neither type check below and so
            // yields null.
            ConnectorManager manager = GetConnectorManager(doc.GetElement(new ElementId(elementId)));
            if (manager == null) return null;
            foreach (Connector connector in manager.Connectors)
            {
                if (connector.Id == connectorId) return connector;
            }
            return null;
        }

        private static ConnectorManager GetConnectorManager(Element element)
        {
            try
            {
                if (element is MEPCurve curve) return curve.ConnectorManager;
                if (element is FamilyInstance instance) return instance.MEPModel?.ConnectorManager;
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Round profiles carry only the radius, with Height set to 0; rectangular and oval
        /// profiles carry width and height.
        /// </summary>
        private static (HostTypes.ProfileShape Shape, double WidthOrRadius, double Height) GetProfile(Connector connector)
        {
            try
            {
                switch (connector.Shape)
                {
                    case ConnectorProfileType.Round:
                        return (HostTypes.ProfileShape.Round, connector.Radius, 0d);
                    case ConnectorProfileType.Rectangular:
                        return (HostTypes.ProfileShape.Rectangular, connector.Width, connector.Height);
                    case ConnectorProfileType.Oval:
                        return (HostTypes.ProfileShape.Oval, connector.Width, connector.Height);
                    default:
                        return (HostTypes.ProfileShape.Unknown, 0d, 0d);
                }
            }
            catch
            {
                return (HostTypes.ProfileShape.Unknown, 0d, 0d);
            }
        }

        /// <summary>
        /// Points are added in a fixed order: the two curve end points, or the single location
        /// point, then the bounding box Min and Max. A pipe with both therefore gives four points.
        /// Each source is read in its own try block, so a failure in one does not lose the other,
        /// and a missing element gives an empty list.
        /// </summary>
        private static List<Embedded.Point3D> GetReferencePoints(Document doc, long elementId)
        {
            var points = new List<Embedded.Point3D>();
            Element element = doc.GetElement(new ElementId(elementId));
            if (element == null) return points;

            try
            {
                Location location = element.Location;
                if (location is LocationCurve locationCurve)
                {
                    if (locationCurve.Curve != null)
                    {
                        points.Add(ToPoint(locationCurve.Curve.GetEndPoint(0)));
                        points.Add(ToPoint(locationCurve.Curve.GetEndPoint(1)));
                    }
                }
                else if (location is LocationPoint locationPoint)
                {
                    points.Add(ToPoint(locationPoint.Point));
                }
            }
            catch { }

            try
            {
                // Passing null asks for the model bounding box, not one tied to a view.
                BoundingBoxXYZ box = element.get_BoundingBox(null);
                if (box != null)
                {
                    points.Add(ToPoint(box.Min));
                    points.Add(ToPoint(box.Max));
                }
            }
            catch { }

            return points;
        }

        private static Embedded.Point3D ToPoint(XYZ point)
        {
            return new Embedded.Point3D(point.X, point.Y, point.Z);
        }

        private static string GetCategoryName(Document doc, long elementId)
        {
            try
            {
                // A missing element or a null category both fall back to the same string.
                return doc.GetElement(new ElementId(elementId))?.Category?.Name ?? StringTable.GetString113();
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        private static string GetTypeName(Document doc, long elementId)
        {
            try
            {
                Element element = doc.GetElement(new ElementId(elementId));
                if (element == null) return StringTable.GetString113();
                // Label is the family name, the separator, then the type name; elements without an
                // ElementType fall back to their own Name.
                if (doc.GetElement(element.GetTypeId()) is ElementType type)
                    return type.FamilyName + StringTable.FamilyTypeSeparator() + type.Name;
                return element.Name ?? StringTable.GetString113();
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        private sealed class ConnectorSnapshot
        {
            public long ElementId;
            public int ConnectorId;
            public double Size;
            /// <summary>
            /// Starts at the origin, so Origin is not null on a new snapshot.
            /// </summary>
            public XYZ Origin = XYZ.Zero;
        }

        public delegate void ValueReporter(string label, double value);
    }
}
