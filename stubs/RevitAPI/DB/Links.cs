// Stand-in for the host API (Autodesk.Revit.DB): linked models (an instance holding the linked
// document and its placement), link types with their file reference, and worksets.
namespace Autodesk.Revit.DB;

public class RevitLinkInstance : Element
{
    /// <summary>The loaded linked document, or null when the link is not loaded.</summary>
    public Document LinkDocument { get; set; }
    public Transform TotalTransform { get; set; } = Transform.Identity;
    public ISet<ElementId> HiddenInViews { get; } = new HashSet<ElementId>();
    public Document GetLinkDocument() => LinkDocument;
    public Transform GetTotalTransform() => TotalTransform;
    public bool IsHidden(View view) => HiddenInViews.Contains(view.Id);

    /// <summary>Places one instance of a link type; the stand-in reads no linked file, so it holds no linked document.</summary>
    public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId, ImportPlacement placement)
    {
        Element type = document.GetElement(revitLinkTypeId) as RevitLinkType ?? throw new ArgumentException("The id is not a link type.", nameof(revitLinkTypeId));
        return (RevitLinkInstance)document.Create(new RevitLinkInstance { Name = $"{type.Name} : {placement}", TypeId = type.Id, Category = type.Category });
    }
}

public class RevitLinkType : ElementType
{
    public ExternalFileReference ExternalFileReference { get; set; }
    public AttachmentType AttachmentType { get; set; }
    public bool IsExternalFileReference() => ExternalFileReference != null;
    public ExternalFileReference GetExternalFileReference() => ExternalFileReference;

    /// <summary>Adds a link type for the file; it is loaded when the file exists, else not found.</summary>
    public static LinkLoadResult Create(Document document, ModelPath path, RevitLinkOptions options)
    {
        bool found = File.Exists(path.Path);
        var type = new RevitLinkType { Name = System.IO.Path.GetFileName(path.Path), ExternalFileReference = new ExternalFileReference(path.Path, found ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound) };
        document.Create(type);
        return new LinkLoadResult { ElementId = type.Id, LoadResult = found ? (LinkLoadResultType)1 : 0 };
    }

    /// <summary>Unloads the link: its reference turns Unloaded and its instances drop their linked document.</summary>
    public void Unload(ISaveSharedCoordinatesCallback callback)
    {
        ExternalFileReference before = ExternalFileReference;
        var instances = Document.Elements.OfType<RevitLinkInstance>().Where(i => i.TypeId == Id).Select(i => (Instance: i, i.LinkDocument)).ToList();
        Document.Modify($"unloaded {Id} '{Name}'", () =>
        {
            ExternalFileReference = before;
            foreach (var (instance, linked) in instances) instance.LinkDocument = linked;
        });
        ExternalFileReference = new ExternalFileReference(ModelPathUtils.ConvertModelPathToUserVisiblePath(before.GetPath()), LinkedFileStatus.Unloaded);
        foreach (var (instance, _) in instances) instance.LinkDocument = null;
    }
}

/// <summary>How a new link's path is stored.</summary>
public class RevitLinkOptions
{
    public RevitLinkOptions(bool isRelative) { }
}

/// <summary>Asked what to do with changed shared coordinates when a link is unloaded.</summary>
public interface ISaveSharedCoordinatesCallback
{
}

public class ExternalFileReference
{
    private readonly ModelPath _path;
    private readonly LinkedFileStatus _status;
    public ExternalFileReference(string path, LinkedFileStatus status) { _path = new ModelPath(path); _status = status; }
    public ModelPath GetPath() => _path;
    public LinkedFileStatus GetLinkedFileStatus() => _status;
}

public class ModelPath
{
    internal ModelPath(string path) { Path = path; }
    internal string Path { get; }
}

public static class ModelPathUtils
{
    public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
}

public class LinkLoadResult
{
    public LinkLoadResultType LoadResult { get; set; }
    public ElementId ElementId { get; set; }
}

public class WorksetId
{
    public WorksetId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
    public override bool Equals(object obj) => obj is WorksetId w && w.IntegerValue == IntegerValue;
    public override int GetHashCode() => IntegerValue;
}

public class Workset
{
    public Workset(int id, string name, WorksetKind kind = WorksetKind.UserWorkset) { Id = new WorksetId(id); Name = name; Kind = kind; }
    public WorksetId Id { get; }
    public string Name { get; }
    public WorksetKind Kind { get; }
    public bool IsOpen { get; set; } = true;
    public string Owner { get; set; } = "";
}

public class WorksetTable
{
    private readonly IEnumerable<Workset> _worksets;
    internal WorksetTable(IEnumerable<Workset> worksets) { _worksets = worksets; }
    public Workset GetWorkset(WorksetId id) => _worksets.FirstOrDefault(w => w.Id.Equals(id));
}

public class FilteredWorksetCollector
{
    private IEnumerable<Workset> _worksets;
    public FilteredWorksetCollector(Document document) { _worksets = document.Worksets; }
    public FilteredWorksetCollector OfKind(WorksetKind kind) { _worksets = _worksets.Where(w => w.Kind == kind); return this; }
    public IList<Workset> ToWorksets() => _worksets.ToList();
}

public static class WorksharingUtils
{
    public static CheckoutStatus GetCheckoutStatus(Document document, ElementId id) =>
        document.GetElement(id)?.CheckoutStatus ?? CheckoutStatus.NotOwned;
}
