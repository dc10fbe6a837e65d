using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using HostTypes;

namespace DuplicateScan
{
    internal static partial class ConnectorGeometry
    {
        /// <summary>
        /// Adds the element's open connectors: the end connectors that are connected to nothing.
        /// An element without connectors adds none, and a connector that cannot be read is skipped.
        /// </summary>
        internal static void CollectConnectors(Element element, List<ConnectorElement> connectors)
        {
            ConnectorManager manager = GetConnectorManager(element);
            if (manager == null) return;
            foreach (Connector connector in manager.Connectors)
            {
                try
                {
                    if (connector.ConnectorType != ConnectorType.End || connector.IsConnected) continue;
                    var profile = GetProfile(connector);
                    connectors.Add(new ConnectorElement
                    {
                        ElementId = element.Id.Value,
                        ConnectorId = connector.Id,
                        CategoryName = GetCategoryName(element.Document, element.Id.Value),
                        TypeName = GetTypeName(element.Document, element.Id.Value),
                        Shape = profile.Shape,
                        WidthOrRadius = profile.WidthOrRadius,
                        Height = profile.Height,
                        Origin = connector.Origin,
                    });
                }
                catch { }
            }
        }

        /// <summary>
        /// The elements the rescue looks at: the picked ones, or every element of the MEP categories
        /// when none were picked. Of these, pipes, ducts, conduits and cable trays count where the
        /// options ask for their kind; the other elements (fittings and the like) where they were
        /// picked or fittings are asked for.
        /// </summary>
        internal static List<ElementId> GetScope(Document doc, RescueReport.RescueOptions options)
        {
            IEnumerable<Element> elements = options.ElementIds != null
                ? options.ElementIds.Select(doc.GetElement).Where(e => e != null)
                : MepCategories.SelectMany(c => new FilteredElementCollector(doc).OfCategory(c).WhereElementIsNotElementType());
            return elements.Where(e => InScope(options, (BuiltInCategory)(e.Category?.Id.Value ?? 0L))).Select(e => e.Id).ToList();
        }

        private static bool InScope(RescueReport.RescueOptions options, BuiltInCategory category)
        {
            switch (category)
            {
                case BuiltInCategory.OST_PipeCurves:
                case BuiltInCategory.OST_FlexPipeCurves:
                    return options.ReportPipes;
                case BuiltInCategory.OST_DuctCurves:
                case BuiltInCategory.OST_FlexDuctCurves:
                    return options.ReportDucts;
                case BuiltInCategory.OST_Conduit:
                    return options.ReportConduits;
                case BuiltInCategory.OST_CableTray:
                    return options.ReportTrays;
                default:
                    return options.ElementIds != null || options.ReportFittings;
            }
        }

        /// <summary>
        /// Pairs open connectors of different elements that have the same profile, sizes within
        /// Tolerance (feet) of each other, and centres no more than <paramref name="distance"/> feet
        /// apart. The closest pairs are taken first, and each connector joins one pair at most.
        /// Connectors of unknown profile are never paired.
        /// </summary>
        internal static List<(ConnectorElement A, ConnectorElement B, double Gap)> FindPairs(IList<ConnectorElement> open, double distance)
        {
            var candidates = new List<(ConnectorElement A, ConnectorElement B, double Gap)>();
            for (int i = 0; i < open.Count; i++)
            {
                for (int j = i + 1; j < open.Count; j++)
                {
                    ConnectorElement a = open[i], b = open[j];
                    if (a.ElementId == b.ElementId || a.Shape == ProfileShape.Unknown || a.Shape != b.Shape) continue;
                    if (Math.Abs(a.WidthOrRadius - b.WidthOrRadius) > Tolerance || Math.Abs(a.Height - b.Height) > Tolerance) continue;
                    double gap = a.Origin.DistanceTo(b.Origin);
                    if (gap <= distance) candidates.Add((a, b, gap));
                }
            }

            var pairs = new List<(ConnectorElement A, ConnectorElement B, double Gap)>();
            var taken = new HashSet<ConnectorElement>();
            foreach (var candidate in candidates.OrderBy(c => c.Gap))
            {
                if (taken.Contains(candidate.A) || taken.Contains(candidate.B)) continue;
                taken.Add(candidate.A);
                taken.Add(candidate.B);
                pairs.Add(candidate);
            }
            return pairs;
        }

        /// <summary>
        /// Connects each pair's connectors in one transaction and marks both ends connected; a pair
        /// whose connector is no longer found is left open. Returns how many pairs were connected.
        /// </summary>
        internal static int Reconnect(Document doc, IList<(ConnectorElement A, ConnectorElement B, double Gap)> pairs)
        {
            using (var transaction = new Transaction(doc, ConnectorRescueFilter.ConnectorRescueTitle))
            {
                transaction.Start();
                foreach (var pair in pairs)
                {
                    Connector a = FindConnector(doc, pair.A.ElementId, pair.A.ConnectorId);
                    Connector b = FindConnector(doc, pair.B.ElementId, pair.B.ConnectorId);
                    if (a == null || b == null) continue;
                    a.ConnectTo(b);
                    pair.A.Connected = pair.B.Connected = true;
                }
                transaction.Commit();
            }
            return pairs.Count(p => p.A.Connected);
        }
    }
}
