/*
 * Reads a Revit document into a new ExportSink. Export runs three steps in a fixed order: project
 * information rows, open end connectors on the MEP run categories, then user worksets. Worksets
 * are read only when the document is workshared. Each step wraps Revit calls in try/catch, so a
 * failing property, element or connector gives a fallback string or a skipped row and the export
 * does not stop. Connector positions are converted from Revit's internal feet to millimetres. The
 * class also holds helpers for connector neighbours, element locations and grid cells, a settings
 * holder, an element key record and a union-find grouping type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Strings;
using Autodesk.Revit.DB;
using Embedded;

namespace App.Speech;

/// <summary>
/// Offline model export: project information, open connectors, worksets and element keys read from the document.
/// </summary>
internal static class ElementExporter
{
    /// <summary>
    /// Revit's internal length unit is the foot, and 1 ft is 304.8 mm, so an origin X of 10 ft is
    /// exported as 3048 mm.
    /// </summary>
    private const double FtToMm = 304.8;

    private static readonly BuiltInCategory[] scanCategories;
    private static readonly BuiltInCategory[] connectorCategories;

    /// <summary>Open ends are looked for on the MEP runs: ducts, pipes, their flexible kinds, cable trays and conduits.</summary>
    static ElementExporter()
    {
        // AddOpenConnectors walks this array in order, so this order decides the order of
        // connector records in the sink.
        connectorCategories =
        [
            BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_FlexDuctCurves, BuiltInCategory.OST_PipeCurves,
            BuiltInCategory.OST_FlexPipeCurves, BuiltInCategory.OST_CableTray, BuiltInCategory.OST_Conduit,
        ];
    }

    /// <summary>
    /// Reads the document's project information (with the user running the export), its open
    /// connectors and its user worksets into a new sink.
    /// </summary>
    public static ExportSink Export(Document doc, string user, string userDetail)
    {
        // Each step appends to its own list on the sink, so the sink starts empty and every record
        // comes from this one call.
        var sink = new ExportSink();
        AddProjectInfoChecks(doc, sink, user, userDetail);
        AddOpenConnectors(doc, sink);
        AddWorksets(doc, sink);
        return sink;
    }

    // ------------------------------------------------------------------
    // Project Information: one row per field, plus user, document path,
    // file size and worksharing state.
    // ------------------------------------------------------------------

    private static void AddProjectInfoChecks(Document doc, ExportSink sink, string user, string userDetail)
    {
        ProjectInfo info = doc.ProjectInformation;

        // Rows are appended in call order, so the order of the AddRow calls below is the row
        // order. A null, empty or whitespace value becomes the not-set text, and any other value
        // is trimmed.
        void AddRow(string name, string value)
        {
            List<ProjectInfoRecord> rows = sink.GetProjectInfo();
            ProjectInfoRecord row = new ProjectInfoRecord();
            row.SetLabel(name);
            row.SetValue(string.IsNullOrWhiteSpace(value) ? StringTable.BimAuditValueNotSet() : value.Trim());
            rows.Add(row);
        }

        // Safe turns a getter that throws or returns null into the GetString113 fallback, so one
        // broken field does not lose the other rows.
        AddRow(StringTable.BimAuditInfoProjectName(), Safe(() => info.Name));
        AddRow(StringTable.BimAuditInfoProjectNumber(), Safe(() => info.Number));
        AddRow(StringTable.BimAuditInfoClientName(), Safe(() => info.ClientName));
        AddRow(StringTable.BimAuditInfoAddress(), Safe(() => info.Address));
        AddRow(StringTable.BimAuditInfoAuthor(), Safe(() => info.Author));
        AddRow(StringTable.BimAuditInfoStatus(), Safe(() => info.Status));
        AddRow(StringTable.BimAuditInfoIssueDate(), Safe(() => info.IssueDate));
        // With a detail, the user cell is user + open text + detail + close text. With an empty
        // detail it is the user alone.
        AddRow(StringTable.BimAuditInfoUser(), userDetail.Length > 0
            ? user + StringTable.BimAuditDetailOpen() + userDetail + StringTable.BimAuditDetailClose()
            : user);

        // An empty PathName means the document has never been saved.
        AddRow(StringTable.BimAuditInfoDocTitle(), doc.PathName.Length > 0 ? doc.PathName : StringTable.BimAuditInfoUnsaved());
        // There are three outcomes. A saved file that exists gets its size in MB, so 5,242,880
        // bytes / 1,048,576 is 5.0 before formatting. A saved path with no file gives
        // not-applicable. An unsaved document keeps not-set, and an IO exception also leaves the
        // value set before it.
        string size = StringTable.BimAuditValueNotSet();
        try
        {
            if (doc.PathName.Length > 0 && File.Exists(doc.PathName))
                size = (new FileInfo(doc.PathName).Length / (1024.0 * 1024.0)).ToString(StringTable.BimAuditSizeFormat()) + StringTable.BimAuditSizeUnit();
            else if (doc.PathName.Length > 0)
                size = StringTable.BimAuditNotApplicable();
        }
        catch { }
        AddRow(StringTable.BimAuditInfoDocSize(), size);
        AddRow(StringTable.BimAuditInfoWorkshared(), doc.IsWorkshared ? StringTable.BimAuditYes() : StringTable.BimAuditNo());
    }

    private static string Safe(Func<string?> f)
    {
        try { return f() ?? StringTable.GetString113(); }
        catch { return StringTable.GetString113(); }
    }

    /// <summary>Grid cell that contains the point, for a cell edge of the given size.</summary>
    private static (long, long, long) GetCell(XYZ point, double cellSize)
    {
        // Floor, not truncation, keeps negative coordinates in the lower cell. With cellSize 1, X
        // = -0.5 gives -1 and not 0.
        return ((long)Math.Floor(point.X / cellSize), (long)Math.Floor(point.Y / cellSize), (long)Math.Floor(point.Z / cellSize));
    }

    /// <summary>Ids of the elements joined to this one through its connectors.</summary>
    private static IEnumerable<long> GetConnectedElementIds(Element element)
    {
        // The ids are yielded lazily. Only MEP curves and family instances with an MEP model have
        // a manager, and any other element yields nothing. The same id can be yielded more than
        // once when several connectors reach the same element.
        ConnectorManager? manager = null;
        try
        {
            manager = element switch
            {
                MEPCurve curve => curve.ConnectorManager,
                FamilyInstance fi => fi.MEPModel?.ConnectorManager,
                _ => null
            };
        }
        catch { }
        if (manager == null)
            yield break;

        foreach (Connector connector in manager.Connectors)
        {
            ConnectorSet refs;
            try { refs = connector.AllRefs; }
            catch { continue; }

            foreach (Connector other in refs)
            {
                long id;
                // A missing owner maps to -1, so the check below drops it together with references
                // back to this element.
                try { id = other.Owner?.Id.Value ?? -1L; }
                catch { continue; }

                if (id < 0 || id == element.Id.Value)
                    continue;
                yield return id;
            }
        }
    }

    private static string GetSystemName(Element element)
    {
        try
        {
            // A blank or missing system name, or a failing parameter read, falls through to the
            // GetString113 fallback.
            string? name = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString();
            if (!string.IsNullOrWhiteSpace(name))
                return name.Trim();
        }
        catch { }
        return StringTable.GetString113();
    }

    /// <summary>
    /// The location is tried in this order: a point location, then the curve midpoint, then the
    /// bounding box centre. All are in model feet, and the result is null when none can be read.
    /// </summary>
    private static XYZ? GetElementLocation(Element e)
    {
        try
        {
            if (e.Location is LocationPoint lp) return lp.Point;
            // With normalized true, 0.5 is halfway along the curve's parameter range.
            if (e.Location is LocationCurve lc && lc.Curve != null) return lc.Curve.Evaluate(0.5, normalized: true);
            BoundingBoxXYZ? bb = e.get_BoundingBox(null);
            // A box from (0,0,0) to (2,4,6) gives the centre (1,2,3).
            if (bb != null) return (bb.Min + bb.Max) * 0.5;
        }
        catch { }
        return null;
    }

    /// <summary>Open end connectors that are not connected, with position in millimetres.</summary>
    private static void AddOpenConnectors(Document doc, ExportSink sink)
    {
        foreach (BuiltInCategory bic in connectorCategories)
        {
            // The category name is resolved once per category and shared by every record in it.
            string categoryName = StringTable.GetString113();
            try
            {
                categoryName = Category.GetCategory(doc, bic)?.Name ?? StringTable.GetString113();
            }
            catch { }

            // Only instances are collected, because element types have no placed connectors.
            foreach (Element element in new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsNotElementType())
            {
                ConnectorManager? manager = null;
                try
                {
                    manager = element switch
                    {
                        MEPCurve curve => curve.ConnectorManager,
                        FamilyInstance fi => fi.MEPModel?.ConnectorManager,
                        _ => null
                    };
                }
                catch { }
                if (manager == null)
                    continue;

                // The level is looked up once per element, before its connectors are walked.
                string levelName = GetLevelName(doc, element);
                foreach (Connector connector in manager.Connectors)
                {
                    try
                    {
                        // Only End connectors that are not connected count as open. The try is per
                        // connector, so one failing connector does not drop the others.
                        if (connector.ConnectorType != ConnectorType.End || connector.IsConnected)
                            continue;

                        XYZ origin = connector.Origin;
                        List<ConnectorRecord> records = sink.GetConnectors();
                        ConnectorRecord record = new ConnectorRecord();
                        record.SetCategoryName(categoryName);
                        record.SetElementId(element.Id.Value);
                        record.SetLevelName(levelName);
                        record.SetX(origin.X * FtToMm);
                        record.SetY(origin.Y * FtToMm);
                        record.SetZ(origin.Z * FtToMm);
                        records.Add(record);
                    }
                    catch { }
                }
            }
        }
    }

    private static string GetLevelName(Document doc, Element element)
    {
        try
        {
            // The element's own LevelId is tried first, then the start-level parameter. If neither
            // gives a Level, the fallback string is returned.
            if (element.LevelId != ElementId.InvalidElementId && doc.GetElement(element.LevelId) is Level level)
                return level.Name;

            Parameter? startLevel = element.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
            if (startLevel != null && startLevel.HasValue && doc.GetElement(startLevel.AsElementId()) is Level referenceLevel)
                return referenceLevel.Name;
        }
        catch { }
        return StringTable.GetString113();
    }

    /// <summary>User worksets by name, with open state, owner and element count.</summary>
    private static void AddWorksets(Document doc, ExportSink sink)
    {
        // A non-workshared document adds no workset rows.
        if (!doc.IsWorkshared)
            return;

        // A single outer try means a failure partway through keeps the workset rows already added
        // and drops the rest.
        try
        {
            // Counts are keyed by the workset's integer id over every non-type element. Elements
            // in non-user worksets are counted too, but only user worksets are read back below.
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                try
                {
                    int worksetId = element.WorksetId.IntegerValue;
                    counts[worksetId] = counts.TryGetValue(worksetId, out int count) ? count + 1 : 1;
                }
                catch { }
            }

            // Names are sorted ignoring case, so "arch", "Mech" and "zone" come out in that order.
            foreach (Workset workset in new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets()
                         .OrderBy(w => w.Name, StringComparer.OrdinalIgnoreCase))
            {
                List<WorksetRecord> records = sink.GetWorksets();
                WorksetRecord record = new WorksetRecord();
                record.SetName(workset.Name);
                record.SetIsOpen(workset.IsOpen);
                record.SetOwner(workset.Owner ?? StringTable.GetString113());
                // A workset with no counted elements reports 0.
                record.SetElementCount(counts.TryGetValue(workset.Id.IntegerValue, out int elementCount) ? elementCount : 0);
                records.Add(record);
            }
        }
        catch { }
    }

    /// <summary>
    /// A plain holder with defaults: tolerance 1000, connectors and parameters on, worksets off,
    /// depth 5. The setters accept any value without checks.
    /// </summary>
    public sealed class ExportSettings
    {
        private double tolerance = 1000d;
        private bool includeConnectors = true;
        private bool includeParameters = true;
        private bool includeWorksets;
        private int maxDepth = 5;

        public double GetTolerance() => tolerance;

        public void SetTolerance(double value) => tolerance = value;

        public bool GetIncludeConnectors() => includeConnectors;

        public void SetIncludeConnectors(bool value) => includeConnectors = value;

        public bool GetIncludeParameters() => includeParameters;

        public void SetIncludeParameters(bool value) => includeParameters = value;

        public bool GetIncludeWorksets() => includeWorksets;

        public void SetIncludeWorksets(bool value) => includeWorksets = value;

        public int GetMaxDepth() => maxDepth;

        public void SetMaxDepth(int value) => maxDepth = value;
    }

    private sealed record ElementKey(Element Element, long ElementId, string CategoryName, string LevelName, XYZ Centre, string Comments);

    /// <summary>
    /// A union-find over element ids. Each id is registered on its first Find, and Find compresses
    /// paths. For example, Union(1,2) then Union(2,3) makes 1 the root of both, and GetGroups
    /// returns {1: [1,2,3]}.
    /// </summary>
    private sealed class DisjointSet
    {
        private readonly Dictionary<long, long> parents = new Dictionary<long, long>();

        public long Find(long id)
        {
            // An id not seen before becomes its own root and is stored, so Find also adds members.
            if (!parents.TryGetValue(id, out long parent))
                return parents[id] = id;
            if (parent == id)
                return id;
            // Each id on the path is pointed straight at the root, so later lookups take one step.
            return parents[id] = Find(parent);
        }

        public void Union(long a, long b)
        {
            long rootA = Find(a);
            long rootB = Find(b);
            // rootB is placed under rootA with no rank, so the first argument's root survives.
            if (rootA != rootB)
                parents[rootB] = rootA;
        }

        public Dictionary<long, List<long>> GetGroups()
        {
            Dictionary<long, List<long>> groups = new Dictionary<long, List<long>>();
            // The keys are copied first so Find can rewrite parent entries during the loop.
            foreach (long id in parents.Keys.ToList())
            {
                long root = Find(id);
                if (!groups.TryGetValue(root, out List<long>? members))
                {
                    members = new List<long>();
                    groups[root] = members;
                }
                // Members are listed in the dictionary's key order.
                members.Add(id);
            }
            return groups;
        }
    }
}
