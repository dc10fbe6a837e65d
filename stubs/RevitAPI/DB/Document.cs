// Stand-in for the host API (Autodesk.Revit.DB): the document, an in-memory set of elements keyed
// by id. A host program builds it (constructor, Add); changes made by the add-in go through
// transactions that commit them to the change list or undo them on roll-back.
namespace Autodesk.Revit.DB;

public class Document
{
    private readonly SortedDictionary<long, Element> _elements = new SortedDictionary<long, Element>();
    private readonly List<string> _changes = new List<string>();
    private readonly List<Workset> _worksets = new List<Workset>();
    private readonly Units _units = new Units();
    internal Transaction OpenTransaction;

    public Document(string title, string pathName = "")
    {
        Title = title;
        PathName = pathName;
    }

    public string Title { get; set; }
    public string PathName { get; set; }
    public bool IsWorkshared { get; set; }
    public View ActiveView { get; set; }
    public ProjectLocation ActiveProjectLocation { get; set; } = new ProjectLocation();
    public Settings Settings { get; } = new Settings();
    public BindingMap ParameterBindings { get; } = new BindingMap();
    public ProjectInfo ProjectInformation => Elements.OfType<ProjectInfo>().FirstOrDefault();

    /// <summary>The changes committed so far, one line each, for the host to print.</summary>
    public IReadOnlyList<string> Changes => _changes;

    internal IEnumerable<Element> Elements => _elements.Values;

    /// <summary>Adds an element as the host holds it; an element without an id gets the next free one.</summary>
    public Element Add(Element element)
    {
        if (element.Id == ElementId.InvalidElementId)
            element.Id = new ElementId(_elements.Count == 0 ? 1 : _elements.Keys.Max() + 1);
        element.Document = this;
        _elements[element.Id.Value] = element;
        if (element.Category != null) Settings.Categories.Include(element.Category);
        return element;
    }

    public void AddWorkset(Workset workset) => _worksets.Add(workset);

    public Element GetElement(ElementId id) =>
        id != null && _elements.TryGetValue(id.Value, out Element e) ? e : null;

    public Units GetUnits() => _units;

    public WorksetTable GetWorksetTable() => new WorksetTable(_worksets);

    internal IEnumerable<Workset> Worksets => _worksets;

    /// <summary>Nothing is derived from the stored elements, so there is nothing to recompute.</summary>
    public void Regenerate() { }

    internal bool Contains(Element element) => element.Id != null && GetElement(element.Id) == element;

    /// <summary>Records a change and how to undo it; the host refuses changes outside a transaction.</summary>
    internal void Modify(string description, Action undo) => RequireTransaction().Record(description, undo);

    /// <summary>Adds an element created by the add-in inside the open transaction.</summary>
    internal Element Create(Element element)
    {
        Transaction transaction = RequireTransaction();
        element.Id = ElementId.InvalidElementId;
        Add(element);
        transaction.Record($"created {element.GetType().Name} {element.Id} '{element.Name}'", () => _elements.Remove(element.Id.Value));
        return element;
    }

    /// <summary>Deletes an element inside the open transaction and returns the ids deleted.</summary>
    public ICollection<ElementId> Delete(ElementId elementId)
    {
        Transaction transaction = RequireTransaction();
        Element element = GetElement(elementId) ?? throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
        _elements.Remove(elementId.Value);
        transaction.Record($"deleted {element.GetType().Name} {element.Id} '{element.Name}'", () => _elements[elementId.Value] = element);
        return new List<ElementId> { elementId };
    }

    private Transaction RequireTransaction() =>
        OpenTransaction ?? throw new InvalidOperationException("Attempt to modify the model outside of a transaction.");

    internal void Commit(string transactionName, IEnumerable<string> descriptions) =>
        _changes.AddRange(descriptions.Select(d => $"{transactionName}: {d}"));
}

public class Settings
{
    public Categories Categories { get; } = new Categories();
}

/// <summary>The categories the document's elements use.</summary>
public class Categories : IEnumerable<Category>
{
    private readonly List<Category> _list = new List<Category>();
    internal void Include(Category category)
    {
        if (!_list.Contains(category)) _list.Add(category);
    }
    public IEnumerator<Category> GetEnumerator() => _list.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Transaction : IDisposable
{
    private readonly Document _document;
    private readonly List<(string Description, Action Undo)> _log = new List<(string, Action)>();
    private FailureHandlingOptions _options = new FailureHandlingOptions();
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public Transaction(Document document, string name) { _document = document; Name = name; }
    public string Name { get; }

    public TransactionStatus Start()
    {
        if (_status != TransactionStatus.Uninitialized || _document.OpenTransaction != null)
            throw new InvalidOperationException("The transaction cannot be started.");
        _document.OpenTransaction = this;
        return _status = TransactionStatus.Started;
    }

    /// <summary>Hands the failures to the preprocessor, then keeps the changes in the document.</summary>
    public TransactionStatus Commit()
    {
        RequireStarted();
        _options.Preprocessor?.PreprocessFailures(new FailuresAccessor(new List<FailureMessageAccessor>()));
        _document.OpenTransaction = null;
        _document.Commit(Name, _log.Where(l => l.Description != null).Select(l => l.Description));
        return _status = TransactionStatus.Committed;
    }

    /// <summary>Undoes every change made since Start, newest first.</summary>
    public TransactionStatus RollBack()
    {
        RequireStarted();
        for (int i = _log.Count - 1; i >= 0; i--) _log[i].Undo?.Invoke();
        _log.Clear();
        _document.OpenTransaction = null;
        return _status = TransactionStatus.RolledBack;
    }

    public bool HasStarted() => _status != TransactionStatus.Uninitialized;
    public bool HasEnded() => _status == TransactionStatus.Committed || _status == TransactionStatus.RolledBack;
    public FailureHandlingOptions GetFailureHandlingOptions() => _options;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

    public void Dispose()
    {
        if (_status == TransactionStatus.Started) RollBack();
    }

    internal void Record(string description, Action undo) => _log.Add((description, undo));

    private void RequireStarted()
    {
        if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
    }
}

public class FailureHandlingOptions
{
    internal IFailuresPreprocessor Preprocessor;
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    /// <summary>The stand-in keeps no failures after a roll-back, so there is nothing to clear.</summary>
    public FailureHandlingOptions SetClearAfterRollback(bool clear) => this;
}

public interface IFailuresPreprocessor
{
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
}

public class FailuresAccessor
{
    private readonly List<FailureMessageAccessor> _messages;
    internal FailuresAccessor(List<FailureMessageAccessor> messages) { _messages = messages; }
    public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
    public void DeleteWarning(FailureMessageAccessor message)
    {
        if (message.GetSeverity() != FailureSeverity.Warning) throw new ArgumentException("Only warnings can be deleted.");
        _messages.Remove(message);
    }
}

public class FailureMessageAccessor
{
    private readonly FailureSeverity _severity;
    internal FailureMessageAccessor(FailureSeverity severity) { _severity = severity; }
    public FailureSeverity GetSeverity() => _severity;
}
