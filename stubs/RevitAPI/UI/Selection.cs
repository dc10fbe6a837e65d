// Stand-in for the host API (Autodesk.Revit.UI.Selection): the current selection. The host presets
// the ids (SetElementIds) that stand for what the user picks; PickObjects returns those the
// add-in's filter allows.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection;

public enum ObjectType { Nothing, Element }

public interface ISelectionFilter
{
    bool AllowElement(Element elem);
}

public class Selection
{
    private readonly List<ElementId> _ids = new List<ElementId>();
    internal Document Document;

    public ICollection<ElementId> GetElementIds() => _ids.ToList();

    public void SetElementIds(ICollection<ElementId> ids)
    {
        _ids.Clear();
        _ids.AddRange(ids);
    }

    public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
        _ids.Select(id => Document.GetElement(id)).Where(e => e != null && selectionFilter.AllowElement(e)).Select(e => new Reference(e)).ToList();
}
