using System;
using System.Collections.Generic;
using System.Linq;
using App.Speech;
using Autodesk.Revit.DB;

namespace DuplicateScan;

internal static partial class FamilyCatalog
{
    /// <summary>
    /// Tallies the nested family instances of the model (and of its loaded links when the settings
    /// ask) in the ticked categories: one tally per document and nested family, with the host
    /// families it sits in. Sorted by document (the model first), then family name.
    /// </summary>
    public static List<(string Source, string Family, string Category, HostTypes.NameTally Tally)> TallyNested(Document document, ExportSettings settings)
    {
        var tallies = new Dictionary<string, (string Source, string Family, string Category, HostTypes.NameTally Tally)>(StringComparer.OrdinalIgnoreCase);
        var order = new List<string>();
        HashSet<string> categories = Categories(settings);
        foreach (Document source in Sources(document, settings))
        {
            order.Add(source.Title);
            TallyNestedInstances(source, source.Title, categories, (key, family, category, sourceTitle) =>
            {
                if (!tallies.TryGetValue(key, out var entry))
                {
                    tallies[key] = entry = (sourceTitle, family, category, new HostTypes.NameTally());
                }
                return entry.Tally;
            });
        }
        return tallies.Values.OrderBy(t => order.IndexOf(t.Source)).ThenBy(t => t.Family, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Lists the families in use (annotation and detail families only when the settings include
    /// them) in the ticked categories, with their category and instance count, per document.
    /// </summary>
    public static List<(string Source, string Family, string Category, int Instances)> ListFamilies(Document document, ExportSettings settings)
    {
        var rows = new List<(string Source, string Family, string Category, int Instances)>();
        HashSet<string> categories = Categories(settings);
        foreach (Document source in Sources(document, settings))
        {
            foreach (Family family in FamilyUtils.GetUsedFamilies(source, settings.GetIncludeAnnotationFamilies()))
            {
                string category = GetFamilyCategoryName(source, family) ?? string.Empty;
                if (categories.Count == 0 || categories.Contains(category))
                {
                    rows.Add((source.Title, family.Name, category, CountInstances(source, family)));
                }
            }
        }
        return rows;
    }

    /// <summary>The ticked categories; empty stands for all of them.</summary>
    private static HashSet<string> Categories(ExportSettings settings) =>
        new HashSet<string>(settings.GetCategoryNames(), StringComparer.OrdinalIgnoreCase);

    /// <summary>The model, then each loaded linked model once.</summary>
    private static IEnumerable<Document> Sources(Document document, ExportSettings settings)
    {
        yield return document;
        if (!settings.GetIncludeLinks())
        {
            yield break;
        }
        var seen = new HashSet<Document> { document };
        foreach (RevitLinkInstance link in new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
        {
            Document linked = TryGet(() => link.GetLinkDocument());
            if (linked != null && seen.Add(linked))
            {
                yield return linked;
            }
        }
    }
}
