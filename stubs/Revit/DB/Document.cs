// Stand-in for Revit's API: a document held in memory. The host builds it with Add, PostFailure and
// Workset.Create, then opens it through Application.OpenAndActivateDocument.
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public sealed class Document
{
    private readonly SortedDictionary<long, Element> _elements = new();
    private readonly List<FailureMessage> _warnings = new();
    private readonly List<ElementId> _added = new();
    private readonly List<ElementId> _deleted = new();
    private long _lastId = 100;

    public Document(string title)
    {
        Title = title;
        Settings = new Settings(this);
    }

    public string Title { get; }

    public bool IsFamilyDocument { get; init; }

    /// <summary>A document is workshared once it has a user workset.</summary>
    public bool IsWorkshared => Worksets.Count > 0;

    /// <summary>Host side: the view the document opens in.</summary>
    public View? ActiveView { get; set; }

    public Settings Settings { get; }

    /// <summary>The session the document is open in; null while it is closed.</summary>
    internal Application? Application { get; set; }

    /// <summary>True while a transaction is started on the document.</summary>
    internal bool IsModifiable { get; private set; }

    internal List<Workset> Worksets { get; } = new();

    internal IEnumerable<Element> Elements => _elements.Values;

    public Element? GetElement(ElementId id) => _elements.GetValueOrDefault(id.Value);

    public IList<FailureMessage> GetWarnings() => _warnings.ToList();

    public WorksetTable GetWorksetTable() => new(this);

    /// <summary>
    /// Host side: adds the element under the next id. Inside a transaction the addition is reported
    /// by DocumentChanged when the transaction commits; outside one it is part of the file as loaded.
    /// </summary>
    public T Add<T>(T element) where T : Element
    {
        element.Id = NewElementId();
        element.Document = this;
        _elements.Add(element.Id.Value, element);
        if (IsModifiable) _added.Add(element.Id);
        return element;
    }

    public ICollection<ElementId> Delete(ElementId elementId)
    {
        if (!IsModifiable)
            throw new Exceptions.ApplicationException("The document can be modified only inside a started transaction.");
        if (!_elements.Remove(elementId.Value))
            throw new Exceptions.ArgumentException($"Element {elementId} is not in the document.");
        _deleted.Add(elementId);
        return new List<ElementId> { elementId };
    }

    /// <summary>Host side: adds a warning to the document, as a failed check in Revit would.</summary>
    public void PostFailure(FailureMessage message) => _warnings.Add(message);

    /// <summary>Closes the document in the session it is open in.</summary>
    public bool Close()
    {
        Application?.CloseDocument(this);
        Application = null;
        return true;
    }

    internal ElementId NewElementId() => new(++_lastId);

    internal void BeginTransaction()
    {
        if (IsModifiable)
            throw new Exceptions.ApplicationException("A transaction is already started on this document.");
        IsModifiable = true;
    }

    /// <summary>Ends the transaction; a committed one reports its additions and deletions.</summary>
    internal void EndTransaction(bool commit)
    {
        IsModifiable = false;
        var added = _added.ToList();
        var deleted = _deleted.ToList();
        _added.Clear();
        _deleted.Clear();
        if (commit)
            Application?.RaiseDocumentChanged(added, deleted);
    }
}

public sealed class Transaction : IDisposable
{
    private readonly Document _document;
    private bool _started;

    public Transaction(Document document, string name) => _document = document;

    public void Start()
    {
        _document.BeginTransaction();
        _started = true;
    }

    public void Commit() => End(commit: true);

    /// <summary>A transaction still started when disposed ends without reporting its changes.</summary>
    public void Dispose() => End(commit: false);

    private void End(bool commit)
    {
        if (!_started) return;
        _started = false;
        _document.EndTransaction(commit);
    }
}
