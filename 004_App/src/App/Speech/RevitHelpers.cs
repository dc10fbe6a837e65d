using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using App.Strings;

namespace App.Speech
{
    internal static partial class RevitHelpers
    {
        private const int MaxResults = 200;
        private const double FeetToMeters = 0.3048;
        private const double SquareFeetToSquareMeters = 0.09290304;
        private const double CubicFeetToCubicMeters = 0.028316846592000004;
        private const string ProductName = "VORTEX Assistant";
        private const int DefaultPreviewCount = 12;
        private const double MillimetersPerFoot = 304.8;

        private const BuiltInParameter ReferenceLevelParameter = (BuiltInParameter)(-1001352);
        private const BuiltInParameter CodeParameter = (BuiltInParameter)(-1140333);
        private const BuiltInParameter CodeParameterAlt = (BuiltInParameter)(-1140334);
        private const BuiltInParameter DescriptionParameter = (BuiltInParameter)(-1140324);
        private const BuiltInParameter FamilyClassParameter = (BuiltInParameter)(-1114206);
        private const BuiltInParameter RoomBaseOffsetParameter = (BuiltInParameter)(-1006925);
        private const LinkLoadResultType LoadedLinkResult = (LinkLoadResultType)1;

        private static readonly ToolDefinition[] ToolDefinitions;
        private static readonly BuiltInParameter[] SearchParameters;
        private static readonly (BuiltInParameter, BuiltInParameter[])[] ParameterFallbacks;
        private static readonly Dictionary<long, string> TypeNameCache = new Dictionary<long, string>();
        private static readonly (string[], double)[] UnitAliases;
        private static readonly Dictionary<int, double> ScaleFactors;
        private static readonly double[] Tolerances;
        private static readonly (string, BuiltInCategory)[] PrimaryCategoryAliases;
        private static readonly (string, BuiltInCategory)[] SecondaryCategoryAliases;
        private static readonly (string, BuiltInCategory)[] ExtraCategoryAliases;
        private static ReportContext lastReport;

        /// <summary>
        /// Returns 120000 when the tool is unknown or disabled, and 0 when it is enabled. Names
        /// match case-insensitively.
        /// </summary>
        public static int GetToolStatusCode(string name)
        {
            if (!(ToolDefinitions.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.IsEnabled ?? false))
            {
                return 120000;
            }
            return 0;
        }

