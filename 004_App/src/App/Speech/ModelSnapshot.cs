/*
 * Wraps the open model or a loaded linked model with its title, primary flag and the link
 * instances that place it. Collect builds the model list, and NormalizeTitle turns raw titles into
 * the base names used both for display and for spotting models that share a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Strings;
using Autodesk.Revit.DB;

namespace App.Speech;

internal sealed partial class ModelSnapshot
{
    private readonly Document _document;
    private readonly string _title;
    private readonly bool _isPrimary;
    private readonly List<RevitLinkInstance> _linkInstances = new();
    /// <summary>
    /// Stays empty unless Collect finds an earlier model with the same base name and sets a running
    /// number in parentheses.
    /// </summary>
    private string _suffix = "";

    private ModelSnapshot(Document document, string title, bool isPrimary)
    {
        _document = document;
        _title = title;
        _isPrimary = isPrimary;
    }

    public Document Document => _document;

    public string Title => _title;

    public bool IsPrimary => _isPrimary;

    public List<RevitLinkInstance> LinkInstances => _linkInstances;

    public string ModeLabel => !IsPrimary ? StringTable.LinkedModeLabel() : StringTable.PrimaryModeLabel();

    public string DisplayName => BaseName + _suffix;

    public string BaseName => NormalizeTitle(_title);

    /// <summary>
    /// The open model first, then each loaded linked model once with the instances that place it.
    /// Models whose names normalize alike get a running number, so each display name is distinct.
    /// </summary>
    public static List<ModelSnapshot> Collect(Document document)
    {
        var models = new List<ModelSnapshot> { new ModelSnapshot(document, document.Title, true) };
        foreach (RevitLinkInstance instance in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)))
        {
            // Links that are not loaded return no document and are skipped.
            Document linked = instance.GetLinkDocument();
            if (linked == null) continue;
            // Several instances of the same linked file share one snapshot, matched by document,
            // so each instance is added to it.
            ModelSnapshot model = models.Find(m => m.Document == linked);
            if (model == null)
            {
                model = new ModelSnapshot(linked, linked.Title, false);
                // Counts earlier models, the open one included, with the same base name: one match
                // gives " (2)", two give " (3)".
                int same = models.Count(m => m.BaseName == model.BaseName);
                if (same > 0) model._suffix = " (" + (same + 1) + ")";
                models.Add(model);
            }
            model.LinkInstances.Add(instance);
        }
        return models;
    }

    public static string NormalizeTitle(string raw)
    {
        // A null title is treated as empty; pattern matches are removed before the text is cut at
        // the first separator and at the first colon.
        string title = Regex.Replace(raw ?? "", StringTable.TitleCleanupPattern(), "", RegexOptions.IgnoreCase);
        title = title.Split(new[] { StringTable.TitleSeparator() }, StringSplitOptions.None)[0]
            .Split(':', StringSplitOptions.None)[0]
            .Trim();
        title = Regex.Replace(title, StringTable.TitleSuffixPattern(), "", RegexOptions.IgnoreCase);
        title = Regex.Replace(title, StringTable.TitleTrailingPattern(), "", RegexOptions.IgnoreCase);
        // When cleanup leaves nothing, a fixed untitled label is returned instead.
        if (title.Length <= 0)
        {
            return StringTable.UntitledModel();
        }

        return title;
    }
}
