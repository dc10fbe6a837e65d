using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using App.Reporting;
using App.Speech;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Embedded;

namespace AlriLin.Revit.ModelHealth;

[Transaction(TransactionMode.Manual)]
public partial class ModelHealthCommand : IExternalCommand
{
    public const string ToolId = "model-health";

    /// <summary>
    /// Opens the health check form on the open model and its linked models. Each Run checks the
    /// ticked models, scores them, saves the report in the form's folder and shows the scores in the
    /// form. Once closed, the last run's scores come back as the message and the open model's
    /// flagged elements as the element set; with no run the command counts as cancelled. Nothing in
    /// the model changes.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Document doc = commandData.Application.ActiveUIDocument.Document;
        List<ModelSnapshot> models = ModelSnapshot.Collect(doc);
        SharedCoordinateHelper.DetectDominant(models.Select(m => m.Document));
        List<HealthPage> pages = null;
        List<ModelSnapshot> checkedModels = null;
        string summary = null;
        using (var form = new HealthCheckForm(models, (settings, chosen) =>
        {
            var run = chosen.Select(model => ModelChecks.Run(model, models, settings)).ToList();
            Directory.CreateDirectory(settings.FolderPath);
            string path = Path.Combine(settings.FolderPath, SettingsStorage.NormalizeName(chosen[0].BaseName) + "_health_"
                + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".html");
            File.WriteAllText(path, ReportAssets.BuildHealthReport(run, LogoBase64(), DateTime.Now));
            (pages, checkedModels) = (run, chosen);
            summary = string.Join("; ", run.Select(page => page.Model.GetTotal() == 0
                ? page.Model.GetTitle() + ": nothing to check"
                : page.Model.GetTitle() + ": " + page.Model.GetScore().ToString("0", CultureInfo.InvariantCulture) + "% over "
                    + page.Model.GetTotal() + " checks, " + page.Checks.Count(c => c.GetStatus() == ReportAssets.Fail) + " failed, "
                    + page.Checks.Count(c => c.GetStatus() == ReportAssets.Warn) + " warnings")) + ". Report saved: " + path;
            return summary;
        }))
        {
            form.ShowDialog();
        }
        if (pages == null) return Result.Cancelled;

        message = summary;
        int open = checkedModels.FindIndex(m => m.IsPrimary);
        if (open >= 0)
            foreach (var finding in pages[open].Findings.Values.SelectMany(list => list).Where(f => f.Id > 0))
                if (doc.GetElement(new ElementId(finding.Id)) is Element element) elements.Insert(element);
        return Result.Succeeded;
    }

    /// <summary>
    /// Returns the embedded logo as Base64, or an empty string when the resource is absent or
    /// reading it throws, so callers never receive null.
    /// </summary>
    private static string LogoBase64()
    {
        try
        {
            using var stream = typeof(ModelHealthCommand).Assembly.GetManifestResourceStream("AlriLin.Revit.Resources.logo.png");
            // GetManifestResourceStream yields null when no resource matches this exact name.
            if (stream == null) return "";
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch
        {
            return "";
        }
    }
}
