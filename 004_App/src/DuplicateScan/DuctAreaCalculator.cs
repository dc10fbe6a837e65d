/*
 * Computes the sheet-metal surface area and weight of the model's ducts, flex ducts and duct
 * fittings. Calculate collects the elements and hands each one to Measure. Measure gets a shape
 * and size from the size parameters, or from the largest connector when those are missing. It then
 * tries four sources in order: the element's own area parameter, perimeter × curve length, a
 * two-connector transition formula, and the faces of the geometry solid. Revit values arrive in
 * feet and square feet and are converted only when stored on the row. Errors from Revit calls are
 * swallowed and read as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using DuctShape = HostTypes.DuctShape;
using LengthUnit = HostTypes.LengthUnit;
using MaterialCatalog = HtmlReport.MaterialCatalog;

namespace DuplicateScan
{
    internal static class DuctAreaCalculator
    {
        /// <summary>
        /// Revit's internal lengths are in feet. These constants turn feet into metres, square feet
        /// into square metres, and feet into millimetres.
        /// </summary>
        private const double FeetToMeters = 0.3048;
        private const double SquareFeetToSquareMeters = 0.09290304;
        private const double FeetToMillimeters = 304.8;
        /// <summary>
        /// Values at or below this count as zero, so a missing parameter (read as 0) never counts
        /// as a size.
        /// </summary>
        private const double Tolerance = 1e-09;

        /// <summary>
        /// Returns a perimeter in feet for the shape. When the shape's own sizes are missing it
        /// falls back to the rectangle formula, then the circle formula. For example, a 1 ft × 0.5
        /// ft rectangle gives 2 × 1.5 = 3 ft.
        /// </summary>
        private static double GetPerimeter(Element element, DuctShape shape)
        {
            // A parameter that is absent or that throws reads as 0.
            double width = GetParameter(element, BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 0d;
            double height = GetParameter(element, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 0d;
            double diameter = GetParameter(element, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.AsDouble() ?? 0d;

            switch (shape)
            {
                case DuctShape.Round:
                    if (diameter > Tolerance) return Math.PI * diameter;
                    break;
                case DuctShape.Oval:
                    if (width > Tolerance && height > Tolerance) return GetEllipsePerimeter(width / 2d, height / 2d);
                    break;
            }

            // Reached by rectangular and unknown shapes, and by a round or oval duct whose own
            // sizes are missing.
            if (width > Tolerance && height > Tolerance) return 2d * (width + height);
            if (diameter > Tolerance) return Math.PI * diameter;
            return 0d;
        }

        /// <summary>
        /// The shape comes from the duct or flex-duct type. For other elements, or when the type
        /// throws, it is Round if a diameter is set and Rectangular otherwise. The size is the
        /// diameter for round ducts and the larger side otherwise, in mm: 2 ft × 1 ft gives 2 ×
        /// 304.8 = 609.6 mm.
        /// </summary>
        private static (DuctShape Shape, double SizeMm) GetShapeAndSize(Element element)
        {
            double width = GetParameter(element, BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? 0d;
            double height = GetParameter(element, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? 0d;
            double diameter = GetParameter(element, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)?.AsDouble() ?? 0d;

            DuctShape shape = DuctShape.Unknown;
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
                shape = diameter > Tolerance ? DuctShape.Round : DuctShape.Rectangular;
            }

            double size = shape == DuctShape.Round ? diameter : Math.Max(width, height);
            // If the chosen dimension is zero, the largest of the three is used instead. A size
            // still at zero tells Measure to use the connectors.
            if (size <= Tolerance)
            {
                size = Math.Max(Math.Max(width, height), diameter);
            }
            return (shape, size * FeetToMillimeters);
        }

        /// <summary>
        /// Any profile other than the three known ones maps to Unknown.
        /// </summary>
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
        /// Reads each connector's profile, centre, facing direction (the Z axis of its coordinate
        /// system) and size in feet. Fittings reach their connectors through their MEP model, while
        /// duct curves reach them directly. Returns an empty list when neither applies.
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
                // Each connector is read on its own, so a connector that throws is skipped and the
                // rest are kept.
                try
                {
                    var data = new ConnectorData
                    {
                        Profile = connector.Shape,
                        Origin = connector.Origin,
                        Direction = connector.CoordinateSystem.BasisZ
                    };
                    // Round connectors keep only a radius, and other profiles keep only width and
                    // height; unset fields stay 0.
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
        /// Returns the area in m² of the largest solid's faces, leaving out faces that match a
        /// connector opening. Returns 0 when there is no geometry, no solid, or a geometry call
        /// throws.
        /// </summary>
        private static double GetSurfaceArea(Element element, Options options, List<ConnectorData> connectors)
        {
            // The open ends of a duct appear as faces the size of a connector profile. These areas
            // (in ft²) are used to recognise and drop those faces.
            List<double> connectorAreas = connectors.Select(c => c.ProfileArea).Where(a => a > Tolerance).ToList();
            var solids = new List<Solid>();
            try
            {
                GeometryElement geometry = element.get_Geometry(options);
                if (geometry == null) return 0d;

                foreach (GeometryObject geometryObject in geometry)
                {
                    // Solids with no volume are skipped. Solids inside a geometry instance are
                    // searched one level down.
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

            // Only the solid with the largest surface is measured, so smaller extra solids are not
            // added to the area.
            Solid largest = solids.OrderByDescending(s => s.SurfaceArea).First();
            double total = 0d;
            try
            {
                foreach (Face face in largest.Faces)
                {
                    double area = face.Area;
                    // A face counts as a connector face when its area is within 3% of any
                    // connector profile area. For example, a 0.51 ft² face beside a 0.5 ft²
                    // connector differs by 2% and is dropped. With no connectors, no face is
                    // dropped.
                    if (area < Tolerance || IsConnectorFace(area)) continue;
                    total += area;
                }
            }
            catch
            {
                return 0d;
            }
            return total * SquareFeetToSquareMeters;

            bool IsConnectorFace(double area) => connectorAreas.Any(c => Math.Abs(area - c) / c < 0.03);
        }

        /// <summary>
        /// Returns the outer area in m² of a straight transition whose ends are run feet apart. A
        /// missing or zero run returns 0 before either end is read, so the null ends produced by a
        /// connector list that isn't exactly two are never touched.
        /// </summary>
        private static double GetTransitionArea(ConnectorData start, ConnectorData end, double? length)
        {
            if (!length.HasValue || length.Value < Tolerance) return 0d;
            double run = length.Value;

            if (start.Profile == ConnectorProfileType.Round && end.Profile == ConnectorProfileType.Round)
            {
                // Round to round is treated as a cone frustum: π(r1 + r2) × slant. For radii of
                // 0.5 and 0.25 ft over a 1 ft run, slant = √1.0625 ≈ 1.031 and the area is ≈ 2.43
                // ft², or 0.226 m².
                double slant = Math.Sqrt(run * run + Math.Pow(start.Radius - end.Radius, 2d));
                return Math.PI * (start.Radius + end.Radius) * slant * SquareFeetToSquareMeters;
            }

            // Oval to oval uses the mean of the two ellipse perimeters times the run, with no
            // slant.
            if (start.Profile == ConnectorProfileType.Oval && end.Profile == ConnectorProfileType.Oval)
            {
                double startPerimeter = GetEllipsePerimeter(start.Width / 2d, start.Height / 2d);
                double endPerimeter = GetEllipsePerimeter(end.Width / 2d, end.Height / 2d);
                return (startPerimeter + endPerimeter) / 2d * run * SquareFeetToSquareMeters;
            }

            // Any other pair of rectangular and oval ends is treated as four trapezoid faces. Each
            // face is its average edge times a slant that grows with the change in the other
            // dimension.
            if (IsNonRound(start.Profile) && IsNonRound(end.Profile))
            {
                double widthOffset = Math.Abs(start.Width - end.Width) / 2d;
                double heightOffset = Math.Abs(start.Height - end.Height) / 2d;
                double widthSlant = Math.Sqrt(run * run + heightOffset * heightOffset);
                double heightSlant = Math.Sqrt(run * run + widthOffset * widthOffset);
                double widthFace = (start.Width + end.Width) / 2d * widthSlant;
                double heightFace = (start.Height + end.Height) / 2d * heightSlant;
                return (2d * widthFace + 2d * heightFace) * SquareFeetToSquareMeters;
            }

            // A round end facing a non-round end gives 0, so Measure moves on to the geometry.
            return 0d;
        }

        /// <summary>
        /// Uses Ramanujan's approximation from the semi-axes. Equal semi-axes give h = 0 and the
        /// circle perimeter 2πa. Non-positive axes return 0.
        /// </summary>
        private static double GetEllipsePerimeter(double semiMajor, double semiMinor)
        {
            if (semiMajor <= 0d || semiMinor <= 0d) return 0d;

            double h = Math.Pow(semiMajor - semiMinor, 2d) / Math.Pow(semiMajor + semiMinor, 2d);
            return Math.PI * (semiMajor + semiMinor) * (1d + 3d * h / (10d + Math.Sqrt(4d - 3d * h)));
        }

        /// <summary>
        /// Returns null when the lookup throws, so callers treat it like a missing parameter.
        /// </summary>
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

        /// <summary>
        /// Rectangular and oval count as non-round; Round and any other profile do not.
        /// </summary>
        internal static bool IsNonRound(ConnectorProfileType profile)
        {
            return profile == ConnectorProfileType.Rectangular || profile == ConnectorProfileType.Oval;
        }

        /// <summary>
        /// The entry point: the model's ducts (with their fittings and the flex ducts when the
        /// settings ask for them), each measured and weighed in the chosen material and gauge.
        /// </summary>
        internal static List<WeightRow> Calculate(Document document, WeightSettings settings, MaterialCatalog catalog, string material)
        {
            // The material name is looked up directly in the catalogue's densities.
            double density = catalog.GetDensities()[material];
            // GaugeIndex is a double cast to int, so 5.9 picks the same gauge as 5.
            double thickness = GetGauges(catalog)[(int)settings.GaugeIndex].Value;
            // Ducts are always measured. Flex ducts and fittings are appended only when the
            // settings ask for them, and fittings are found by category rather than by class.
            IEnumerable<Element> elements = new FilteredElementCollector(document).OfClass(typeof(Duct)).WhereElementIsNotElementType();
            if (settings.IncludeFlexDucts) elements = elements.Concat(new FilteredElementCollector(document).OfClass(typeof(FlexDuct)).WhereElementIsNotElementType());
            if (settings.IncludeFittings) elements = elements.Concat(new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_DuctFitting).WhereElementIsNotElementType());

            // One default geometry Options object is shared by every element.
            var options = new Options();
            var rows = new List<WeightRow>();
            foreach (Element element in elements)
            {
                WeightRow row = Measure(element, options, catalog.AreaParameter);
                row.Material = material;
                // Failed rows keep a weight of 0 but are still added, so they appear in the
                // output.
                if (row.Method != FailedMethod) row.Weight = GetWeight(row.Area, thickness, density, catalog.WastePercent, settings.RoundDownWeights);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// The catalogue's sheet gauges with their thickness in millimetres, thinnest first;
        /// WeightSettings.GaugeIndex is a position in this list.
        /// </summary>
        internal static List<KeyValuePair<string, double>> GetGauges(MaterialCatalog catalog)
        {
            return catalog.GetCoefficients().OrderBy(g => g.Value).ToList();
        }

        /// <summary>
        /// Sheet weight in kilograms: area (m²) × thickness (mm, as metres) × density (kg/m³),
        /// plus the waste allowance, rounded down to whole kilograms when asked. For example 1 m²
        /// of 1 mm sheet at 7850 kg/m³ with 10% waste weighs 8.635 kg, or 8 rounded down.
        /// </summary>
        internal static double GetWeight(double area, double thicknessMm, double density, double wastePercent, bool roundDown)
        {
            // Dividing the thickness by 1000 gives metres, so area × thickness is the sheet volume
            // in m³. Any rounding down happens after the waste factor is applied.
            double weight = area * thicknessMm / 1000d * density * (1d + wastePercent / 100d);
            return roundDown ? Math.Floor(weight) : weight;
        }

        /// <summary>
        /// These tags are stored in WeightRow.Method to name which branch of Measure produced the
        /// area.
        /// </summary>
        internal const string ParameterMethod = "revit";
        internal const string PerimeterMethod = "perim";
        internal const string GeometryMethod = "geom";
        internal const string TransitionMethod = "anal";
        internal const string FailedMethod = "fail";

        /// <summary>
        /// The first way that gives an area wins: the element's own area parameter, the perimeter
        /// times the length of a duct run, a transition's two end profiles, then the outer skin of
        /// its geometry. A fitting, which has no size parameters, takes its largest end's shape and
        /// size.
        /// </summary>
        private static WeightRow Measure(Element element, Options options, string areaParameter)
        {
            (DuctShape shape, double sizeMm) = GetShapeAndSize(element);
            List<ConnectorData> connectors = GetConnectors(element);
            if (sizeMm <= Tolerance && connectors.Count > 0)
            {
                // Nominal size is in feet (the diameter or the larger side), so it is converted to
                // mm as on the parameter path.
                ConnectorData largest = connectors.OrderByDescending(c => c.NominalSize).First();
                shape = ToDuctShape(largest.Profile);
                sizeMm = largest.NominalSize * FeetToMillimeters;
            }
            // Id is the element id's numeric value. An element without a category gets the string
            // table's fallback text.
            var row = new WeightRow { Id = element.Id.Value, Category = element.Category?.Name ?? StringTable.GetString113(), Name = element.Name, Shape = shape, SizeMm = sizeMm };

            // Only curve-based elements have a length; fittings read 0 and so skip the perimeter
            // branch.
            double length = (element.Location as LocationCurve)?.Curve.Length ?? 0d;
            // The catalogue names which area parameter to read, and its value is taken as square
            // feet.
            double own = element.LookupParameter(areaParameter)?.AsDouble() ?? 0d;
            double perimeter = GetPerimeter(element, shape);
            // Two ends facing away from each other make a straight transition; its run is the
            // distance between them.
            double run = connectors.Count == 2 && connectors[0].Direction.DotProduct(connectors[1].Direction) < -0.99
                ? connectors[0].Origin.DistanceTo(connectors[1].Origin) : 0d;
            // The branches are tried in order and the first result above tolerance wins. For
            // example, a 3 ft perimeter over a 10 ft length gives 30 ft² ≈ 2.79 m². A transition
            // also takes its run as the row's length.
            double area;
            if (own > Tolerance) (row.Area, row.Method) = (own * SquareFeetToSquareMeters, ParameterMethod);
            else if (length > Tolerance && perimeter > Tolerance) (row.Area, row.Method) = (perimeter * length * SquareFeetToSquareMeters, PerimeterMethod);
            else if ((area = GetTransitionArea(connectors.FirstOrDefault(), connectors.LastOrDefault(), run)) > Tolerance) (row.Area, row.Method, length) = (area, TransitionMethod, run);
            else if ((area = GetSurfaceArea(element, options, connectors)) > Tolerance) (row.Area, row.Method) = (area, GeometryMethod);
            else (row.Method, row.Notes) = (FailedMethod, "No size or geometry to measure.");

            // Without a length, the row keeps Length 0 and Unit Unknown.
            if (length > Tolerance) (row.Length, row.Unit) = (length * FeetToMeters, LengthUnit.Meters);
            return row;
        }

        /// <summary>
        /// One output line per element: SizeMm in millimetres, Length in metres, and Weight in
        /// kilograms from GetWeight.
        /// </summary>
        public sealed class WeightRow
        {
            public long Id;
            public string Category = StringTable.GetString113();
            public string Name = StringTable.GetString113();
            public double SizeMm;
            /// <summary>Outer surface in square metres.</summary>
            public double Area;
            /// <summary>How the area was found: one of the *Method names above.</summary>
            public string Method = StringTable.GetString113();
            public double Length;
            public LengthUnit Unit = LengthUnit.Unknown;
            public string Material = StringTable.GetString113();
            public DuctShape Shape = DuctShape.Unknown;
            public double Weight;
            public string Notes = StringTable.GetString113();
        }

        /// <summary>
        /// A snapshot of one connector, in feet. Radius is set for round profiles, Width and Height
        /// for the others.
        /// </summary>
        private sealed class ConnectorData
        {
            public ConnectorProfileType Profile;
            public double Width;
            public double Height;
            public double Radius;
            public XYZ Origin = XYZ.Zero;
            public XYZ Direction = XYZ.BasisZ;

            /// <summary>
            /// Opening area in ft², used to recognise end faces. Oval uses the ellipse area
            /// π(w/2)(h/2).
            /// </summary>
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
            /// The larger side for non-round profiles, the diameter for round ones.
            /// </summary>
            public double NominalSize => Profile != ConnectorProfileType.Round ? Math.Max(Width, Height) : Radius * 2d;
        }
    }
}
