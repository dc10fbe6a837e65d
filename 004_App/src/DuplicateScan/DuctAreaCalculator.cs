using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DuctShape = HostTypes.DuctShape;
using LengthUnit = HostTypes.LengthUnit;

namespace DuplicateScan
{
    internal static class DuctAreaCalculator
    {
        /// <summary>
        /// Revit stores lengths internally in feet; these factors convert results to metric.
        /// </summary>
        private const double FeetToMeters = 0.3048;
        private const double SquareFeetToSquareMeters = 0.09290304;
        private const double FeetToMillimeters = 304.8;
        /// <summary>
        /// Treats values at or below 1e-9 as zero, to absorb floating-point noise in missing or
        /// unset sizes.
        /// </summary>
        private const double Tolerance = 1e-09;

        /// <summary>
        /// Returns the perimeter in feet. When the shape's own parameters are missing it falls back
        /// to the rectangle formula, then the circle formula, and returns 0 when no size is set.
        /// </summary>
        private static double GetPerimeter(Element element, DuctShape shape)
        {
            double width = GetParameter(element, BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 0d;
            double height = GetParameter(element, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 0d;
            double diameter = GetParameter(element, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.AsDouble() ?? 0d;

            switch (shape)
            {
                case DuctShape.Round:
                    if (diameter > Tolerance) return Math.PI * diameter;
                    break;
                case DuctShape.Oval:
                    // Oval width and height are full axes, so they are halved to get the
                    // semi-axes.
                    if (width > Tolerance && height > Tolerance) return GetEllipsePerimeter(width / 2d, height / 2d);
                    break;
            }

            if (width > Tolerance && height > Tolerance) return 2d * (width + height);
            if (diameter > Tolerance) return Math.PI * diameter;
            return 0d;
        }

        /// <summary>
        /// Returns the shape and the nominal size in millimetres, for example a 2 ft diameter gives
        /// 609.6 mm.
        /// </summary>
        private static (DuctShape Shape, double SizeMm) GetShapeAndSize(Element element)
        {
            double width = GetParameter(element, BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 0d;
            double height = GetParameter(element, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 0d;
            double diameter = GetParameter(element, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.AsDouble() ?? 0d;

            DuctShape shape = DuctShape.Unknown;
            // Reading the type's shape can throw; the failure is swallowed and the shape is
            // inferred from the parameters below.
            try
            {
                if (element is Duct duct)
                {
                    shape = ToDuctShape(duct.DuctType.Shape);
                }
                else if (element is FlexDuct flexDuct)
                {
                    shape = ToDuctShape(flexDuct.FlexDuctType.Shape);
                }
            }
            catch
            {
            }

            if (shape == DuctShape.Unknown)
            {
                // Any element with a diameter counts as round; everything else, including oval
                // fittings, counts as rectangular.
                shape = diameter > Tolerance ? DuctShape.Round : DuctShape.Rectangular;
            }

            double size = shape == DuctShape.Round ? diameter : Math.Max(width, height);
            // If the size parameter that matches the shape is unset, the largest available
            // dimension is used instead.
            if (size <= Tolerance)
            {
                size = Math.Max(Math.Max(width, height), diameter);
            }
            return (shape, size * FeetToMillimeters);
        }

        private static DuctShape ToDuctShape(ConnectorProfileType profile)
        {
            switch (profile)
            {
                case ConnectorProfileType.Rectangular:
                    return DuctShape.Rectangular;
                case ConnectorProfileType.Round:
                    return DuctShape.Round;
                case ConnectorProfileType.Oval:
                    return DuctShape.Oval;
                default:
                    return DuctShape.Unknown;
            }
        }

        /// <summary>
        /// Collects connectors from family instances and MEP curves; other element kinds give an
        /// empty list. A connector that throws is skipped so the rest are still read.
        /// </summary>
        private static List<ConnectorData> GetConnectors(Element element)
        {
            var result = new List<ConnectorData>();
            ConnectorManager manager = null;
            try
            {
                if (element is FamilyInstance instance)
                {
                    manager = instance.MEPModel?.ConnectorManager;
                }
                else if (element is MEPCurve curve)
                {
                    manager = curve.ConnectorManager;
                }
            }
            catch
            {
            }

            if (manager == null) return result;

            foreach (Connector connector in manager.Connectors)
            {
                try
                {
                    var data = new ConnectorData
                    {
                        Profile = connector.Shape,
                        Origin = connector.Origin,
                        Direction = connector.CoordinateSystem.BasisZ
                    };
                    // Round connectors expose only a radius, and the others only width and height;
                    // reading the wrong one throws.
                    if (connector.Shape == ConnectorProfileType.Round)
                    {
                        data.Radius = connector.Radius;
                    }
                    else
                    {
                        data.Width = connector.Width;
                        data.Height = connector.Height;
                    }
                    result.Add(data);
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the outer skin area in square metres. Connector openings are excluded and 0 is
        /// returned on missing geometry or any failure.
        /// </summary>
        private static double GetSurfaceArea(Element element, Options options, List<ConnectorData> connectors)
        {
            List<double> connectorAreas = connectors.Select(c => c.ProfileArea).Where(a => a > Tolerance).ToList();
            var solids = new List<Solid>();
            try
            {
                GeometryElement geometry = element.get_Geometry(options);
                if (geometry == null) return 0d;

                foreach (GeometryObject geometryObject in geometry)
                {
                    if (geometryObject is Solid solid && solid.Volume > Tolerance)
                    {
                        solids.Add(solid);
                    }
                    else if (geometryObject is GeometryInstance geometryInstance)
                    {
                        GeometryElement instanceGeometry = geometryInstance.GetInstanceGeometry();
                        if (instanceGeometry == null) continue;

                        foreach (GeometryObject inner in instanceGeometry)
                        {
                            if (inner is Solid innerSolid && innerSolid.Volume > Tolerance)
                            {
                                solids.Add(innerSolid);
                            }
                        }
                    }
                }
            }
            catch
            {
                return 0d;
            }

            if (solids.Count == 0) return 0d;

            // Only the solid with the largest surface area is measured, so smaller extra solids do
            // not add duplicate area.
            Solid largest = solids.OrderByDescending(s => s.SurfaceArea).First();
            double total = 0d;
            try
            {
                foreach (Face face in largest.Faces)
                {
                    double area = face.Area;
                    // A face whose area is within 3% of a connector's profile area is taken to be
                    // an open end and left out. A real side face of similar size is dropped as
                    // well.
                    if (area < Tolerance || IsConnectorFace(area)) continue;
                    total += area;
                }
            }
            catch
            {
                return 0d;
            }
            return total * SquareFeetToSquareMeters;

            // Every entry in connectorAreas is above Tolerance, so the division never divides by
            // zero.
            bool IsConnectorFace(double area) => connectorAreas.Any(c => Math.Abs(area - c) / c < 0.03);
        }

        /// <summary>
        /// Approximates the side area of a tapered transition in square metres from its two end
        /// profiles and the run length. Mixed round and non-round ends give 0.
        /// </summary>
        private static double GetTransitionArea(ConnectorData start, ConnectorData end, double? length)
        {
            if (!length.HasValue || length.Value < Tolerance) return 0d;
            double run = length.Value;

            if (start.Profile == ConnectorProfileType.Round && end.Profile == ConnectorProfileType.Round)
            {
                // Round ends form a frustum of a cone, with area π(r1+r2)·slant. For example, r 1
                // and 0.5 over a run of 2 gives slant √4.25 ≈ 2.06 and about 9.71 ft².
                double slant = Math.Sqrt(run * run + Math.Pow(start.Radius - end.Radius, 2d));
                return Math.PI * (start.Radius + end.Radius) * slant * SquareFeetToSquareMeters;
            }

            if (start.Profile == ConnectorProfileType.Oval && end.Profile == ConnectorProfileType.Oval)
            {
                double startPerimeter = GetEllipsePerimeter(start.Width / 2d, start.Height / 2d);
                double endPerimeter = GetEllipsePerimeter(end.Width / 2d, end.Height / 2d);
                // Oval ends use the mean of the two perimeters times the run, without correcting
                // for slant.
                return (startPerimeter + endPerimeter) / 2d * run * SquareFeetToSquareMeters;
            }

            // Both rectangular and oval ends reach this branch, but oval pairs are already handled
            // above.
            if (IsNonRound(start.Profile) && IsNonRound(end.Profile))
            {
                double widthOffset = Math.Abs(start.Width - end.Width) / 2d;
                double heightOffset = Math.Abs(start.Height - end.Height) / 2d;
                // Each trapezoidal face slopes across the change in the other dimension. A face
                // that is "width" wide leans by the height offset, and the reverse.
                double widthSlant = Math.Sqrt(run * run + heightOffset * heightOffset);
                double heightSlant = Math.Sqrt(run * run + widthOffset * widthOffset);
                double widthFace = (start.Width + end.Width) / 2d * widthSlant;
                double heightFace = (start.Height + end.Height) / 2d * heightSlant;
                return (2d * widthFace + 2d * heightFace) * SquareFeetToSquareMeters;
            }

            return 0d;
        }

        /// <summary>
        /// Uses Ramanujan's second approximation. For semi-axes 2 and 1, h = 1/9 and the perimeter
        /// is about 9.6884. A non-positive axis gives 0.
        /// </summary>
        private static double GetEllipsePerimeter(double semiMajor, double semiMinor)
        {
            if (semiMajor <= 0d || semiMinor <= 0d) return 0d;

            double h = Math.Pow(semiMajor - semiMinor, 2d) / Math.Pow(semiMajor + semiMinor, 2d);
            return Math.PI * (semiMajor + semiMinor) * (1d + 3d * h / (10d + Math.Sqrt(4d - 3d * h)));
        }

        private static Parameter GetParameter(Element element, BuiltInParameter parameter)
        {
            try
            {
                return element.get_Parameter(parameter);
            }
            catch
            {
                return null;
            }
        }

        internal static bool IsNonRound(ConnectorProfileType profile)
        {
            return profile == ConnectorProfileType.Rectangular || profile == ConnectorProfileType.Oval;
        }

        public sealed class WeightRow
        {
            public double Length;
            public LengthUnit Unit = LengthUnit.Unknown;
            public string Material = StringTable.GetString113();
            public DuctShape Shape = DuctShape.Unknown;
            public double Weight;
            public string Notes = StringTable.GetString113();
        }

        private sealed class ConnectorData
        {
            public ConnectorProfileType Profile;
            public double Width;
            public double Height;
            public double Radius;
            public XYZ Origin = XYZ.Zero;
            public XYZ Direction = XYZ.BasisZ;

            public double ProfileArea
            {
                get
                {
                    switch (Profile)
                    {
                        case ConnectorProfileType.Rectangular:
                            return Width * Height;
                        case ConnectorProfileType.Round:
                            return Math.PI * Radius * Radius;
                        case ConnectorProfileType.Oval:
                            return Math.PI * (Width / 2d) * (Height / 2d);
                        default:
                            return 0d;
                    }
                }
            }

            /// <summary>
            /// Gives the full diameter for round connectors and the larger side for all others.
            /// </summary>
            public double NominalSize => Profile != ConnectorProfileType.Round ? Math.Max(Width, Height) : Radius * 2d;
        }
    }
}
