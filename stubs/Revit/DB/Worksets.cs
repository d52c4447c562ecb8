// Stand-in for Revit's API: user worksets of a workshared document.
using System.Collections;

namespace Autodesk.Revit.DB;

public enum WorksetKind
{
    UserWorkset
}

public enum WorksetVisibility
{
    Hidden,
    UseGlobalSetting
}

public sealed class Workset
{
    private Workset(WorksetId id, string name)
    {
        Id = id;
        Name = name;
    }

    public WorksetId Id { get; }

    public string Name { get; }

    /// <summary>
    /// Every workset here is a user workset, so OfKind keeps them all; in Revit, worksets also come
    /// in other kinds, such as view and family worksets.
    /// </summary>
    internal WorksetKind Kind => WorksetKind.UserWorkset;

    /// <summary>Adds a user workset; the first one makes the document workshared.</summary>
    public static Workset Create(Document document, string name)
    {
        var workset = new Workset(new WorksetId(document.Worksets.Count + 1), name);
        document.Worksets.Add(workset);
        return workset;
    }
}

public sealed class WorksetTable
{
    private readonly Document _document;

    internal WorksetTable(Document document) => _document = document;

    public Workset? GetWorkset(WorksetId id) => _document.Worksets.FirstOrDefault(w => w.Id.Equals(id));
}

public sealed class FilteredWorksetCollector : IEnumerable<Workset>
{
    private IEnumerable<Workset> _worksets;

    public FilteredWorksetCollector(Document document) => _worksets = document.Worksets;

    public FilteredWorksetCollector OfKind(WorksetKind kind)
    {
        _worksets = _worksets.Where(w => w.Kind == kind);
        return this;
    }

    public IEnumerator<Workset> GetEnumerator() => _worksets.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
