namespace DuplicateScan;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RevitSchema;

// The sheet annotation scan: the lists the dialog offers, the chosen sheets, and per placed view its
// tags and dimensions with the elements they annotate.
internal static partial class ElementLabels
{
    /// <summary>The category labels of the model elements shown in the views placed on sheets, sorted.</summary>
    public static List<string> GetCategoryLabels(Document document)
    {
        return GetNonTemplateSheets(document).SelectMany(GetPlacedViewIds).Distinct()
            .SelectMany(viewId => GetViewElements(document, viewId)).Where(element => !element.ViewSpecific)
            .Select(GetCategoryLabel).Where(label => label != null)
            .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(label => label, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>The names of the views placed on sheets, sorted.</summary>
    public static List<string> GetPlacedViewNames(Document document)
    {
        return GetNonTemplateSheets(document).SelectMany(GetPlacedViewIds).Distinct()
            .Select(viewId => document.GetElement(viewId)?.Name).Where(name => !string.IsNullOrEmpty(name))
            .Distinct().OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>The sheets whose label (as GetSheetLabels gives it) is in labels, in label order; an empty list means all.</summary>
    public static List<(ViewSheet Sheet, string Label)> GetSheets(Document document, ICollection<string> labels)
    {
        return GetNonTemplateSheets(document)
            .Select(sheet => (sheet, label: SheetLabel.Format(sheet.SheetNumber ?? App.Strings.StringTable.GetString113(), sheet.Name ?? App.Strings.StringTable.GetString113())))
            .Where(s => labels.Count == 0 || labels.Contains(s.label))
            .OrderBy(s => s.label, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// The sheet's placed views, each with the tags (when options.IncludeTags) and dimensions (when
    /// options.IncludeDimensions) it owns and the elements of the chosen categories (options.CategoryNames, empty
    /// for all) they annotate. An annotation left with no such element is dropped. With SortRows the
    /// rows go by the label of their first element, else in the view's order.
    /// </summary>
    public static SheetAnnotations ScanSheet(Document document, ViewSheet sheet, string label, ExportOptions options)
    {
        var result = new SheetAnnotations { Label = label };
        foreach (ElementId viewId in GetPlacedViewIds(sheet).OrderBy(id => id.Value))
        {
            var view = new SheetAnnotations.View { Id = viewId.Value, Name = document.GetElement(viewId)?.Name ?? App.Strings.StringTable.GetString113() };
            foreach (Element element in GetViewElements(document, viewId))
            {
                IEnumerable<long> ids;
                if (element is IndependentTag tag) ids = options.IncludeTags ? GetTaggedIds(tag) : null;
                else if (element is Dimension dimension) ids = options.IncludeDimensions ? GetReferencedIds(dimension) : null;
                else
                {
                    SheetAnnotations.Target shown = ToTarget(document, element.Id.Value, options);
                    if (shown != null && !element.ViewSpecific) view.Elements.Add(shown);
                    continue;
                }
                if (ids == null) continue;

                var row = new SheetAnnotations.Row { IsTag = element is IndependentTag, Id = element.Id.Value, Name = TryGet(() => element.Name) ?? App.Strings.StringTable.GetString113() };
                row.Targets.AddRange(ids.Distinct().Select(id => ToTarget(document, id, options)).Where(t => t != null));
                if (row.Targets.Count > 0) view.Rows.Add(row);
            }
            if (options.SortRows)
            {
                view.Rows = view.Rows.OrderBy(r => r.Targets[0].Label, StringComparer.OrdinalIgnoreCase).ThenBy(r => r.Id).ToList();
            }
            result.Views.Add(view);
        }
        return result;
    }

    /// <summary>The element with its label and category, or null when it is missing or its category is not chosen.</summary>
    private static SheetAnnotations.Target ToTarget(Document document, long id, ExportOptions options)
    {
        Element element = document.GetElement(new ElementId(id));
        string category = element == null ? null : GetCategoryLabel(element);
        if (category == null || (options.CategoryNames.Count > 0 && !options.CategoryNames.Contains(category, StringComparer.OrdinalIgnoreCase)))
        {
            return null;
        }
        return new SheetAnnotations.Target(id, GetElementLabel(document, element), category);
    }
}
