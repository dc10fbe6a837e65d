using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DuplicateScan;

namespace AlriLin.Revit.Connectors
{
    public partial class RescueCommand
    {
        /// <summary>
        /// The ribbon button's job: the picked ducts, pipes and fittings (the whole model's, when
        /// nothing is picked) are searched for open connectors that match one another in profile,
        /// size and position; the dialog sets the kinds, the distance and whether to reconnect; the
        /// pairs are reconnected in one transaction when asked; the report is saved where the save
        /// dialog says, and a summary is shown.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            List<ElementId> picked = Pick(uidoc);
            if (picked.Count > 0 && ConnectorGeometry.CountOpenConnectors(doc, picked) == 0)
            {
                TaskDialog.Show(ConnectorRescueFilter.ConnectorRescueTitle, "None of the picked elements has an open connector.");
                return Result.Cancelled;
            }

            var choice = ConnectorRescueFilter.Show(new RescueReport.RescueOptions { ElementIds = picked.Count > 0 ? picked : null });
            if (choice == null) return Result.Cancelled;

            RescueReport.RescueOptions options = choice.Value.Options;
            var open = new List<HostTypes.ConnectorElement>();
            foreach (ElementId id in ConnectorGeometry.GetScope(doc, options))
                ConnectorGeometry.CollectConnectors(doc.GetElement(id), open);
            var pairs = ConnectorGeometry.FindPairs(open, choice.Value.Distance / ConnectorGeometry.FeetToMillimeters);
            int reconnected = choice.Value.Reconnect && pairs.Count > 0 ? ConnectorGeometry.Reconnect(doc, pairs) : 0;

            string path = SavePath(null, Safe(options.Prefix + doc.Title + options.Suffix) + ".html", "HTML report (*.html)|*.html");
            if (path != null) File.WriteAllText(path, RescueReport.Build(doc.Title, options, open, pairs, LogoBase64()));

            TaskDialog.Show(ConnectorRescueFilter.ConnectorRescueTitle,
                $"{open.Count} open connectors, {pairs.Count} matching pairs: {reconnected} reconnected." +
                (path != null ? $"\nReport: {path}" : ""));
            return Result.Succeeded;
        }
    }
}