        /// <summary>
        /// Removes every occurrence of the search text (ignoring case) from the name and trims the
        /// rest, so "Room Copy" with search "copy" becomes "Room".
        /// </summary>
        private static string ReplaceSearchText(string name, string search)
            => System.Text.RegularExpressions.Regex.Replace(name, System.Text.RegularExpressions.Regex.Escape(search), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();

        // The tool runner and the spatial query are the bridge's and the assistant's jobs (issues 20
        // and 21); until then they are declared so the tools that call them compile.
        internal static JsonNode ExecuteTool(UIApplication uiApp, string name, JsonObject args) => throw new NotImplementedException();

        private static JsonNode QueryElementsInVolume(UIApplication uiApp, JsonObject args, Solid solid, string label) => throw new NotImplementedException();

        private static SpatialSolidSource ResolveSpatialSource(UIApplication uiApp, JsonObject args) => throw new NotImplementedException();

        private static TaskDialogResult ConfirmDialog(TaskDialog dialog)
        {
            return TaskDialogResult.Yes;
        }

        /// <summary>
        /// Returns 0 for a missing key, a non-value node or a non-numeric value. Doubles are
        /// truncated toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
        /// </summary>
        private static long ReadLong(JsonNode node, string key)
        {
            if (!(node?[key] is JsonValue value))
            {
                return 0L;
            }
            if (value.TryGetValue<long>(out var longValue))
            {
                return longValue;
            }
            if (value.TryGetValue<int>(out var intValue))
            {
                return intValue;
            }
            if (value.TryGetValue<double>(out var doubleValue))
            {
                return (long)doubleValue;
            }
            return 0L;
        }

        /// <summary>
        /// With no link name, the host is returned unless a required category is given and the host
        /// has none of it. In that case the first loaded link that has such elements is used, and
        /// the host remains the final fallback. With a link name, only loaded links are searched:
        /// by instance name first, then by document title, as case-insensitive substrings.
        /// </summary>
        private static Document ResolveTargetDocument(UIApplication uiApp, JsonObject args, out string source, BuiltInCategory? requiredCategory = null)
        {
            var host = GetActiveDocument(uiApp);
            var linkName = ((string)args[StringTable.LinkKey()])?.Trim();
            if (string.IsNullOrEmpty(linkName))
            {
                source = StringTable.HostSourceLabel();
                if (!requiredCategory.HasValue || HasElementsOfCategory(host, requiredCategory.Value))
                {
                    return host;
                }
                // Links that are unloaded or throw when opened are skipped, not treated as errors.
                foreach (var link in new FilteredElementCollector(host).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
                {
                    Document linkDoc = null;
                    try
                    {
                        linkDoc = link.GetLinkDocument();
                    }
                    catch { }
                    if (linkDoc != null && HasElementsOfCategory(linkDoc, requiredCategory.Value))
                    {
                        source = linkDoc.Title;
                        return linkDoc;
                    }
                }
                return host;
            }

            // GetLinkDocument returns null for unloaded links, so those are filtered out before
            // matching.
            var links = new FilteredElementCollector(host)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .Where(l => l.GetLinkDocument() != null)
                .ToList();
            if (links.Count == 0)
            {
                throw new InvalidOperationException(StringTable.NoLoadedLinksMessage());
            }
            // Instance names are tried before titles. When several links match, the first one in
            // collector order wins.
            var document = (links.FirstOrDefault(l => l.Name.IndexOf(linkName, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? links.FirstOrDefault(l => l.GetLinkDocument().Title.IndexOf(linkName, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException(StringTable.LinkNotFoundPrefix() + linkName + StringTable.LinkNotFoundSuffix())).GetLinkDocument();
            source = document.Title;
            return document;
        }

        /// <summary>
        /// Any failure, such as a category the document rejects, counts as having no elements.
        /// </summary>
        private static bool HasElementsOfCategory(Document doc, BuiltInCategory category)
        {
            try
            {
                return new FilteredElementCollector(doc).OfCategory(category).WhereElementIsNotElementType().FirstElement() != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zero, null and non-numeric array items are dropped silently. An empty result throws only
        /// when the ids are required.
        /// </summary>
        private static List<ElementId> ReadElementIds(JsonObject args, bool required = true)
        {
            var ids = new List<ElementId>();
            if (args[StringTable.ElementIdsKey()] is JsonArray array)
            {
                foreach (var item in array)
                {
                    // The explicit cast reads a numeric JSON value. The null check avoids casting
                    // a JSON null.
                    long id = item == null ? 0L : ((long?)item).GetValueOrDefault();
                    if (id != 0L)
                    {
                        ids.Add(new ElementId(id));
                    }
                }
            }
            if (required && ids.Count == 0)
            {
                throw new ArgumentException(StringTable.NoElementIdsMessage());
            }
            return ids;
        }

        private static List<ElementId> GetSelectedIds(UIApplication uiApp)
        {
            return (uiApp.ActiveUIDocument ?? throw new InvalidOperationException(StringTable.NoActiveDocumentMessage())).Selection.GetElementIds().ToList();
        }

        /// <summary>
        /// When the selection flag is true, the current selection replaces any ids in the
        /// arguments. An empty selection is an error even if required is false.
        /// </summary>
        private static List<ElementId> ResolveElementIds(UIApplication uiApp, JsonObject args, bool required = true)
        {
            bool? useSelection = (bool?)args[StringTable.UseSelectionKey()];
            if (useSelection.GetValueOrDefault())
            {
                var selected = GetSelectedIds(uiApp);
                if (selected.Count == 0)
                {
                    throw new InvalidOperationException(StringTable.EmptySelectionMessage());
                }
                return selected;
            }
            return ReadElementIds(args, required);
        }

        /// <summary>
        /// Formatted value strings are preferred. The raw value is the fallback when no formatted
        /// string exists.
        /// </summary>
        private static string FormatParameter(Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.AsString() ?? StringTable.GetString113();
                case StorageType.Integer:
                    return parameter.AsValueString() ?? parameter.AsInteger().ToString();
                case StorageType.Double:
                    return parameter.AsValueString() ?? parameter.AsDouble().ToString(StringTable.NumberFormat());
                case StorageType.ElementId:
                    return parameter.AsValueString() ?? parameter.AsElementId().Value.ToString();
                default:
                    return StringTable.GetString113();
            }
        }

        /// <summary>
        /// Uses the element's LevelId first, then falls back to the reference level parameter for
        /// elements such as those hosted on a work plane. Both missing, or any exception, gives the
        /// empty label.
        /// </summary>
        private static string GetLevelName(Document doc, Element element)
        {
            try
            {
                var levelId = element.LevelId;
                if (levelId == ElementId.InvalidElementId)
                {
                    levelId = element.get_Parameter(ReferenceLevelParameter)?.AsElementId() ?? ElementId.InvalidElementId;
                }
                if (levelId != ElementId.InvalidElementId && doc.GetElement(levelId) is Level level)
                {
                    return level.Name;
                }
                return StringTable.GetString113();
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        private static bool SupportsSubcategories(Element element)
        {
            var category = element.Category;
            return category != null && category.CategoryType == CategoryType.Model && category.CanAddSubcategory;
        }

        /// <summary>
        /// Lists schedules that show the parameter as a field, and view filters whose rules test
        /// it. Any schedule or filter that throws while being inspected is left out, not reported.
        /// </summary>
        private static List<string> FindParameterUsages(Document doc, ElementId parameterId)
        {
            var usages = new List<string>();
            foreach (var schedule in new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>())
            {
                try
                {
                    var definition = schedule.Definition;
                    foreach (var fieldId in definition.GetFieldOrder())
                    {
                        if (definition.GetField(fieldId).ParameterId == parameterId)
                        {
                            usages.Add(StringTable.SchedulePrefix() + schedule.Name + StringTable.ClosingMark());
                            // One entry per schedule is enough, even if the parameter appears in
                            // several fields.
                            break;
                        }
                    }
                }
                catch { }
            }
            foreach (var filterElement in new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>())
            {
                try
                {
                    var ids = new HashSet<long>();
                    CollectRuleParameters(filterElement.GetElementFilter(), ids, 0);
                    if (ids.Contains(parameterId.Value))
                    {
                        usages.Add(StringTable.FilterPrefix() + filterElement.Name + StringTable.ClosingMark());
                    }
                }
                catch { }
            }
            return usages;
        }

        /// <summary>
        /// Walks nested logical filters and records the parameter id of every rule. Recursion stops
        /// beyond depth 6, so rules nested deeper are not seen. Rules whose parameter cannot be
        /// read are skipped.
        /// </summary>
        private static void CollectRuleParameters(ElementFilter filter, HashSet<long> ids, int depth = 0)
        {
            if (filter == null || depth > 6)
            {
                return;
            }
            if (filter is ElementParameterFilter parameterFilter)
            {
                foreach (var rule in parameterFilter.GetRules())
                {
                    try
                    {
                        ids.Add(rule.GetRuleParameter().Value);
                    }
                    catch { }
                }
            }
            else if (filter is ElementLogicalFilter logicalFilter)
            {
                foreach (var child in logicalFilter.GetFilters())
                {
                    CollectRuleParameters(child, ids, depth + 1);
                }
            }
        }

        /// <summary>
        /// Sheets and link instances are always protected. Other elements are protected when their
        /// trimmed, lower-cased category name equals one of the listed names.
        /// </summary>
        private static bool IsProtectedElement(Element element)
        {
            if (element is ViewSheet || element is RevitLinkInstance)
            {
                return true;
            }
            var name = element.Category?.Name?.Trim().ToLowerInvariant() ?? StringTable.GetString113();
            return name == StringTable.ExcludedCategoryName1()
                || name == StringTable.ExcludedCategoryName2()
                || name == StringTable.ExcludedCategoryName3()
                || name == StringTable.ExcludedCategoryName4()
                || name == StringTable.ExcludedCategoryName5();
        }

        /// <summary>
        /// Returns the first solid with non-negligible volume in document order. It is not the
        /// largest. Instance geometry is searched depth-first down to depth 4, and empty solids
        /// (volume at or below 1e-9) are skipped.
        /// </summary>
        private static Solid FindFirstSolid(GeometryElement geometry, int depth = 0)
        {
            if (depth > 4)
            {
                return null;
            }
            foreach (var obj in geometry)
            {
                if (obj is Solid solid)
                {
                    if (solid.Volume > 1e-09)
                    {
                        return solid;
                    }
                }
                else if (obj is GeometryInstance instance)
                {
                    var inner = instance.GetInstanceGeometry();
                    if (inner != null)
                    {
                        var found = FindFirstSolid(inner, depth + 1);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        private static JsonNode QueryElementsNearby(UIApplication uiApp, JsonObject args)
        {
            return QueryElementsInVolume(uiApp, args, null, null);
        }

        private static JsonNode QueryElementsInSpace(UIApplication uiApp, JsonObject args)
        {
            var source = ResolveSpatialSource(uiApp, args);
            var solid = GetSpatialSolid(source);
            if (solid == null)
            {
                throw new InvalidOperationException(StringTable.SpatialPrefix() + source.FullName + StringTable.NoGeometrySuffix());
            }
            return QueryElementsInVolume(uiApp, args, solid, source.FullName);
        }

        /// <summary>
        /// Maps a point to an integer grid cell of edge cellSize. Math.Floor keeps negative
        /// coordinates in the correct cell. Example: X = -0.2 with a size of 1 gives cell -1, not
        /// 0. cellSize must be non-zero.
        /// </summary>
        private static (long, long, long) GetCellKey(XYZ point, double cellSize)
        {
            return ((long)Math.Floor(point.X / cellSize), (long)Math.Floor(point.Y / cellSize), (long)Math.Floor(point.Z / cellSize));
        }

        private static string FormatCellKey(string first, string second, long x, long y, long z)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.CellKeyFormat(), first, second, x, y, z);
        }

        /// <summary>
        /// Point-based elements return their point, and curve-based ones return the midpoint of the
        /// curve parameter range. Other location types, or a failed evaluation, return null.
        /// </summary>
        private static XYZ GetLocationPoint(Element element)
        {
            var location = element.Location;
            if (location is LocationPoint locationPoint)
            {
                return locationPoint.Point;
            }
            if (location is LocationCurve locationCurve)
            {
                var curve = locationCurve.Curve;
                if (curve != null)
                {
                    try
                    {
                        double start = curve.GetEndParameter(0);
                        double end = curve.GetEndParameter(1);
                        return curve.Evaluate((start + end) / 2d, false);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects curve end points, or the location point, followed by the bounding box Min and
        /// Max. The order and count must stay stable so that GetLargestDisplacement can pair points
        /// by index.
        /// </summary>
        private static List<XYZ> GetReferencePoints(Element element)
        {
            var points = new List<XYZ>();
            try
            {
                var location = element.Location;
                if (location is LocationCurve locationCurve)
                {
                    if (locationCurve.Curve != null)
                    {
                        points.Add(locationCurve.Curve.GetEndPoint(0));
                        points.Add(locationCurve.Curve.GetEndPoint(1));
                    }
                }
                else if (location is LocationPoint locationPoint)
                {
                    points.Add(locationPoint.Point);
                }
            }
            catch { }
            try
            {
                var box = element.get_BoundingBox(null);
                if (box != null)
                {
                    points.Add(box.Min);
                    points.Add(box.Max);
                }
            }
            catch { }
            return points;
        }

        /// <summary>
        /// Compares point lists by index, so both lists must come from GetReferencePoints on the
        /// same element, in the same order.
        /// </summary>
        private static XYZ GetLargestDisplacement(List<XYZ> before, List<XYZ> after, double tolerance)
        {
            // An empty list on either side means there is nothing to compare, so the result is
            // null.
            if (before.Count == 0 || after.Count == 0)
            {
                return null;
            }
            // Lists of different lengths mean the set of reference points changed, for example
            // when a location or bounding box appeared or vanished. This returns XYZ.Zero, which
            // is distinct from null, to signal a change with no measurable vector.
            if (before.Count != after.Count)
            {
                return XYZ.Zero;
            }
            double largest = 0d;
            XYZ displacement = null;
            for (int index = 0; index < before.Count; index++)
            {
                var delta = after[index] - before[index];
                // Size uses the largest single-axis component (Chebyshev distance), not the
                // Euclidean length. Example: a delta of (0.3, -0.4, 0) has size 0.4.
                double size = Math.Max(Math.Abs(delta.X), Math.Max(Math.Abs(delta.Y), Math.Abs(delta.Z)));
                if (size > largest)
                {
                    largest = size;
                    displacement = delta;
                }
            }
            // Displacements at or below the tolerance count as no movement and return null.
            if (!(largest <= tolerance))
            {
                return displacement;
            }
            return null;
        }

        /// <summary>
        /// Sums the face areas of every solid with positive volume, including nested instances down
        /// to depth 4. Overlapping solids are counted twice, since nothing is unioned.
        /// </summary>
        private static double GetSurfaceArea(GeometryElement geometry, int depth = 0)
        {
            if (depth > 4)
            {
                return 0d;
            }
            double area = 0d;
            foreach (var obj in geometry)
            {
                if (obj is Solid solid)
                {
                    if (solid.Faces.Size <= 0 || !(solid.Volume > 0d))
                    {
                        continue;
                    }
                    foreach (Face face in solid.Faces)
                    {
                        area += face.Area;
                    }
                }
                else if (obj is GeometryInstance instance)
                {
                    var inner = instance.GetInstanceGeometry();
                    if (inner != null)
                    {
                        area += GetSurfaceArea(inner, depth + 1);
                    }
                }
            }
            return area;
        }

        /// <summary>
        /// Starts the transaction before changing failure options, because the options are read
        /// from and set on a running transaction. Warnings are deleted by FailureWarningSuppressor,
        /// while errors still go through normal failure handling. The caller owns the transaction
        /// and must commit or roll it back.
        /// </summary>
        private static Transaction StartQuietTransaction(Document doc, string name)
        {
            var transaction = new Transaction(doc, name);
            transaction.Start();
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new FailureWarningSuppressor());
            options.SetClearAfterRollback(true);
            transaction.SetFailureHandlingOptions(options);
            return transaction;
        }

        /// <summary>
        /// A category name takes precedence over element ids. The type filter is a case-insensitive
        /// substring of the family-and-type label from GetTypeName. A category with no matching
        /// elements throws, not returning an empty list.
        /// </summary>
        private static ICollection<ElementId> ResolveTargetIds(Document doc, JsonObject args)
        {
            var categoryName = ((string)args[StringTable.CategoryKey()])?.Trim();
            if (string.IsNullOrEmpty(categoryName))
            {
                return ReadElementIds(args, true);
            }
            var category = FindCategory(doc, categoryName) ?? throw new ArgumentException(StringTable.UnknownCategoryPrefix() + categoryName + StringTable.UnknownCategorySuffix());
            var typeFilter = ((string)args[StringTable.TypeFilterKey()])?.Trim();
            var ids = new List<ElementId>();
            foreach (var element in new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().WhereElementIsViewIndependent())
            {
                if (string.IsNullOrEmpty(typeFilter) || GetTypeName(doc, element).IndexOf(typeFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ids.Add(element.Id);
                }
            }
            if (ids.Count == 0)
            {
                throw new InvalidOperationException(StringTable.NoElementsPrefix() + category.Name + StringTable.NoElementsSuffix());
            }
            return ids;
        }

        /// <summary>
        /// Converts from internal units to the document's display unit for the parameter's data
        /// type. unitLabel is filled only when it arrives empty, so a caller-provided label is
        /// kept. On any failure the raw internal value is returned unchanged.
        /// </summary>
        private static double ConvertToDisplayUnits(Parameter parameter, double value, ref string unitLabel)
        {
            try
            {
                var dataType = parameter.Definition.GetDataType();
                var unitTypeId = parameter.Element.Document.GetUnits().GetFormatOptions(dataType).GetUnitTypeId();
                if (unitLabel.Length == 0)
                {
                    try
                    {
                        unitLabel = LabelUtils.GetLabelForUnit(unitTypeId);
                    }
                    catch
                    {
                        unitLabel = StringTable.GetString113();
                    }
                }
                return UnitUtils.ConvertFromInternalUnits(value, unitTypeId);
            }
            catch
            {
                return value;
            }
        }

        private static Document GetActiveDocument(UIApplication uiApp)
        {
            var doc = uiApp.ActiveUIDocument?.Document;
            if (doc == null)
            {
                throw new InvalidOperationException(StringTable.NoActiveDocumentMessage());
            }
            return doc;
        }

        /// <summary>
        /// Matching order: exact name, then the name with trailing 's' characters removed, then a
        /// prefix match. All are case-insensitive, and the first hit wins. TrimEnd removes every
        /// trailing 's', so a name ending in "ss" loses both.
        /// </summary>
        private static Category FindCategory(Document doc, string name)
        {
            var categories = doc.Settings.Categories.Cast<Category>().ToList();
            return categories.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? categories.FirstOrDefault(c => c.Name.Equals(name.TrimEnd('s'), StringComparison.OrdinalIgnoreCase))
                ?? categories.FirstOrDefault(c => c.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        }

        public static void ClearTypeNameCache()
        {
            TypeNameCache.Clear();
        }

        /// <summary>
        /// Caches labels by type id for the lifetime of the process. ClearTypeNameCache must be
        /// called when documents change, because ids from different documents share this one cache.
        /// Elements without a valid type (id at or below 0) are never cached.
        /// </summary>
        private static string GetTypeName(Document doc, Element element)
        {
            long typeId;
            try
            {
                typeId = element.GetTypeId().Value;
            }
            catch
            {
                typeId = -1L;
            }
            if (typeId > 0L && TypeNameCache.TryGetValue(typeId, out var cached))
            {
                return cached;
            }
            string name;
            if (doc.GetElement(element.GetTypeId()) is ElementType type)
            {
                // Types with no family name show only the type name. Otherwise the label is
                // family, separator, type.
                name = string.IsNullOrEmpty(type.FamilyName) ? type.Name : type.FamilyName + StringTable.TypeSeparator() + type.Name;
            }
            else
            {
                // Falls back to category and element name. A null category leaves just the
                // separator and name.
                name = element.Category?.Name + StringTable.TypeSeparator() + element.Name;
            }
            if (typeId > 0L)
            {
                TypeNameCache[typeId] = name;
            }
            return name;
        }

        /// <summary>
        /// Checks are substring matches in fixed order. Input containing both tokens resolves to
        /// the first one. Null or blank input gives the default scope, and anything unmatched
        /// throws.
        /// </summary>
        private static string ResolveScope(string asked)
        {
            var value = (asked ?? StringTable.GetString113()).Trim().ToLowerInvariant();
            if (value.Contains(StringTable.ScopeFirst()))
            {
                return StringTable.ScopeFirst();
            }
            if (value.Contains(StringTable.ScopeSecondAlias()))
            {
                return StringTable.ScopeSecond();
            }
            if (value.Length == 0 || value.Contains(StringTable.ScopeDefault()))
            {
                return StringTable.ScopeDefault();
            }
            throw new ArgumentException(StringTable.GetString136() + asked + StringTable.UnknownScopeSuffix());
        }

        /// <summary>
        /// Approximates an ellipse perimeter from its semi-axes a and b with a closed-form formula.
        /// Example: a circle with a = b = 1 gives h = 0 and a perimeter of 2π. A non-positive a + b
        /// returns 0, which avoids dividing by zero.
        /// </summary>
        private static double EllipsePerimeter(double a, double b)
        {
            if (a + b <= 0d)
            {
                return 0d;
            }
            double h = (a - b) * (a - b) / ((a + b) * (a + b));
            return Math.PI * (a + b) * (1d + 3d * h / (10d + Math.Sqrt(4d - 3d * h)));
        }

        /// <summary>
        /// Elements that are not MEP family instances, or that have no connector manager, return an
        /// empty list. Connectors that throw while being read are left out.
        /// </summary>
        private static List<ConnectorSize> GetConnectors(Element element)
        {
            var sizes = new List<ConnectorSize>();
            var manager = (element as FamilyInstance)?.MEPModel?.ConnectorManager;
            if (manager == null)
            {
                return sizes;
            }
            foreach (Connector connector in manager.Connectors)
            {
                try
                {
                    var size = new ConnectorSize
                    {
                        shape = connector.Shape,
                        origin = connector.Origin,
                        basisZ = connector.CoordinateSystem.BasisZ
                    };
                    // Round connectors expose only a radius, and other shapes only width and
                    // height. Reading the wrong pair can throw, which the catch below turns into
                    // skipping this connector.
                    if (connector.Shape == ConnectorProfileType.Round)
                    {
                        size.radius = connector.Radius;
                    }
                    else
                    {
                        size.width = connector.Width;
                        size.height = connector.Height;
                    }
                    sizes.Add(size);
                }
                catch { }
            }
            return sizes;
        }

        /// <summary>
        /// Picks the solid with the greatest surface area, not the greatest volume. It searches
        /// nested instance geometry down to depth 4, and skips solids with negligible volume or no
        /// faces.
        /// </summary>
        private static Solid FindLargestSolid(GeometryElement geometry, int depth = 0)
        {
            if (depth > 4)
            {
                return null;
            }
            Solid best = null;
            foreach (var obj in geometry)
            {
                if (obj is Solid solid)
                {
                    if (solid.Volume > 1e-09 && solid.Faces.Size > 0 && (best == null || solid.SurfaceArea > best.SurfaceArea))
                    {
                        best = solid;
                    }
                }
                else if (obj is GeometryInstance instance)
                {
                    var inner = instance.GetInstanceGeometry();
                    var candidate = inner == null ? null : FindLargestSolid(inner, depth + 1);
                    if (candidate != null && (best == null || candidate.SurfaceArea > best.SurfaceArea))
                    {
                        best = candidate;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Returns the surface area of the element's largest solid, leaving out faces that look
        /// like connector openings. Returns 0 when geometry cannot be read or no usable solid
        /// exists.
        /// </summary>
        private static double GetSurfaceAreaWithoutConnectors(Element element, Options options, List<ConnectorSize> connectors)
        {
            GeometryElement geometry;
            try
            {
                geometry = element.get_Geometry(options);
            }
            catch
            {
                return 0d;
            }
            var solid = geometry == null ? null : FindLargestSolid(geometry, 0);
            if (solid == null)
            {
                return 0d;
            }
            // Connector face areas are in internal square feet. Near-zero areas are dropped so
            // that the relative-difference division below never divides by zero.
            var connectorAreas = connectors.Select(c => c.Area).Where(a => a > 1e-09).ToList();
            double total = 0d;
            foreach (Face face in solid.Faces)
            {
                double faceArea = face.Area;
                // A face counts as a connector opening, and is excluded, when its area is within
                // 3% of any connector area. Example: a connector area of 0.5 excludes faces
                // between about 0.485 and 0.515. Unrelated faces of similar size are excluded as
                // well.
                if (!(faceArea < 1e-09) && !connectorAreas.Any(a => Math.Abs(faceArea - a) / a < 0.03))
                {
                    total += faceArea;
                }
            }
            return total;
        }

        private static bool IsLinkLoaded(LinkLoadResult result)
        {
            try
            {
                return result.LoadResult == LoadedLinkResult;
            }
            catch
            {
                return false;
            }
        }

        private static string GetLinkPath(Document doc, RevitLinkType linkType)
        {
            try
            {
                if (!linkType.IsExternalFileReference())
                {
                    return StringTable.GetString113();
                }
                return ModelPathUtils.ConvertModelPathToUserVisiblePath(linkType.GetExternalFileReference().GetPath());
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        /// <summary>
        /// The host group comes first when it has rooms. Linked groups keep the link's total
        /// transform so that room geometry can be mapped into host coordinates. Links that are
        /// unloaded, throw, or have no placed rooms are skipped. A null transform means it could
        /// not be read.
        /// </summary>
        private static List<RoomGroup> GetRoomGroups(Document doc)
        {
            var groups = new List<RoomGroup>();
            var hostRooms = GetRooms(doc);
            if (hostRooms.Count > 0)
            {
                groups.Add(new RoomGroup
                {
                    title = StringTable.HostModelTitle(),
                    document = doc,
                    transform = null,
                    rooms = hostRooms
                });
            }
            foreach (var link in new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
            {
                Document linkDoc = null;
                try
                {
                    linkDoc = link.GetLinkDocument();
                }
                catch { }
                if (linkDoc == null)
                {
                    continue;
                }
                var linkRooms = GetRooms(linkDoc);
                if (linkRooms.Count == 0)
                {
                    continue;
                }
                Transform transform = null;
                try
                {
                    transform = link.GetTotalTransform();
                }
                catch { }
                groups.Add(new RoomGroup
                {
                    title = link.Name ?? linkDoc.Title,
                    document = linkDoc,
                    transform = transform,
                    rooms = linkRooms
                });
            }
            return groups;
        }

        /// <summary>
        /// A named parameter is preferred when given and non-blank. Otherwise the built-in
        /// parameter's string is used. Null means neither produced text.
        /// </summary>
        private static string ReadRoomText(Element room, BuiltInParameter builtIn, string parameterName)
        {
            if (!string.IsNullOrWhiteSpace(parameterName))
            {
                try
                {
                    var parameter = room.LookupParameter(parameterName);
                    if (parameter != null && parameter.HasValue)
                    {
                        var text = parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            return text;
                        }
                    }
                }
                catch { }
            }
            try
            {
                var parameter = room.get_Parameter(builtIn);
                if (parameter != null && parameter.HasValue)
                {
                    var text = parameter.AsString();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        return text;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The curve midpoint is evaluated with normalized parameter 0.5. If there is no usable
        /// location, the centre of the model bounding box is used. Null means neither was
        /// available.
        /// </summary>
        private static XYZ GetElementCenter(Element element)
        {
            try
            {
                var location = element.Location;
                if (location is LocationPoint locationPoint)
                {
                    return locationPoint.Point;
                }
                if (location is LocationCurve locationCurve && locationCurve.Curve != null)
                {
                    return locationCurve.Curve.Evaluate(0.5, true);
                }
            }
            catch { }
            try
            {
                var box = element.get_BoundingBox(null);
                if (box != null)
                {
                    return new XYZ((box.Min.X + box.Max.X) / 2d, (box.Min.Y + box.Max.Y) / 2d, (box.Min.Z + box.Max.Z) / 2d);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Keeps model categories that allow bound parameters and have negative (built-in) ids,
        /// leaving out Rooms. Only categories with at least one placed instance are offered. Each
        /// category is checked once, on its first element, and results are sorted by name.
        /// </summary>
        private static List<Category> GetBindableCategories(Document doc)
        {
            var categories = new Dictionary<long, Category>();
            foreach (var element in new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                var category = element.Category;
                if (category == null || categories.ContainsKey(category.Id.Value))
                {
                    continue;
                }
                try
                {
                    if (category.CategoryType != CategoryType.Model)
                    {
                        continue;
                    }
                    if (!category.AllowsBoundParameters)
                    {
                        continue;
                    }
                    if (category.Id.Value >= 0L)
                    {
                        continue;
                    }
                    if (category.Id.Value == (long)BuiltInCategory.OST_Rooms)
                    {
                        continue;
                    }
                    categories[category.Id.Value] = category;
                }
                catch { }
            }
            return categories.Values.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static bool ComputesVolumes(Document doc)
        {
            try
            {
                return AreaVolumeSettings.GetAreaVolumeSettings(doc)?.ComputeVolumes ?? false;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsHiddenInView(RevitLinkInstance link, View view)
        {
            try
            {
                return link.IsHidden(view);
            }
            catch
            {
                return false;
            }
        }

        private static string GetWorksharingLabel(Document doc)
        {
            try
            {
                return doc.IsWorkshared ? StringTable.WorksharedLabel() : StringTable.GetString113();
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        private static (string, string) GetFamilyAndType(Document doc, Element element)
        {
            try
            {
                if (doc.GetElement(element.GetTypeId()) is ElementType type)
                {
                    return (type.FamilyName ?? StringTable.GetString113(), type.Name ?? StringTable.GetString113());
                }
            }
            catch { }
            return (StringTable.GetString113(), element.Name ?? StringTable.GetString113());
        }

        private static string GetLookupValue(Element element)
        {
            var value = element.LookupParameter(StringTable.PrimaryParameterName())?.AsValueString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            value = element.LookupParameter(StringTable.SecondaryParameterName())?.AsValueString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return StringTable.GetString113();
        }

        /// <summary>
        /// The two built-in code parameters are tried in order, then a named parameter as a
        /// formatted value, then as a raw string. Blank results fall through to the next source.
        /// </summary>
        private static string GetCodeText(Element element)
        {
            foreach (var builtIn in new[] { CodeParameter, CodeParameterAlt })
            {
                var text = element.get_Parameter(builtIn)?.AsValueString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }
            var value = element.LookupParameter(StringTable.CodeParameterName())?.AsValueString()
                ?? element.LookupParameter(StringTable.CodeParameterName())?.AsString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return StringTable.GetString113();
        }

        private static string GetDescriptionText(Element element)
        {
            var value = element.get_Parameter(DescriptionParameter)?.AsString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            value = element.LookupParameter(StringTable.DescriptionParameterName())?.AsString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return StringTable.GetString113();
        }

        /// <summary>
        /// Only family instances have a family class. Blank values or the "none" value map to the
        /// empty label.
        /// </summary>
        private static string GetFamilyClassText(Element element)
        {
            try
            {
                if (!(element is FamilyInstance instance))
                {
                    return StringTable.GetString113();
                }
                var family = instance.Symbol?.Family;
                var value = family?.get_Parameter(FamilyClassParameter)?.AsValueString();
                return string.IsNullOrWhiteSpace(value) || value == StringTable.NoneValue() ? StringTable.GetString113() : value;
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        /// <summary>
        /// Reads the area parameter by name and converts from square feet: 1 ft² = 0.09290304 m²,
        /// so 100 ft² gives about 9.29 m². A missing, non-double or empty parameter gives 0.
        /// </summary>
        private static double GetAreaSquareMeters(Element element)
        {
            var parameter = element.LookupParameter(StringTable.AreaParameterName());
            if (parameter == null || parameter.StorageType != StorageType.Double || !parameter.HasValue)
            {
                return 0d;
            }
            return parameter.AsDouble() * SquareFeetToSquareMeters;
        }

        /// <summary>
        /// Same as the area conversion but for volume: 1 ft³ = 0.0283168 m³, so 100 ft³ gives about
        /// 2.83 m³.
        /// </summary>
        private static double GetVolumeCubicMeters(Element element)
        {
            var parameter = element.LookupParameter(StringTable.VolumeParameterName());
            if (parameter == null || parameter.StorageType != StorageType.Double || !parameter.HasValue)
            {
                return 0d;
            }
            return parameter.AsDouble() * CubicFeetToCubicMeters;
        }

        private static string DescribeMatch(RoomMatchKind kind)
        {
            switch (kind)
            {
                case RoomMatchKind.Direct:
                    return StringTable.DirectMatchLabel();
                case RoomMatchKind.Expanded:
                    return StringTable.ExpandedMatchLabel();
                default:
                    return StringTable.NearestMatchLabel();
            }
        }

        private static ScheduleRow CreateScheduleRow(Document doc, Element element, Category category, string roomKey)
        {
            // The row stores the raw element id, plus labels resolved now through the shared
            // type-name cache.
            return new ScheduleRow
            {
                elementId = element.Id.Value,
                categoryName = category.Name,
                typeName = GetTypeName(doc, element),
                levelName = GetLevelName(doc, element),
                roomKey = roomKey
            };
        }

        /// <summary>
        /// Tries three passes in order: a direct containment test, then the same XY at the room's
        /// search height, then the nearest room by plan distance. The first pass that finds a room
        /// wins. When nothing matches, the room is null and the kind is Direct, so callers must
        /// check the room rather than the kind.
        /// </summary>
        private static (RoomInfo, RoomMatchKind, double) FindRoom(List<RoomInfo> rooms, XYZ point, bool expandHeight, double maxDistance)
        {
            foreach (var info in rooms)
            {
                try
                {
                    if (info.room.IsPointInRoom(point))
                    {
                        return (info, RoomMatchKind.Direct, 0d);
                    }
                }
                catch { }
            }
            // The expanded pass keeps X and Y but moves Z to each room's own search height. This
            // catches elements whose location point sits below the room volume, for example at
            // floor level or in the slab.
            if (expandHeight)
            {
                foreach (var info in rooms)
                {
                    try
                    {
                        if (info.room.IsPointInRoom(new XYZ(point.X, point.Y, info.searchHeight)))
                        {
                            return (info, RoomMatchKind.Expanded, 0d);
                        }
                    }
                    catch { }
                }
            }
            // A maxDistance of zero or less turns off the nearest-room fallback. The distance is
            // measured in plan only (see RoomInfo.DistanceTo), in internal feet.
            if (maxDistance > 0d)
            {
                RoomInfo nearest = null;
                double nearestDistance = double.MaxValue;
                foreach (var info in rooms)
                {
                    double distance = info.DistanceTo(point);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = info;
                    }
                }
                // Rooms without a bounding box report double.MaxValue. Such a room can never pass
                // this check, because maxDistance is finite.
                if (nearest != null && nearestDistance <= maxDistance)
                {
                    return (nearest, RoomMatchKind.Nearest, nearestDistance);
                }
            }
            return (null, RoomMatchKind.Direct, 0d);
        }

        /// <summary>
        /// Name and number come straight from the query. Any other key is looked up on the first
        /// room whose name and number both equal the query's, with null treated as empty. A missing
        /// room, missing parameter or error gives the empty label.
        /// </summary>
        private static string GetRoomValue(List<RoomInfo> rooms, RoomQuery query, string key)
        {
            if (key.Equals(StringTable.RoomNameKey(), StringComparison.OrdinalIgnoreCase))
            {
                return query.roomName;
            }
            if (key.Equals(StringTable.RoomNumberKey(), StringComparison.OrdinalIgnoreCase))
            {
                return query.roomNumber;
            }
            var info = rooms.FirstOrDefault(r => (r.roomName ?? StringTable.GetString113()) == query.roomName
                && (r.roomNumber ?? StringTable.GetString113()) == query.roomNumber);
            if (info == null)
            {
                return StringTable.GetString113();
            }
            try
            {
                var parameter = info.room.LookupParameter(key);
                if (parameter == null || !parameter.HasValue)
                {
                    return StringTable.GetString113();
                }
                switch (parameter.StorageType)
                {
                    case StorageType.String:
                        return parameter.AsString() ?? StringTable.GetString113();
                    case StorageType.Integer:
                        // Integers are written in invariant culture so the digits do not depend on
                        // the user's locale.
                        return parameter.AsInteger().ToString(CultureInfo.InvariantCulture);
                    case StorageType.Double:
                        return parameter.AsValueString() ?? StringTable.GetString113();
                    default:
                        return parameter.AsValueString() ?? StringTable.GetString113();
                }
            }
            catch
            {
                return StringTable.GetString113();
            }
        }

        /// <summary>
        /// Invalid file-name characters become underscores, then the result is trimmed. An
        /// all-whitespace name gives an empty string.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            var builder = new StringBuilder();
            foreach (char ch in name)
            {
                builder.Append(Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch);
            }
            return builder.ToString().Trim();
        }

        private static string EscapeMarkup(string s)
        {
            return (s ?? StringTable.GetString113())
                .Replace(StringTable.EscapeSource1(), StringTable.EscapeTarget1())
                .Replace(StringTable.EscapeSource2(), StringTable.EscapeTarget2())
                .Replace(StringTable.EscapeSource3(), StringTable.EscapeTarget3())
                .Replace(StringTable.ClosingMark(), StringTable.EscapeTarget4());
        }

        private static double MillimetersToFeet(double millimeters)
        {
            return millimeters / MillimetersPerFoot;
        }

        /// <summary>
        /// An existing non-template 3D view with the same name (case-insensitive) is reused.
        /// Otherwise one is created in its own transaction, so this must not be called while
        /// another transaction is open. A rejected name keeps the default one.
        /// </summary>
        private static View3D GetOrCreate3DView(Document doc, string name, out bool created)
        {
            var viewName = string.IsNullOrWhiteSpace(name) ? StringTable.GetString341() : name.Trim();
            var existing = new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(v => !v.IsTemplate && v.Name.Equals(viewName, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                created = false;
                return existing;
            }
            var viewType = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .FirstOrDefault(t => t.ViewFamily == ViewFamily.ThreeDimensional)
                ?? throw new InvalidOperationException(StringTable.No3DViewTypeMessage());
            using (var transaction = new Transaction(doc, StringTable.Create3DViewTransaction()))
            {
                transaction.Start();
                var view = View3D.CreateIsometric(doc, viewType.Id);
                try
                {
                    view.Name = viewName;
                }
                catch (ArgumentException) { }
                transaction.Commit();
                created = true;
                return view;
            }
        }

        /// <summary>
        /// Failures to switch views are ignored, for example while a modal context is active.
        /// </summary>
        private static void TryActivateView(UIDocument uiDoc, View view)
        {
            try
            {
                uiDoc.ActiveView = view;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The section box is switched on before it is set, inside its own transaction.
        /// </summary>
        private static void ApplySectionBox(Document doc, View3D view, BoundingBoxXYZ box)
        {
            using (var transaction = new Transaction(doc, StringTable.SectionBoxTransaction()))
            {
                transaction.Start();
                view.IsSectionBoxActive = true;
                view.SetSectionBox(box);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Builds an axis-aligned box around the points, grown by the margin on each axis. Example:
        /// points spanning X 0..10 with a margin of 1 give -1..11. No points throws.
        /// </summary>
        private static BoundingBoxXYZ BuildBoundingBox(IEnumerable<XYZ> points, double margin)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double minZ = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double maxZ = double.MinValue;
            int count = 0;
            foreach (var point in points)
            {
                count++;
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
                minZ = Math.Min(minZ, point.Z);
                maxZ = Math.Max(maxZ, point.Z);
            }
            if (count == 0)
            {
                throw new InvalidOperationException(StringTable.NoPointsMessage());
            }
            return new BoundingBoxXYZ
            {
                Min = new XYZ(minX - margin, minY - margin, minZ - margin),
                Max = new XYZ(maxX + margin, maxY + margin, maxZ + margin)
            };
        }

        /// <summary>
        /// Corners are in the box's own frame, mapped through the box transform, then optionally
        /// through the extra transform. Eight points are produced in a fixed order.
        /// </summary>
        private static IEnumerable<XYZ> GetCorners(BoundingBoxXYZ box, Transform through)
        {
            var boxTransform = box.Transform ?? Transform.Identity;
            foreach (int x in new[] { 0, 1 })
            {
                foreach (int y in new[] { 0, 1 })
                {
                    foreach (int z in new[] { 0, 1 })
                    {
                        var local = new XYZ(x == 0 ? box.Min.X : box.Max.X, y == 0 ? box.Min.Y : box.Max.Y, z == 0 ? box.Min.Z : box.Max.Z);
                        var point = boxTransform.OfPoint(local);
                        yield return through != null ? through.OfPoint(point) : point;
                    }
                }
            }
        }

        /// <summary>
        /// An exact match on number, name or "number separator name" is accepted, followed by
        /// substring matches on name or number. Any match returns true, so short searches can hit
        /// many rooms.
        /// </summary>
        private static bool RoomMatches(Element room, string search)
        {
            var number = room.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? StringTable.GetString113();
            var name = room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? StringTable.GetString113();
            return number.Equals(search, StringComparison.OrdinalIgnoreCase)
                || name.Equals(search, StringComparison.OrdinalIgnoreCase)
                || string.Concat(number, StringTable.GetString254(), name).Trim().Equals(search, StringComparison.OrdinalIgnoreCase)
                || name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || number.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The spatial solid is computed in the source document and then moved into host
        /// coordinates when the transform is not the identity. A missing or zero-volume result, or
        /// any calculator failure, gives null.
        /// </summary>
        private static Solid GetSpatialSolid(SpatialSolidSource source)
        {
            try
            {
                using (var results = new SpatialElementGeometryCalculator(source.Document).CalculateSpatialElementGeometry((SpatialElement)source.Element))
                {
                    var solid = results.GetGeometry();
                    if (solid == null || solid.Volume <= 0d)
                    {
                        return null;
                    }
                    return !source.Transform.IsIdentity ? SolidUtils.CreateTransformed(solid, source.Transform) : solid;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// All eight corners of the element box are transformed before taking min and max, so a
        /// rotated link still gives a box that encloses the element. The margin is added on every
        /// side.
        /// </summary>
        private static BoundingBoxXYZ GetSpatialBounds(SpatialSolidSource source, double margin)
        {
            var box = source.Element.get_BoundingBox(null)
                ?? throw new InvalidOperationException(string.Concat(StringTable.SpatialPrefix(), source.FullName, StringTable.NoBoundingBoxSuffix()));
            return BuildBoundingBox(GetCorners(box, source.Transform.IsIdentity ? null : source.Transform), margin);
        }

        /// <summary>
        /// The cheap bounding-box filter runs first, and the solid intersection only refines it. If
        /// the solid filter throws, the result falls back to every element inside the box.
        /// </summary>
        private static List<Element> CollectElementsInVolume(Document doc, Solid volume, BoundingBoxXYZ box, Category category)
        {
            var collector = new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent();
            if (category != null)
            {
                collector = collector.OfCategoryId(category.Id);
            }
            collector = collector.WherePasses(new BoundingBoxIntersectsFilter(new Outline(box.Min, box.Max)));
            if (volume != null)
            {
                try
                {
                    return collector.WherePasses(new ElementIntersectsSolidFilter(volume)).ToElements().ToList();
                }
                catch { }
            }
            return collector.ToElements().ToList();
        }

        /// <summary>
        /// Blank strings and invalid element ids count as having no value. Numeric storage counts
        /// as set whenever HasValue is true.
        /// </summary>
        internal static bool HasParameterValue(Element element, Definition definition)
        {
            try
            {
                var parameter = element.get_Parameter(definition);
                if (parameter == null || !parameter.HasValue)
                {
                    return false;
                }
                switch (parameter.StorageType)
                {
                    case StorageType.String:
                        return !string.IsNullOrWhiteSpace(parameter.AsString());
                    case StorageType.ElementId:
                        return parameter.AsElementId() != ElementId.InvalidElementId;
                    default:
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        internal static string HtmlEncodeText(string s)
        {
            return WebUtility.HtmlEncode(s ?? StringTable.GetString113());
        }

        /// <summary>
        /// Only names that contain the search text and change to a non-empty different value are
        /// recorded. Elements whose name cannot be read are skipped.
        /// </summary>
        private static void CollectRenameMatch(Element element, string source, string search, List<(Element, string, string, string)> matches)
        {
            string name;
            try
            {
                name = element.Name;
            }
            catch
            {
                return;
            }
            if (string.IsNullOrEmpty(name) || name.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }
            var renamed = ReplaceSearchText(name, search);
            if (renamed.Length == 0 || string.Equals(renamed, name, StringComparison.Ordinal))
            {
                return;
            }
            matches.Add((element, name, renamed, source));
        }

        /// <summary>
        /// Removes whitespace, hyphens, apostrophes and underscores, then lower-cases, so "Room-A
        /// 1" and "room_a1" compare equal.
        /// </summary>
        internal static string NormaliseKey(string value)
        {
            return new string(value.Where(ch => !char.IsWhiteSpace(ch) && ch != '-' && ch != '\'' && ch != '_').ToArray()).ToLowerInvariant();
        }

        /// <summary>
        /// Only model elements with a category, not specific to a view, and with a resolvable
        /// location point are added.
        /// </summary>
        private static void CollectLocatedElements(Document doc, string path, Category category, List<LocatedElement> results)
        {
            var collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            if (category != null)
            {
                collector = collector.OfCategoryId(category.Id);
            }
            foreach (var element in collector)
            {
                if (element.Category == null || element.ViewSpecific)
                {
                    continue;
                }
                var point = GetLocationPoint(element);
                if (point != null)
                {
                    results.Add(new LocatedElement(element, point, GetTypeName(doc, element), element.Category.Name, path));
                }
            }
        }

        /// <summary>
        /// Keeps at most the first 36 characters, which is the length of a hyphenated GUID string.
        /// </summary>
        internal static string TruncateGuid(string value)
        {
            if (value.Length < 36)
            {
                return value;
            }
            return value.Substring(0, 36);
        }

        /// <summary>
        /// Absolute cosine between the face normal and the connector axis. 1 means aligned, 0 means
        /// perpendicular. The fallback is returned if either vector cannot be used.
        /// </summary>
        private static double GetAlignment(ConnectorSize connector, XYZ normal, double fallback)
        {
            try
            {
                return Math.Abs(normal.DotProduct(connector.basisZ));
            }
            catch
            {
                return fallback;
            }
        }

        internal static string GetElementDescription(Element element)
        {
            var value = element.LookupParameter(StringTable.PrimaryParameterName())?.AsValueString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            return StringTable.GetString205();
        }

        internal static string GetParameterText(Element element, string parameterName)
        {
            if (parameterName.Length == 0)
            {
                return StringTable.GetString113();
            }
            if (parameterName == StringTable.CodeParameterName())
            {
                return element.LookupParameter(StringTable.CodeParameterName())?.AsValueString()
                    ?? element.LookupParameter(StringTable.CodeParameterName())?.AsString()
                    ?? StringTable.GetString113();
            }
            foreach (var builtIn in new[] { CodeParameter, CodeParameterAlt })
            {
                var text = element.get_Parameter(builtIn)?.AsValueString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }
            return StringTable.GetString113();
        }

        /// <summary>
        /// Only rooms with a positive area are returned, which leaves out unplaced, unenclosed and
        /// redundant rooms. Rooms whose area cannot be read are dropped as well.
        /// </summary>
        internal static List<Room> GetRooms(Document doc)
        {
            var rooms = new List<Room>();
            foreach (var room in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType().OfType<Room>())
            {
                try
                {
                    var area = room.get_Parameter(BuiltInParameter.ROOM_AREA);
                    if (area != null && area.AsDouble() > 0d)
                    {
                        rooms.Add(room);
                    }
                }
                catch { }
            }
            return rooms;
        }

        internal static bool LinkMatchesName(RevitLinkInstance link, string search)
        {
            if (link.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            try
            {
                var linkDoc = link.GetLinkDocument();
                return linkDoc != null && linkDoc.Title.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }

        internal static string GetLinkTitle(RevitLinkInstance link)
        {
            try
            {
                return link.GetLinkDocument()?.Title ?? link.Name;
            }
            catch
            {
                return link.Name;
            }
        }

        private static void AppendRow(StringBuilder builder, string label, string value, string colour = null)
        {
            builder.Append(StringTable.RowStart())
                .Append(colour != null ? StringTable.ColourPrefix() + colour + StringTable.ClosingMark() : StringTable.GetString113())
                .Append(StringTable.EscapeSource3())
                .Append(label)
                .Append(StringTable.RowMiddle())
                .Append(value)
                .Append(StringTable.RowEnd());
        }

        /// <summary>
        /// Unlike GetRooms, this keeps unplaced and zero-area rooms.
        /// </summary>
        internal static List<Element> GetAllRoomElements(Document doc)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType().ToElements().ToList();
        }

        private sealed record ToolDefinition(
            string Name,
            string Group,
            JsonObject Arguments,
            Func<UIApplication, JsonObject, JsonNode> Handler,
            bool IsHidden = false,
            bool IsEnabled = false);

        private sealed record LocatedElement(Element Element, XYZ Location, string Label, string Category, string Path);

        /// <summary>
        /// Deletes only warning-severity messages and returns Continue. Errors are left for the
        /// normal handling to resolve or roll back.
        /// </summary>
        private sealed class FailureWarningSuppressor : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor accessor)
            {
                foreach (var message in accessor.GetFailureMessages())
                {
                    if (message.GetSeverity() == FailureSeverity.Warning)
                    {
                        accessor.DeleteWarning(message);
                    }
                }
                return FailureProcessingResult.Continue;
            }
        }

        private sealed class ConnectorSize
        {
            public ConnectorProfileType shape;
            public double width;
            public double height;
            public double radius;
            public XYZ origin = XYZ.Zero;
            public XYZ basisZ = XYZ.BasisZ;

            /// <summary>
            /// Area of the connector opening in internal square feet. Oval uses the ellipse area
            /// with width and height halved. Any other shape yields 0, which
            /// GetSurfaceAreaWithoutConnectors then ignores.
            /// </summary>
            public double Area
            {
                get
                {
                    switch (shape)
                    {
                        case ConnectorProfileType.Rectangular:
                            return width * height;
                        case ConnectorProfileType.Round:
                            return Math.PI * radius * radius;
                        case ConnectorProfileType.Oval:
                            return Math.PI * (width / 2d) * (height / 2d);
                        default:
                            return 0d;
                    }
                }
            }

            /// <summary>
            /// Perimeter follows the same shapes as Area. Oval is delegated to EllipsePerimeter
            /// using the semi-axes.
            /// </summary>
            public double Perimeter
            {
                get
                {
                    switch (shape)
                    {
                        case ConnectorProfileType.Rectangular:
                            return 2d * (width + height);
                        case ConnectorProfileType.Round:
                            return 2d * Math.PI * radius;
                        case ConnectorProfileType.Oval:
                            return EllipsePerimeter(width / 2d, height / 2d);
                        default:
                            return 0d;
                    }
                }
            }

            /// <summary>
            /// True for oval as well as rectangular profiles, since both carry width and height,
            /// not a radius.
            /// </summary>
            public bool IsRectangular => shape == ConnectorProfileType.Rectangular || shape == ConnectorProfileType.Oval;
        }

        private sealed class RoomGroup
        {
            public string title = StringTable.GetString113();
            public Document document;
            public Transform transform;
            public List<Room> rooms = new List<Room>();
        }

        private enum RoomMatchKind
        {
            Direct = 0,
            Expanded = 1,
            Nearest = 2,
        }

        private sealed class RoomQuery
        {
            public long elementId;
            public string nameFilter = StringTable.GetString113();
            public string numberFilter = StringTable.GetString113();
            public string levelFilter = StringTable.GetString113();
            public RoomMatchKind matchKind;
            public double distance;
            public int matchCount = 1;
            public string roomName = StringTable.GetString113();
            public string roomNumber = StringTable.GetString113();
            public readonly List<(string, string, string)> warnings = new List<(string, string, string)>();
        }

        private sealed class ScheduleRow
        {
            public long elementId;
            public string categoryName = StringTable.GetString113();
            public string typeName = StringTable.GetString113();
            public string levelName = StringTable.GetString113();
            public string roomKey = StringTable.GetString113();
        }

        private sealed class ReportContext
        {
            public string projectName = StringTable.GetString113();
            public string outputPath = StringTable.GetString113();
            public int roomCount;
            public int warningCount;
            public DateTime generatedAt = DateTime.Now;
            public bool hasErrors;
            public readonly List<RoomQuery> queries = new List<RoomQuery>();
            public readonly List<ScheduleRow> rows = new List<ScheduleRow>();
            public readonly List<(string, string)> summaryPairs = new List<(string, string)>();
        }

        private sealed class RoomInfo
        {
            public readonly Room room;
            public readonly string roomName;
            public readonly string roomNumber;
            public readonly double searchHeight;
            private readonly BoundingBoxXYZ bounds;

            public RoomInfo(Room room, Document doc)
            {
                this.room = room;
                roomName = ReadRoomText(room, BuiltInParameter.ROOM_NAME, null);
                roomNumber = ReadRoomText(room, BuiltInParameter.ROOM_NUMBER, null);
                double levelElevation = 0d;
                try
                {
                    if (doc.GetElement(room.LevelId) is Level level)
                    {
                        levelElevation = level.Elevation;
                    }
                }
                catch { }
                double baseOffset = 0d;
                try
                {
                    baseOffset = room.get_Parameter(RoomBaseOffsetParameter)?.AsDouble() ?? 0d;
                }
                catch { }
                // Search height is level elevation plus base offset plus one internal unit, which
                // is one foot. Example: a level at 10.0 with an offset of 0.5 gives 11.5. A
                // missing level or offset counts as 0.
                searchHeight = levelElevation + baseOffset + 1d;
                try
                {
                    bounds = room.get_BoundingBox(null);
                }
                catch
                {
                    bounds = null;
                }
            }

            /// <summary>
            /// Plan distance from the point to the room's bounding box, ignoring Z. Zero means the
            /// point lies inside the box outline. Example: a box spanning X 0..10 and Y 0..5 with
            /// the point at (13, 9) gives dx 3, dy 4, distance 5.
            /// </summary>
            public double DistanceTo(XYZ point)
            {
                if (bounds == null)
                {
                    return double.MaxValue;
                }
                double dx = Math.Max(0d, Math.Max(bounds.Min.X - point.X, point.X - bounds.Max.X));
                double dy = Math.Max(0d, Math.Max(bounds.Min.Y - point.Y, point.Y - bounds.Max.Y));
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        /// <summary>
        /// Transform maps the source document into host coordinates. It is the identity for host
        /// elements, which callers test before transforming.
        /// </summary>
        private sealed record SpatialSolidSource(Element Element, Document Document, Transform Transform, string Label)
        {
            public string Number => Element.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? StringTable.GetString113();

            public string Name => Element.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? StringTable.GetString113();

            /// <summary>
            /// Number and name joined by the separator, then trimmed so a missing part does not
            /// leave stray spacing.
            /// </summary>
            public string FullName => (Number + StringTable.GetString254() + Name).Trim();
        }
    }
}
